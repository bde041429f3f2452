using System.Threading;
using System.Windows.Forms;
using ZaltaNix;

static partial class Program
{
    /// <summary>
    /// The output options: the program to open an export with, and a progress panel that a worker
    /// thread reports on.
    /// </summary>
    static void AddOutputPage(TabControl tabs, string[] args)
    {
        FlowLayoutPanel page = AddPage(tabs, "Output");
        page.Controls.Add(new ExportControl());

        ProgressControl progress = new ProgressControl();
        Button start = new Button { Text = "Start work", AutoSize = true };
        start.Click += delegate
        {
            new Thread(() =>
            {
                progress.Notifier.StartProgress();
                for (int step = 0; step <= 20; step++)
                {
                    progress.Notifier.SetProgress(string.Format("Step {0} of 20", step), step, 20);
                    Thread.Sleep(100);
                }
                progress.Notifier.StopProgress();
            }) { IsBackground = true }.Start();
        };
        progress.StopButtonClicked += delegate { progress.DisableNotification = true; };
        page.Controls.Add(start);
        page.Controls.Add(progress);
    }
}
