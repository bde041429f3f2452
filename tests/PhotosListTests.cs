/*
 * Drives PhotosListView, WhiteBalanceExposuresControl and CheckExposuresControl inside one 700 by
 * 700 form per test instance, checking what each control shows and returns after loads, clicks,
 * focus changes and direct calls. Shown adds a control to that form, shows it and pumps queued
 * messages, so handles and layout exist before a test reads them. Part then finds child controls
 * by name. Mouse input is given as raw window messages passed to the protected WndProc through
 * reflection. Message boxes are caught by a timer that reads and closes them while the modal call
 * is still running.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Quarevel.Imaging;
using Quarevel.Imaging.Processing.Settings;
using Quarevel.Misc;
using Quarevel.Misc.Exceptions;
using Xunit;
using ZaltaNix;

/// <summary>
/// PhotosListView on bracketed JPEGs (with and without EXIF), WhiteBalanceExposuresControl and
/// CheckExposuresControl, in a shown form, worked with clicks, focus and their public calls.
/// </summary>
public class PhotosListTests : IDisposable
{
    // The JPEGs with EXIF come from PhotoLoadingTests (grey level, exposure time 1/t at f/8, ISO 100 unless told;
    // t = 0 leaves the exposure time out).
    private readonly PhotoLoadingTests jpegs = new PhotoLoadingTests();
    /// <summary>
    /// Every control under test is added to this one form; xUnit builds a new class instance for
    /// each test, so each test starts with an empty form.
    /// </summary>
    private readonly Form form = new Form { Size = new Size(700, 700) };

    /// <summary>
    /// xUnit calls this after each test: the form goes first, taking the controls added to it, then
    /// the JPEG helper.
    /// </summary>
    public void Dispose()
    {
        form.Dispose();
        jpegs.Dispose();
    }

    /// <summary>
    /// Adds the control to the shared form and shows the form; DoEvents runs the queued messages so
    /// the control has a handle and a layout before the caller clicks it or reads its children. A
    /// second call in the same test adds to the same, already shown form.
    /// </summary>
    private T Shown<T>(T control) where T : Control
    {
        form.Controls.Add(control);
        form.Show();
        Application.DoEvents();
        return control;
    }

    /// <summary>
    /// Searches every level below owner for a control with that Name and casts the first match;
    /// with no match, indexing the empty array throws, and a wrong type throws on the cast.
    /// </summary>
    private static T Part<T>(Control owner, string name) where T : Control
    {
        return (T)owner.Controls.Find(name, true)[0];
    }

    /// <summary>
    /// Reads one column for every row as FormattedValue, so the asserts compare what the user sees,
    /// such as "+1.00", rather than the stored value.
    /// </summary>
    private static object[] Column(DataGridView grid, string name)
    {
        object[] values = new object[grid.Rows.Count];
        for (int i = 0; i < values.Length; i++)
            values[i] = grid.Rows[i].Cells[name].FormattedValue;
        return values;
    }

    /// <summary>A left click, as the window messages of the mouse bring it, on a cell's middle.</summary>
    private static void Click(DataGridView grid, int column, int row)
    {
        // The cell's rectangle in grid coordinates; false asks for the whole cell, not just its
        // visible part.
        Rectangle cell = grid.GetCellDisplayRectangle(column, row, false);
        // Packs the click point as mouse messages carry it: y in the high 16 bits, x in the low
        // 16. A cell at X 40, Y 22 with size 100 by 22 gives x 90 and y 33, so the value is (33 <<
        // 16) | 90.
        IntPtr at = (IntPtr)(((cell.Y + cell.Height / 2) << 16) | (cell.X + cell.Width / 2));
        // WndProc is protected, so reflection is how the grid gets a raw message as if Windows had
        // sent it.
        MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
        // 0x201 is WM_LBUTTONDOWN, with wParam 1 (MK_LBUTTON, left button held); the grid handles
        // it like a real press.
        wndProc.Invoke(grid, new object[] { Message.Create(grid.Handle, 0x201, (IntPtr)1, at) });
        // 0x202 is WM_LBUTTONUP at the same point, which completes the click.
        wndProc.Invoke(grid, new object[] { Message.Create(grid.Handle, 0x202, IntPtr.Zero, at) });
        // Lets anything the click queued run before the caller checks the result.
        Application.DoEvents();
    }

    /// <summary>
    /// Runs action and gives the text of the message box that it shows (closed at once), or null.
    /// </summary>
    private static string MessageShownBy(Action action)
    {
        // Stays null when no message box opens while action runs.
        string text = null;
        // A Windows Forms timer ticks on the UI thread, and only while messages are pumped, which
        // a modal message box does inside action. Every 50 ms the handler looks for the box; the
        // using block stops and disposes the timer once action returns.
        using (Timer timer = new Timer { Interval = 50 })
        {
            timer.Tick += delegate
            {
                // The box is found by the name of its type among all open forms, since no
                // reference to it reaches the test.
                foreach (Form open in Application.OpenForms)
                    if (open.GetType().Name == "MessageBoxForm")
                    {
                        // Mono's message box keeps its text in this field.
                        text = (string)open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(open);
                        // Closing the box ends its modal loop, so action continues and returns.
                        open.Close();
                        // Only one box is handled per tick; a later box is caught by a later tick.
                        break;
                    }
            };
            timer.Start();
            // Blocks while a box is open; the tick above is what lets it finish.
            action();
        }
        return text;
    }

    /// <summary>
    /// LoadPhotos returns which form the caller should show next: Hdr for a bracketed set with
    /// usable exposure data, PreProcessForm for one photo, FullForm when EVs have to be guessed.
    /// </summary>
    [Fact]
    public void BracketedJpegsAreListedDarkestFirstWithExifAndGuessedEVs()
    {
        PhotosListView list = Shown(new PhotosListView());
        // Passed in middle, bright, dark order, so the grid's order shows that the list sorts them
        // by exposure.
        string[] files = { jpegs.Jpeg("middle.jpg", 60, 40, 89, 250, 1, false), jpegs.Jpeg("bright.jpg", 60, 40, 124, 125, 1, false),
                           jpegs.Jpeg("dark.jpg", 60, 40, 63, 500, 1, false) };

        Assert.Equal(ESourceChooserFormCase.Hdr, list.LoadPhotos(files));
        DataGridView grid = Part<DataGridView>(list, "dgrImages");
        // Darkest first by exposure time: 1/500 s, then 1/250 s, then 1/125 s. The test expects
        // the file names with two leading spaces.
        Assert.Equal(new object[] { "  dark.jpg", "  middle.jpg", "  bright.jpg" }, Column(grid, "FileName"));
        Assert.Equal(new object[] { "1/500 s, f/8, ISO 100", "1/250 s, f/8, ISO 100", "1/125 s, f/8, ISO 100" },
            Column(grid, LocalText.TextLabelReadFromExif));
        // EVs are relative to the middle photo at 0.00: the 1/500 s photo, with half its exposure
        // time, shows +1.00, and the 1/125 s photo shows -1.00.
        Assert.Equal(new object[] { "+1.00", "0.00", "-1.00" }, Column(grid, "EV"));
        // Each row's thumbnail cell holds a Bitmap, in line with ThumbnailsCouldNotBeLoaded being
        // false below.
        Assert.All(Column(grid, "Image"), image => Assert.IsType<Bitmap>(image));
        Assert.Equal(3, list.NumberOfSelectedPhotos);
        Assert.False(list.ThumbnailsCouldNotBeLoaded);

        // One photo, and several without their exposure times.
        Assert.Equal(ESourceChooserFormCase.PreProcessForm, list.LoadPhotos(new[] { files[0] }));
        // Exposure time 0 leaves it out of the EXIF, so no EV can be read and FullForm is
        // expected.
        Assert.Equal(ESourceChooserFormCase.FullForm, Shown(new PhotosListView()).LoadPhotos(new[]
            { jpegs.Jpeg("a.jpg", 60, 40, 63, 0, 1, false), jpegs.Jpeg("b.jpg", 60, 40, 124, 0, 1, false) }));

        // Two photos taken with the same settings: their EVs are guessed, and the note counts them.
        PhotosListView same = Shown(new PhotosListView());
        // files[0] and the new c.jpg are both 1/250 s, f/8, ISO 100, so two photos share their
        // settings and the EVs can't be taken from them.
        Assert.Equal(ESourceChooserFormCase.FullForm, same.LoadPhotos(new[] { files[0], files[1], jpegs.Jpeg("c.jpg", 60, 40, 63, 250, 1, false) }));
        // Only the start of the note is asserted, the part that says two photos repeat.
        Assert.StartsWith("The exposure settings of two photos are the same", Part<Label>(same, "lblNoDetection").Text);

        // The same exposure from other settings (1/500 s at ISO 200 beside 1/250 s at ISO 100) is no repeat.
        Assert.Equal(ESourceChooserFormCase.Hdr, Shown(new PhotosListView()).LoadPhotos(new[] { files[0], jpegs.Jpeg("iso200.jpg", 60, 40, 89, 500, 1, false, 200) }));
    }

    /// <summary>
    /// Clicking column 0 of a row toggles that photo's check state; each click raises
    /// CheckStateChanged once and updates the two note labels.
    /// </summary>
    [Fact]
    public void UncheckingPhotosChangesTheSelectionAndTheNotes()
    {
        PhotosListView list = Shown(new PhotosListView());
        // Passed as bright, dark, middle: the grid sorts them to dark, middle, bright, while the
        // photo lists below keep this input order.
        list.LoadPhotos(new[] { jpegs.Jpeg("bright.jpg", 60, 40, 124, 125, 1, false), jpegs.Jpeg("dark.jpg", 60, 40, 63, 500, 1, false),
                                jpegs.Jpeg("middle.jpg", 60, 40, 89, 250, 1, false) });
        DataGridView grid = Part<DataGridView>(list, "dgrImages");
        Label note = Part<Label>(list, "lblnfoCheckedPhotos1");
        int changes = 0;
        // Counts every check change, so the test can show that one click gives one event.
        list.CheckStateChanged += delegate { changes++; };

        // Row 0 is dark.jpg after sorting, so unchecking it leaves bright and middle.
        Click(grid, 0, 0);
        Assert.Equal(1, changes);
        Assert.Equal(2, list.NumberOfSelectedPhotos);
        // SelectedPhotos follows the input order, so bright comes before middle.
        Assert.Equal(new[] { "bright.jpg", "middle.jpg" }, list.SelectedPhotos.ConvertAll(photo => photo.ShortFileName));
        Assert.Equal("Uncheck a photo to leave it out of the merge.", note.Text);

        // Row 1 is middle.jpg; unchecking it leaves one photo, below the two a merge needs, and
        // both labels switch to the warning texts.
        Click(grid, 0, 1);
        Assert.Equal("bright.jpg", Assert.Single(list.SelectedPhotos).ShortFileName);
        Assert.Equal(LocalText.TextMergeRequiresAtLeast2Photos, note.Text);
        Assert.Equal(LocalText.TextMergeCancelToLoadSingle, Part<Label>(list, "lblnfoCheckedPhotos2").Text);
        // CheckablePhotos is also in input order (bright, dark, middle), so only its first entry
        // is still checked.
        Assert.Equal(new[] { true, false, false }, list.CheckablePhotos.ConvertAll(photo => photo.IsChecked));

        // A second click on row 1 checks middle.jpg again; the third change brings back the normal
        // note.
        Click(grid, 0, 1);
        Assert.Equal(3, changes);
        Assert.Equal("Uncheck a photo to leave it out of the merge.", note.Text);

        // The wheel turned on down past the last row stops there.
        for (int i = 0; i < 4; i++)
            ImageViewTests.Send(grid, 0x20A, -120 << 16);   // WM_MOUSEWHEEL, one notch down
        // With three rows, four notches down stop with index 2, the last row, as the first
        // displayed row instead of scrolling past it.
        Assert.Equal(2, grid.FirstDisplayedScrollingRowIndex);

        // Another set loads while a lower row is the current cell.
        Assert.Equal(ESourceChooserFormCase.PreProcessForm, list.LoadPhotos(new[] { jpegs.Jpeg("one.jpg", 60, 40, 89, 250, 1, false) }));
        // The reload replaces the rows even though the current cell was on row 1, which no longer
        // exists; one row is left.
        Assert.Equal(1, grid.Rows.Count);
        // A row selected while the grid has no current cell keeps no visible selection.
        grid.CurrentCell = null;
        grid.Rows[0].Selected = true;
        Assert.Empty(grid.SelectedCells);
    }

    /// <summary>
    /// Without exposure times the EV column comes from the spacing drop-down, and only
    /// ApplyEVChange copies the column into each photo's ExifBuffer.
    /// </summary>
    [Fact]
    public void WithoutExifTheSpacingListAndApplyEVChangeWriteTheEVs()
    {
        PhotosListView list = Shown(new PhotosListView());
        // Exposure time 0 for all three photos, so the label reports missing metadata and the
        // spacing starts on its estimated entry.
        list.LoadPhotos(new[] { jpegs.Jpeg("b.jpg", 60, 40, 124, 0, 1, false), jpegs.Jpeg("m.jpg", 60, 40, 89, 0, 1, false),
                                jpegs.Jpeg("d.jpg", 60, 40, 63, 0, 1, false) });
        DataGridView grid = Part<DataGridView>(list, "dgrImages");
        KComboBox spacing = Part<KComboBox>(list, "cbxSpacing");
        Assert.Equal(LocalText.TextEntryEVFormMissingMetadata, Part<Label>(list, "lblNoDetection").Text);
        Assert.Equal("Estimated", spacing.Text);

        // Index 7 of the drop-down is the 2 EV step: the middle photo stays at 0.00 and the others
        // move two stops each way.
        spacing.SelectedIndex = 7;
        Assert.Equal("2 EV", spacing.Text);
        Assert.Equal(new object[] { "+2.00", "0.00", "-2.00" }, Column(grid, "EV"));
        list.ApplyEVChange();
        // ExifBuffer[4] holds the applied EV in thousandths: the 2 EV step gives -2000, 0 and 2000
        // for the photos in their loaded order.
        Assert.Equal(new[] { -2000, 0, 2000 }, Array.ConvertAll(list.AllLoadedPhotos, photo => photo.ExifBuffer[4]));

        spacing.SelectedIndex = 0;
        Assert.Equal(new object[] { "+1.00", "0.00", "-1.00" }, Column(grid, "EV"));
        list.ApplyEVChange();
        // The 1 EV step gives -1000, 0 and 1000 in the same order.
        Assert.Equal(new[] { -1000, 0, 1000 }, Array.ConvertAll(list.AllLoadedPhotos, photo => photo.ExifBuffer[4]));

        // A typed EV reaches its photo as typed, a fraction too; text that is not one is refused.
        string error = null;
        // A refused entry raises DataError instead of throwing; the handler keeps the exception's
        // message for the check below.
        grid.DataError += delegate(object sender, DataGridViewDataErrorEventArgs e) { error = e.Exception.Message; };
        foreach (string typed in new[] { "1.2", "-1 1/3", "abc" })
        {
            // "1.2" goes into row 0 and both other entries into row 2, so "abc" is tried on the
            // row that has just taken "-1 1/3".
            grid.CurrentCell = grid.Rows[typed == "1.2" ? 0 : 2].Cells["EV"];
            grid.BeginEdit(true);
            grid.EditingControl.Text = typed;
            // EndEdit returns false when the value is refused, so it must be true for the two
            // numbers and false for "abc".
            Assert.Equal(typed != "abc", grid.EndEdit());
        }
        Assert.Equal("\"abc\" is not an exposure value.", error);
        // The fraction "-1 1/3" shows rounded to two places as -1.33, and the refused "abc" did
        // not replace it.
        Assert.Equal(new object[] { "+1.33", "0.00", "-1.33" }, Column(grid, "EV"));
        list.ApplyEVChange();
        Assert.Equal(new[] { -1333, 0, 1200 }, Array.ConvertAll(list.AllLoadedPhotos, photo => photo.ExifBuffer[4]));
    }

    /// <summary>
    /// A file that can't be opened as an image reaches the caller as CantOpenImageException, while
    /// a set that opens but doesn't fit together is reported in a message box and gives NoCase.
    /// </summary>
    [Fact]
    public void AnUnreadableFileIsLeftToTheCallerAndOtherErrorsAreShown()
    {
        PhotosListView list = Shown(new PhotosListView());
        string good = jpegs.Jpeg("good.jpg", 60, 40, 100, 125, 1, false);
        list.LoadPhotos(new[] { good });
        // A text file with a .jpg name, placed beside the good JPEG.
        string text = Path.Combine(Path.GetDirectoryName(good), "notes.jpg");
        File.WriteAllText(text, "not a picture");

        // The exception carries the path of the file that failed, and the list keeps the earlier
        // single photo loaded.
        CantOpenImageException ex = Assert.Throws<CantOpenImageException>(() => list.LoadPhotos(new[] { good, text }));
        Assert.Equal(text, ex.FileName);
        Assert.True(list.PhotosHaveBeenLoaded);
        Assert.Single(list.AllLoadedPhotos);

        // Starts on a value other than NoCase, so the assert proves that LoadPhotos returned
        // NoCase.
        ESourceChooserFormCase loaded = ESourceChooserFormCase.Hdr;
        // tall.jpg is 40 by 60 against the 60 by 40 of good.jpg; the size clash is shown in a
        // message box that MessageShownBy catches and closes.
        string message = MessageShownBy(() => loaded = list.LoadPhotos(new[] { good, jpegs.Jpeg("tall.jpg", 40, 60, 100, 60, 1, false) }));
        Assert.Equal(ESourceChooserFormCase.NoCase, loaded);
        Assert.StartsWith(LocalText.TextMsgErrLoad + "The photos must all have the same size", message);
        // Even after the refused set, PhotosHaveBeenLoaded stays true.
        Assert.True(list.PhotosHaveBeenLoaded);
    }

    /// <summary>
    /// Each grid row shows an exposure's EV, its white balance mode and, for a temperature, its
    /// value; Apply sends the chosen mode to the rows, to the WhiteBalanceInfos entries, or to
    /// both, as cbxAppliesTo says.
    /// </summary>
    [Fact]
    public void WhiteBalanceChoicesApplyToTheExposuresTheResultOrBoth()
    {
        WhiteBalanceExposuresControl control = Shown(new WhiteBalanceExposuresControl());
        // Two exposures at +2 and -2 EV, which become rows 0 and 1 of the grid.
        WhiteBalanceInfos infos = new WhiteBalanceInfos();
        infos.Add(2f);
        infos.Add(-2f);
        control.SetWhiteBalances(infos);
        DataGridView grid = Part<DataGridView>(control, "dgvPerExposureWB");
        KComboBox choice = Part<KComboBox>(control, "cbxWhiteBalance"), appliesTo = Part<KComboBox>(control, "cbxAppliesTo");
        DisablableTextBox temperature = Part<DisablableTextBox>(control, "txtTemperature");
        KButton apply = Part<KButton>(control, "btnSetWB");
        // Cells 0 to 2 of a row are EV label, mode and temperature; a row starts on automatic with
        // an empty temperature.
        Assert.Equal(new object[] { "+2 EV", "Automatic", "" }, Array.ConvertAll(new[] { 0, 1, 2 }, c => grid.Rows[0].Cells[c].Value));
        // The control keeps the very instance it was given, so the changes below are read from
        // infos.
        Assert.Same(infos, control.WhiteBalances);

        // Index 2 is the temperature mode: the box is filled with 6500 and enabled for typing.
        choice.SelectedIndex = 2;
        Assert.Equal("6500", temperature.Text);
        Assert.True(temperature.IsEnabled);
        temperature.Text = "5000";
        apply.PerformClick();
        // After Apply, row 1 shows the mode with a trailing asterisk and the typed 5000, and
        // infos[1] holds 5000 too.
        Assert.Equal(new object[] { "-2 EV", "Temperature *", "5000" }, Array.ConvertAll(new[] { 0, 1, 2 }, c => grid.Rows[1].Cells[c].Value));
        Assert.Equal(5000, infos[1].AdjustedTemperature);

        // Neutral on the result only leaves the rows; automatic on the exposures only changes them.
        choice.SelectedIndex = 1;
        // Leaving the temperature mode empties and disables the box.
        Assert.Equal("", temperature.Text);
        Assert.False(temperature.IsEnabled);
        // appliesTo index 2 is the result only: the rows keep "Temperature *" while neutral lands
        // in infos[0].
        appliesTo.SelectedIndex = 2;
        apply.PerformClick();
        Assert.Equal("Temperature *", grid.Rows[0].Cells[1].Value);
        Assert.Equal(EWhiteBalance.Neutral, infos[0].AdjustedWhiteBalance);
        choice.SelectedIndex = 0;
        // appliesTo index 1 is the exposures only: the rows show "Automatic *" with no
        // temperature, and infos[0] keeps the neutral it had.
        appliesTo.SelectedIndex = 1;
        apply.PerformClick();
        Assert.Equal(new object[] { "Automatic *", "" }, new[] { grid.Rows[0].Cells[1].Value, grid.Rows[0].Cells[2].Value });
        Assert.Equal(EWhiteBalance.Neutral, infos[0].AdjustedWhiteBalance);
    }

    /// <summary>
    /// The temperature box takes 2000 to 50000: a number outside that range is clamped with a
    /// message, and text that is no number is refused by cancelling Validating.
    /// </summary>
    [Fact]
    public void TemperaturesOutOfRangeAreClampedAndTextIsRefused()
    {
        WhiteBalanceExposuresControl control = Shown(new WhiteBalanceExposuresControl());
        Part<KComboBox>(control, "cbxWhiteBalance").SelectedIndex = 2;
        DisablableTextBox temperature = Part<DisablableTextBox>(control, "txtTemperature");
        DataGridView grid = Part<DataGridView>(control, "dgvPerExposureWB");
        bool refused = false;
        // Records e.Cancel of the latest Validating, so refused tells whether the last leave was
        // blocked.
        temperature.Validating += (sender, e) => refused = e.Cancel;
        // Types the text, focuses the box, then moves focus to the grid so the box validates as it
        // loses focus; returns the message box text, or null when none opened.
        Func<string, string> leave = typed => MessageShownBy(() =>
        {
            temperature.Text = typed;
            temperature.Focus();
            Application.DoEvents();
            grid.Focus();
            Application.DoEvents();
        });

        // 1200 is below 2000, so the box is set to 2000 and the message says so.
        Assert.Equal("The temperature can't be below 2000: 1200 was set to 2000.", leave("1200"));
        Assert.Equal("2000", temperature.Text);
        Assert.Equal("The temperature can't be above 50000: 99999 was set to 50000.", leave("99999"));
        Assert.Equal("50000", temperature.Text);
        // Clamping is no refusal: Validating was not cancelled for either out-of-range number.
        Assert.False(refused);
        // 7000 is in range, so no message opens.
        Assert.Null(leave("7000"));
        Assert.Equal("The temperature must be a number between 2000 and 50000.", leave("warm"));
        Assert.True(refused);
        // A refused entry stays in the box as typed.
        Assert.Equal("warm", temperature.Text);
        // Digits beyond what an int holds are refused the same way.
        Assert.Equal("The temperature must be a number between 2000 and 50000.", leave("99999999999"));
    }

    /// <summary>
    /// CheckExposuresControl raises CheckExposureClick for its button, and its two toggles resize
    /// it and return the height change: positive when it grows, negative when it shrinks.
    /// </summary>
    [Fact]
    public void CheckPanelRaisesItsClickAndResizesByTheReturnedDifference()
    {
        CheckExposuresControl check = Shown(new CheckExposuresControl());
        int clicks = 0;
        check.CheckExposureClick += delegate { clicks++; };
        Part<KButton>(check, "btnCheckExposures").PerformClick();
        Assert.Equal(1, clicks);

        WebBrowser report = Part<WebBrowser>(check, "webCheckPhotoResults");
        Panel options = Part<Panel>(check, "pnlCheckExposures");
        int height = check.Height;
        Assert.False(report.Visible);
        // Showing the report grows the control by grown pixels and brings it to FullSize; hiding
        // it gives back the same amount, negated.
        int grown = check.ToggleExposuresInfo(true);
        Assert.True(grown > 0 && report.Visible);
        Assert.Equal(height + grown, check.Height);
        Assert.Equal(check.FullSize, check.Size);
        Assert.Equal(-grown, check.ToggleExposuresInfo(false));
        Assert.Equal(height, check.Height);

        // Hiding the options panel returns minus the panel's height.
        int hidden = check.ToggleExposureOptions(false);
        Assert.Equal(-options.Height, hidden);
        Assert.False(options.Visible);
        Assert.Equal(height + hidden, check.Height);
        Assert.Equal(hidden, check.ToggleExposureOptions(false));
        // Showing the options again returns the positive amount and restores the first height.
        Assert.Equal(-hidden, check.ToggleExposureOptions(true));
        Assert.Equal(height, check.Height);

        // Ctrl with the wheel is held back from the report only, not from the program's other windows.
        Message onReport = Message.Create(report.Handle, 0x20A, (IntPtr)((120 << 16) | 8), IntPtr.Zero);
        // 0x20A is WM_MOUSEWHEEL; wParam carries a delta of 120 in its high word and 8, the
        // MK_CONTROL flag, in its low word. One message is addressed to the report and the other
        // to the test form.
        Message elsewhere = Message.Create(form.Handle, 0x20A, (IntPtr)((120 << 16) | 8), IntPtr.Zero);
        // Under IMessageFilter, true means the message is stopped before it reaches its window and
        // false lets it through.
        Assert.True(check.PreFilterMessage(ref onReport));
        Assert.False(check.PreFilterMessage(ref elsewhere));
    }
}
