using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Quarevel.Imaging;
using Quarevel.Imaging.Processing.Settings;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;
using ZaltaNix;

static partial class Program
{
    /// <summary>
    /// The photos given on the command line in a PhotosListView (thumbnails, EXIF exposure and the
    /// guessed EVs; uncheck a photo to leave it out), the white balance of the checked photos, and
    /// the exposure check panel, whose report goes to a WebBrowser.
    /// </summary>
    static void AddExposuresPage(TabControl tabs, string[] args)
    {
        FlowLayoutPanel page = AddPage(tabs, "Exposures");
        Label status = new Label { AutoSize = true, MaximumSize = new Size(1050, 0) };
        page.Controls.Add(status);
        page.SetFlowBreak(status, true);

        PhotosListView list = new PhotosListView();
        // The note under the list (on photos without EXIF) keeps its light back, so its text stays dark.
        list.Controls["panelBottom"].ForeColor = SystemColors.ControlText;
        page.Controls.Add(list);
        FlowLayoutPanel right = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, AutoSize = true };
        page.Controls.Add(right);
        WhiteBalanceExposuresControl whiteBalance = new WhiteBalanceExposuresControl();
        // Until photos fill it, the panel holds an empty set, on which Apply does nothing.
        whiteBalance.SetWhiteBalances(new WhiteBalanceInfos());
        // Its temperature box takes the skin's text-box back, on which the skin's text reads.
        whiteBalance.Controls["txtTemperature"].BackColor = RegistryAccess.UseLightUISkin ? SystemColors.Window : QuarevelConstants.ColorBackTextBoxDark;
        right.Controls.Add(whiteBalance);
        CheckExposuresControl check = new CheckExposuresControl { BorderStyle = BorderStyle.FixedSingle };
        right.Controls.Add(check);
        Button options = new Button { Text = "Hide the check options", AutoSize = true };
        right.Controls.Add(options);

        // The white balance rows are the checked photos, with their EVs about their mean.
        Action fillWhiteBalances = delegate
        {
            List<PhotoImage> photos = list.SelectedPhotos;
            if (photos == null)
                return;
            list.ApplyEVChange();
            float mean = 0;
            foreach (PhotoImage photo in photos)
                mean += photo.ExifBuffer[4] / 1000f / photos.Count;
            WhiteBalanceInfos infos = new WhiteBalanceInfos();
            foreach (PhotoImage photo in photos)
                infos.Add(photo.ExifBuffer[4] / 1000f - mean);
            whiteBalance.SetWhiteBalances(infos);
        };

        if (args.Length == 0)
            status.Text = "Give photo files on the command line (a bracketed set) to fill this page.";
        else
        {
            try
            {
                status.Text = "Loaded as: " + list.LoadPhotos(args);
                fillWhiteBalances();
            }
            catch (CantOpenImageException ex)
            {
                status.Text = ex.Message;
            }
        }
        list.CheckStateChanged += delegate
        {
            status.Text = list.NumberOfSelectedPhotos + " photos checked.";
            fillWhiteBalances();
        };

        check.CheckExposureClick += delegate
        {
            StringBuilder html = new StringBuilder("<html><body><h3>Checked photos</h3><ul>");
            if (list.SelectedPhotos != null)
                foreach (PhotoImage photo in list.SelectedPhotos)
                    html.AppendFormat("<li>{0}: {1:+0.##;-0.##;0} EV</li>", photo.ShortFileName, photo.ExifBuffer[4] / 1000f);
            check.ExposureInfoHtmlText = html.Append("</ul></body></html>").ToString();
            int change = check.ToggleExposuresInfo(true);
            status.Text = string.Format("The report went to the WebBrowser (which shows nothing under Mono); the panel grew by {0} pixels.", change);
        };
        check.HideReportClick += delegate { check.ToggleExposuresInfo(false); };
        options.Click += delegate
        {
            bool show = options.Text.StartsWith("Show");
            check.ToggleExposureOptions(show);
            options.Text = (show ? "Hide" : "Show") + " the check options";
        };
    }
}
