/*
 * Declares storage of tasks and task packages: add, update, remove and show or hide single tasks,
 * upload the default tasks, restore task visibility, and read or save packages.
 */
using System;
using System.Collections.Generic;
using braleTo.QuestionAction.Contracts.Entities.Tasks;

namespace braleTo.QuestionAction.Core.Repositories
{
    public interface ITaskRepository
    {
        void AddTask(Task task);
        void UpdateTask(Task task);
        void RemoveTask(Guid taskId);
        void ToggleTaskVisibility(Guid taskId, bool isVisible);
        /// <summary>
        /// The rated flag has the same meaning as in GetTaskPackages; both methods take it as an
        /// input, and this one also takes a list of package codes.
        /// </summary>
        IList<Task> GetAllTasks(bool hasRated, List<string> taskPackageCodes);
        void UploadDefaultTasks(TaskAddAction taskAddAction);
        void RestoreTasksVisibility();
        TaskPackage GetTaskPackage(string taskPackageCode);
        void SaveTaskPackage(TaskPackage taskPackage);
        List<TaskPackage> GetTaskPackages(bool hasRated);
    }
}
