using System.Collections.Generic;

namespace Quarevel.Imaging
{
    /// <summary>
    /// The progress of every task of the program together: each task reports its own progress, and
    /// the notifier reports the sum over the tasks that are not finished yet.
    /// </summary>
    public class GlobalProgressNotifier : ProgressNotifier
    {
        private static readonly GlobalProgressNotifier instance = new GlobalProgressNotifier();

        private readonly Dictionary<object, int[]> tasks = new Dictionary<object, int[]>();

        public static GlobalProgressNotifier Instance
        {
            get { return instance; }
        }

        public void SetTaskProgress(object task, int progress, int total)
        {
            int sumProgress = 0;
            int sumTotal = 0;
            lock (tasks)
            {
                if (progress >= total)
                    tasks.Remove(task);
                else
                    tasks[task] = new[] { progress, total };
                foreach (int[] values in tasks.Values)
                {
                    sumProgress += values[0];
                    sumTotal += values[1];
                }
            }
            SetProgress(null, sumProgress, sumTotal);
        }
    }
}
