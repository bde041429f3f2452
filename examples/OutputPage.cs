using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Quarevel.Imaging;
using Quarevel.Misc.Exceptions;
using ZaltaNix;

static partial class Program
{
    /// <summary>
    /// The output options: the program to open an export with, the size to save at, and a progress
    /// panel that a worker thread reports on.
    /// </summary>
    static void AddOutputPage(TabControl tabs, string[] args)
    {
        FlowLayoutPanel page = AddPage(tabs, "Output");
        page.Controls.Add(new ExportControl());

        // The custom size entry asks the program for a size: here, a small dialog.
        ResizeControl.CustomResizeHandler = AskSize;
        // The sizes offered follow the first photo's size (3000 x 2000 without a photo that can be read).
        ResizeControl resize = new ResizeControl(args.Length > 0 ? args[0] : null);
        Size size = new Size(3000, 2000);
        if (args.Length > 0)
        {
            try
            {
                PhotoImage photo = new PhotoImage(args[0]);
                photo.SetFileInfo();
                size = photo.Size;
            }
            catch (CantOpenImageException)
            {
                // The Photos page tells why the file can't be read.
            }
        }
        resize.FormatTextForSize(size);
        page.Controls.Add(resize);

        // The panel keeps its light grey back whatever the skin, so its text stays dark.
        ProgressControl progress = new ProgressControl { ForeColor = SystemColors.ControlText };
        Button start = new Button { Text = "Start work", AutoSize = true };
        start.Click += delegate
        {
            progress.DisableNotification = false;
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

    static Size AskSize(Size imageSize, string fileName)
    {
        using (Form dialog = new Form { Text = "Custom size", ClientSize = new Size(230, 70), FormBorderStyle = FormBorderStyle.FixedDialog })
        {
            NumberBox width = new NumberBox(imageSize.Width / 3) { Location = new Point(10, 10), Width = 60, MinValue = 1 };
            NumberBox height = new NumberBox(imageSize.Height / 3) { Location = new Point(80, 10), Width = 60, MinValue = 1 };
            Button ok = new Button { Text = "OK", Location = new Point(150, 8), DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", Location = new Point(150, 38), DialogResult = DialogResult.Cancel };
            dialog.Controls.AddRange(new Control[] { width, height, ok, cancel });
            dialog.AcceptButton = ok;
            dialog.CancelButton = cancel;
            return dialog.ShowDialog() == DialogResult.OK ? new Size(width.Value, height.Value) : Size.Empty;
        }
    }
}
