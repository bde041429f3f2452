namespace Quarevel.Imaging
{
    /// <summary>
    /// Carries the progress of a piece of work from the worker that does it to whoever listens:
    /// the worker calls StartProgress, SetProgress and StopProgress, on any thread.
    /// </summary>
    public class ProgressNotifier
    {
        public delegate void StartStopHandler();

        public delegate void SetProgressHandler(string text, int progress, int total);

        public event StartStopHandler NotifyStartProgress;

        public event StartStopHandler NotifyStopProgress;

        public event SetProgressHandler NotifyProgress;

        public void StartProgress()
        {
            StartStopHandler handler = NotifyStartProgress;
            if (handler != null)
                handler();
        }

        public void SetProgress(string text, int progress, int total)
        {
            SetProgressHandler handler = NotifyProgress;
            if (handler != null)
                handler(text, progress, total);
        }

        public void StopProgress()
        {
            StartStopHandler handler = NotifyStopProgress;
            if (handler != null)
                handler();
        }
    }
}
