/*
 * Manages tasks kept in storage in two forms. Built-in packages are each stored under their own
 * code from TaskPackageCodes, and hand-made tasks are stored as one list under TasksKey, which
 * callers see as a package coded HandMade. Every change reads the whole package or list, modifies
 * it in memory and writes it back. UploadDefaultTasks seeds or refreshes packages from
 * TaskPackageReader and carries task visibility across version upgrades. The query methods walk
 * TaskPackageCodes in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using braleTo.QuestionAction.Contracts.Entities.Tasks;
using braleTo.QuestionAction.Core.TaskPackages;

namespace braleTo.QuestionAction.Core.Repositories
{
    public class TaskRepository : RepositoryBase, ITaskRepository
    {
        public static string TasksKey = "TasksKey";
        /// <summary>
        /// Each code doubles as a storage key. Their order sets the order in which packages and
        /// tasks are returned, and UploadDefaultTasks handles only the codes listed here.
        /// </summary>
        public static List<string> TaskPackageCodes  = new List<string>{"Light","Medium","Hardcore","ForTwo"};
        #region Constructors (1) 

        public TaskRepository(IIsolatedStorageAccessor storageAccessor)
            : base(storageAccessor)
        {
        }

        #endregion Constructors 

        #region Public Methods and Operators 

        public void AddTask(Task task)
        {
            // A missing list starts empty, so the first hand-made task creates the stored list.
            List<Task> tasks = StorageAccessor.GetData<List<Task>>(TasksKey, false) ?? new List<Task>();
            tasks.Add(task);
            StorageAccessor.AddOrUpdate(TasksKey, tasks);
        }

        public void UpdateTask(Task task)
        {
            // Uses the true read flag. The search keeps the first task with a matching Id; when
            // none matches, nothing is written back.
            List<Task> tasks = StorageAccessor.GetData<List<Task>>(TasksKey, true);
            int index = -1;
            for (int i = 0; i < tasks.Count; i++)
            {
                if (tasks[i].Id == task.Id)
                {
                    index = i;
                    break;
                }
            }

            if (index != -1)
            {
                tasks[index] = task;
                StorageAccessor.AddOrUpdate(TasksKey, tasks);
            }
        }

        public void RemoveTask(Guid taskId)
        {
            // Only the hand-made list is touched; the selector tells RemoveFromList to match items
            // by Id.
            StorageAccessor.RemoveFromList<Task, Guid>(TasksKey, taskId, (task) => task.Id);
        }

        /// <summary>
        /// Checks the hand-made list first, then the packages. The flip runs only when the stored
        /// value differs, so negating it sets it to isVisible. Stored true with isVisible false
        /// becomes false and is saved; stored false with isVisible false writes nothing.
        /// SingleOrDefault throws on duplicate Ids, so Ids must be unique within each list.
        /// </summary>
        public void ToggleTaskVisibility(Guid taskId, bool isVisible)
        {
            var tasks = StorageAccessor.GetData<List<Task>>(TasksKey, false);
            if (tasks != null)
            {
                var task=tasks.SingleOrDefault(x=>x.Id==taskId);
                if (task!=null)
                {
                    if (task.IsVisible!=isVisible)
                    {
                        task.IsVisible = !task.IsVisible;
                        StorageAccessor.AddOrUpdate(TasksKey,tasks);
                    }
                }
            }

            foreach (string taskPackageCode in TaskPackageCodes)
            {
                var taskPackage=StorageAccessor.GetData<TaskPackage>(taskPackageCode,false);
                if (taskPackage != null && taskPackage.Tasks!=null)
                {
                    var task = taskPackage.Tasks.SingleOrDefault(x=>x.Id==taskId);
                    if (task!=null)
                    {
                        // Either way the loop stops at the first package that holds the task.
                        if (task.IsVisible == isVisible)
                        {
                            break;   
                        }
                        task.IsVisible = !task.IsVisible;
                        StorageAccessor.AddOrUpdate(taskPackage.Code,taskPackage);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reads only codes present in both lists, using a case-sensitive Contains, and skips
        /// locked or missing packages. For example, the codes Medium and HandMade yield Medium's
        /// tasks, if that package is stored and unlocked, followed by the hand-made tasks.
        /// taskPackageCodes must not be null.
        /// </summary>
        public IList<Task> GetAllTasks(bool hasRated, List<string> taskPackageCodes)
        {
            var tasks = new List<Task>();
            foreach (string taskPackageCode in TaskPackageCodes)
            {
                if (taskPackageCodes.Contains(taskPackageCode))
                {
                    var taskPackage = StorageAccessor.GetData<TaskPackage>(taskPackageCode, false);
                    if (taskPackage != null && !taskPackage.IsLocked)
                    {
                        tasks.AddRange(taskPackage.Tasks);    
                    }
                }
            }
            
            if (taskPackageCodes.Contains("HandMade"))
            {
                var handMadeTasks = StorageAccessor.GetData<List<Task>>(TasksKey, false);
                if (handMadeTasks != null && handMadeTasks.Any())
                {
                    tasks.AddRange(handMadeTasks);
                }    
            }


            return tasks;
        }

        /// <summary>
        /// Uploads tasks from default task packages (local resources) to IsolatedStorage
        /// </summary>
        /// <param name="taskAddAction"></param>
        public void UploadDefaultTasks(TaskAddAction taskAddAction)
        {
            var defaultTaskpackages=TaskPackageReader.ReadAllTaskPackages();
            foreach (string taskPackageCode in TaskPackageCodes)
            {
                var existingTaskPackage = StorageAccessor.GetData<TaskPackage>(taskPackageCode, false);
                // ReUpload overwrites every listed package with the bundled copy and discards
                // visibility changes. UploadIfNotExists writes only packages not yet stored. Codes
                // match case-insensitively; a code with no bundled package is left alone, and any
                // other action value writes nothing.
                if (taskAddAction == TaskAddAction.ReUpload || (existingTaskPackage == null && taskAddAction == TaskAddAction.UploadIfNotExists))
                {
                    var defaultTaskpackage = defaultTaskpackages.SingleOrDefault(x => x.Code.Equals(taskPackageCode, StringComparison.OrdinalIgnoreCase));
                    if (defaultTaskpackage != null)
                    {
                        StorageAccessor.AddOrUpdate(taskPackageCode, defaultTaskpackage);
                    }
                }
                else if (taskAddAction == TaskAddAction.UploadIfNotExists && existingTaskPackage != null)  //keep modified task visibility
                {
                    var newTaskPackage = defaultTaskpackages.SingleOrDefault(x => x.Code.Equals(taskPackageCode, StringComparison.OrdinalIgnoreCase));
                    // Replaces a stored package only when the bundled Version is strictly greater:
                    // stored 2 with bundled 3 is replaced, equal versions are kept. Matching Ids
                    // inherit the stored IsVisible, so hidden tasks stay hidden; tasks absent from
                    // the bundle are dropped.
                    if (newTaskPackage != null && newTaskPackage.Version > existingTaskPackage.Version)
                    {
                        foreach (var task in newTaskPackage.Tasks)
                        {
                            var existingTask = existingTaskPackage.Tasks.SingleOrDefault(x => x.Id.Equals(task.Id));
                            if (existingTask != null)
                            {
                                task.IsVisible = existingTask.IsVisible;
                            }
                        }
                        StorageAccessor.AddOrUpdate(taskPackageCode, newTaskPackage);
                    }
                }
            }
        }

        public void RestoreTasksVisibility()
        {
            // Makes every task visible and writes each package and the hand-made list back even
            // when nothing changed; packages with null Tasks are skipped.
            foreach (string taskPackageCode in TaskPackageCodes)
            {
                var taskPackage = StorageAccessor.GetData<TaskPackage>(taskPackageCode, false);
                if (taskPackage != null && taskPackage.Tasks!=null)
                {
                    foreach (var task in taskPackage.Tasks)
                    {
                        task.IsVisible = true;
                    }

                    StorageAccessor.AddOrUpdate(taskPackageCode, taskPackage);
                }
            }

            var handmadeTasks=StorageAccessor.GetData<List<Task>>(TasksKey, false);
            if (handmadeTasks != null)
            {
                foreach (var handmadeTask in handmadeTasks)
                {
                    handmadeTask.IsVisible = true;
                }

                StorageAccessor.AddOrUpdate(TasksKey, handmadeTasks);
            }
        }

        public TaskPackage GetTaskPackage(string taskPackageCode)
        {
            TaskPackage taskPackage;
            // HandMade, matched case-insensitively, builds a fresh package that always has a
            // non-null Tasks list; any other code is read from storage with the true flag.
            if (taskPackageCode.Equals("HandMade", StringComparison.OrdinalIgnoreCase))
            {
                var tasks = StorageAccessor.GetData<List<Task>>(TasksKey, false);
                taskPackage = new TaskPackage
                    {
                        Code = taskPackageCode
                    };
                if (tasks != null)
                {
                    taskPackage.Tasks = tasks;
                }
                else
                {
                    taskPackage.Tasks = new List<Task>();
                }
            }
            else
            {
                taskPackage = StorageAccessor.GetData<TaskPackage>(taskPackageCode, true);
                
            }
            return taskPackage;
        }

        public void SaveTaskPackage(TaskPackage taskPackage)
        {
            // Writes under the package's own Code; a null package or an empty Code writes nothing.
            if (taskPackage!=null && !string.IsNullOrEmpty(taskPackage.Code))
            {
                StorageAccessor.AddOrUpdate(taskPackage.Code, taskPackage);        
            }
            
        }

        /// <summary>
        /// Always appends an editable HandMade package whose Tasks stays null when no hand-made
        /// list is stored, unlike in GetTaskPackage.
        /// </summary>
        public List<TaskPackage> GetTaskPackages(bool hasRated)
        {
            var taskpackages = new List<TaskPackage>();

            foreach (string taskPackageCode in TaskPackageCodes)
            {
                var taskPackage = StorageAccessor.GetData<TaskPackage>(taskPackageCode, false);
                if (taskPackage != null)
                {
                    taskpackages.Add(taskPackage);
                }
            }

            var handMadeTasks=StorageAccessor.GetData<List<Task>>(TasksKey, false);
            taskpackages.Add(new TaskPackage
                {
                    Code = "HandMade",
                    IsEditable = true,
                    Tasks = handMadeTasks
                });

            return taskpackages;
        }

        #endregion Public Methods and Operators 
    }
}
