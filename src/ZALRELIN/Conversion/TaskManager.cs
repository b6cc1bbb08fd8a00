using System;
using System.Collections.Generic;
using ZALRELIN.Device;

namespace ZALRELIN.Conversion
{
    /// <summary>
    /// Holds the program's conversion tasks, which keeps each task and its converter alive while
    /// the engine may still call back.
    /// </summary>
    public class TaskManager
    {
        private static readonly TaskManager instance = new TaskManager();
        private readonly List<IAsyncTask> tasks = new List<IAsyncTask>();

        public static TaskManager Instance
        {
            get { return instance; }
        }

        public List<IAsyncTask> Tasks
        {
            get { return this.tasks; }
        }
    }
}
