/*
 * Drives ProgressControl inside a real WinForms form and inspects its child controls directly:
 * progress reported from a worker thread must update the bar and the label, be ignored while
 * DisableNotification is set, and StopProgress must raise ProgressDone. A click on the stop button
 * is expected to surface as StopButtonClicked, and hiding the button or the bar must shrink the
 * control and its form by their heights.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ZaltaNix;

public class ProgressControlTests
{
    /// <summary>
    /// Returns the first direct child of type T, or null; nested controls are not searched.
    /// </summary>
    private static T Find<T>(Control parent) where T : Control
    {
        foreach (Control c in parent.Controls)
            if (c is T)
                return (T)c;
        return null;
    }

    private static void ReportFromWorker(ProgressControl control, string text, int progress, int total)
    {
        Thread worker = new Thread(() => control.Notifier.SetProgress(text, progress, total));
        worker.Start();
        // Pumps this thread's messages with DoEvents instead of a Join, because a blocking wait
        // would stall any call from the worker that needs the UI thread's message loop.
        while (worker.IsAlive)
            Application.DoEvents();
    }

    [Fact]
    public void ProgressFromAWorkerMovesTheBarAndTheText()
    {
        using (Form form = new Form())
        {
            ProgressControl control = new ProgressControl();
            form.Controls.Add(control);
            form.Show();
            ReportFromWorker(control, "Aligning the photos", 2, 5);
            Assert.Equal(5, Find<ProgressBar>(control).Maximum);
            Assert.Equal(2, Find<ProgressBar>(control).Value);
            Assert.Equal("Aligning the photos", Find<Label>(control).Text);

            control.DisableNotification = true;
            ReportFromWorker(control, "Merging", 4, 5);
            // With notifications disabled the bar keeps its earlier value of 2.
            Assert.Equal(2, Find<ProgressBar>(control).Value);

            bool done = false;
            control.ProgressDone += delegate { done = true; };
            control.Notifier.StopProgress();
            Assert.True(done);
        }
    }

    [Fact]
    public void TheStopButtonRaisesStopButtonClicked()
    {
        ProgressControl control = new ProgressControl();
        bool clicked = false;
        control.StopButtonClicked += delegate { clicked = true; };
        Find<KButton>(control).PerformClick();
        Assert.True(clicked);
    }

    [Fact]
    public void HidingTheButtonOrTheBarShrinksTheControl()
    {
        using (Form form = new Form())
        {
            ProgressControl control = new ProgressControl();
            form.Controls.Add(control);
            int height = control.Height;
            int formHeight = form.Height;
            int button = Find<KButton>(control).Height;
            int bar = Find<ProgressBar>(control).Height;

            control.AllowCancel = false;
            // The control loses exactly the button's height, and the form shrinks by the same
            // amount.
            Assert.Equal(height - button, control.Height);
            Assert.Equal(formHeight - button, form.Height);
            // Only a change of visibility resizes.
            control.AllowCancel = false;
            Assert.Equal(height - button, control.Height);

            control.ShowBar = false;
            // Hiding the bar as well subtracts its height on top of the button's.
            Assert.Equal(height - button - bar, control.Height);
        }
    }
}
