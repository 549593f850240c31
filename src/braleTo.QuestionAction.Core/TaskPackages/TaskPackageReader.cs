using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using braleTo.QuestionAction.Contracts.Entities.Players;
using braleTo.QuestionAction.Contracts.Entities.Tasks;

namespace braleTo.QuestionAction.Core.TaskPackages
{
    /// <summary>
    /// Builds task packages from XML resources embedded in this assembly. A package's metadata and
    /// its tasks live in separate resources.
    /// </summary>
    public class TaskPackageReader
    {
        /// <summary>
        /// Metadata is read first because each package's Code selects the resource its tasks come
        /// from.
        /// </summary>
        public static IList<TaskPackage> ReadAllTaskPackages()
        {
            var taskpackages = new List<TaskPackage>();
            var packages = ReadPackages();
            foreach (var taskPackage in packages)
            {
                taskPackage.Tasks=ReadTasksFromPackage(taskPackage.Code);
                taskpackages.Add(taskPackage);
            }

            return taskpackages;
        }

        static List<Task> ReadTasksFromPackage(string packageCode)
        {
            List<Task> tasks=new List<Task>();
            // The resource name is built from the package code. For example, code "Base" gives
            // "braleTo.QuestionAction.Core.TaskPackages.BaseTaskPackage.xml". A missing resource
            // yields an empty string, and XDocument.Parse throws on that, so one missing package
            // fails the whole read.
            string stringContent = ReadFileContents(string.Format("braleTo.QuestionAction.Core.TaskPackages.{0}TaskPackage.xml", packageCode));

            var xDocument = XDocument.Parse(stringContent);
            if (xDocument.Root != null)
            {
                var taskEls = xDocument.Root.Elements("task");

                foreach (var taskEl in taskEls)
                {
                    // Tasks start visible. The visibility a user sets is stored through the task
                    // repository, not here.
                    var task=new Task{IsVisible = true};
                    XAttribute attr = taskEl.Attribute("id");
                    if (attr != null)
                    {
                        // new Guid throws FormatException on a malformed id. A missing id leaves
                        // the field at its default.
                        task.Id = new Guid(attr.Value);
                    }

                    attr = taskEl.Attribute("d");
                    if (attr != null)
                    {
                        task.Description = attr.Value;
                    }

                    attr = taskEl.Attribute("tt");     //task type separation
                    if (attr != null)
                    {
                        // Only "a" (any case) means Action. Any other value means Question, and a
                        // missing attribute leaves the type at its default.
                        if (attr.Value.Equals("a", StringComparison.OrdinalIgnoreCase)) //tt="a" - special type
                        {
                            task.TaskType = TaskType.Action;
                        }
                        else
                        {
                            task.TaskType = TaskType.Question;
                        }
                    }

                    attr = taskEl.Attribute("of");    //task gender separation
                    if (attr != null)
                    {
                        // Only "m" (any case) means Male. Any other value, including an empty one,
                        // means Female.
                        if (attr.Value.Equals("m", StringComparison.OrdinalIgnoreCase))
                        {
                            task.OnlyFor = Gender.Male;
                        }
                        else
                        {
                            task.OnlyFor = Gender.Female;
                        }
                    }

                    attr = taskEl.Attribute("mp"); //minimal players needed
                    if (attr != null)
                    {
                        int minPlayers;
                        // Non-numeric values are ignored, leaving the default.
                        if (int.TryParse(attr.Value, out minPlayers))
                        {
                            task.MinimalPlayersNeeded = minPlayers;
                        }
                    }

                    attr = taskEl.Attribute("s"); //task severity
                    if (attr != null)
                    {
                        byte severity;
                        // Values outside 0–255 or non-numeric values fail the byte parse and are
                        // ignored.
                        if (byte.TryParse(attr.Value, out severity))
                        {
                            task.Severity = severity;
                        }
                    }

                    attr = taskEl.Attribute("o");   //object type
                    if (attr != null)
                    {
                        // Unrecognised values leave TaskObject unset. BuildTaskDescription then
                        // skips "%s" substitution for that task.
                        if (attr.Value.Equals("A", StringComparison.OrdinalIgnoreCase))
                        {
                            task.TaskObject = TaskObject.Dynamic;
                        }
                        else if (attr.Value.Equals("X", StringComparison.OrdinalIgnoreCase))
                        {
                            task.TaskObject = TaskObject.OppositeGender;
                        }
                        else if (attr.Value.Equals("Y", StringComparison.OrdinalIgnoreCase))
                        {
                            task.TaskObject = TaskObject.SameGender;
                        }
                    }
                    tasks.Add(task);
                }
            }
            return tasks;
        }

        static IEnumerable<TaskPackage> ReadPackages()
        {
            var taskpackages = new List<TaskPackage>();
            string stringContent = ReadFileContents("braleTo.QuestionAction.Core.TaskPackages.TaskPackageMetadata.xml");

            var xDocument = XDocument.Parse(stringContent);
            if (xDocument.Root != null)
            {
                var packageInfos = xDocument.Root.Elements("taskPackage");

                foreach (var packageInfo in packageInfos)
                {
                    var taskpackage=new TaskPackage();
                    XAttribute attr = packageInfo.Attribute("code");
                    if (attr != null)
                    {
                        taskpackage.Code = attr.Value;
                    }

                    // Only the attribute's presence counts. Its value is never read, so even
                    // "false" sets the flag and locks the package.
                    attr = packageInfo.Attribute("openedifrated");
                    if (attr != null)
                    {
                        taskpackage.OpenedIfRated = true;
                        taskpackage.IsLocked = true;
                    }

                    attr = packageInfo.Attribute("ispremium");
                    if (attr != null)
                    {
                        taskpackage.IsPremium = true;
                        taskpackage.IsLocked = true;
                    }

                    attr = packageInfo.Attribute("version");
                    // A missing version means 1. A present but unparsable version leaves Version
                    // at its default instead.
                    if (attr != null)
                    {
                        int version;
                        if(int.TryParse(attr.Value, out version))
                        {
                            taskpackage.Version = version;
                        }
                    }
                    else
                    {
                        taskpackage.Version = 1;
                    }

                    taskpackages.Add(taskpackage);
                    
                }
            }
            return taskpackages;
        }

        /// <summary>
        /// Returns an empty string when the resource is absent or the stream can't be read. The
        /// stream is disposed either way.
        /// </summary>
        private static string ReadFileContents(string path)
        {
            var stringContent = string.Empty;
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path);
            if (stream != null)
            {
                using (stream)
                {
                    if (stream.CanRead)
                    {
                        var sr = new StreamReader(stream);
                        stringContent = sr.ReadToEnd();
                    }
                }
            }
            return stringContent;
        }
    }
}
