/*
 * Tests for the control that picks the program a photo is exported to, and for how it keeps that
 * choice in the registry. The test class saves the stored list, the index, the enabled flag and
 * the current directory when it is created, and Dispose writes them back. Each test seeds those
 * registry values, shows the control on a form through Load, and checks the combo box items,
 * ExportProgram and the values stored back after each change. The fallback tests point the current
 * directory at a temporary folder, so that the control's scan for programs finds what the test put
 * there or nothing at all.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Quarevel.Misc;
using Xunit;
using ZaltaNix;

public class ExportControlTests : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test and disposes it afterwards, so these snapshots let
    /// every test change the shared registry values freely.
    /// </summary>
    private readonly string list = RegistryAccess.ExportProgramsListString;
    private readonly int index = RegistryAccess.ExportProgramsIndex;
    private readonly bool enabled = RegistryAccess.ExportEnabled;
    private readonly string directory = Environment.CurrentDirectory;

    public void Dispose()
    {
        RegistryAccess.ExportProgramsListString = list;
        RegistryAccess.ExportProgramsIndex = index;
        RegistryAccess.ExportEnabled = enabled;
        Environment.CurrentDirectory = directory;
    }

    /// <summary>
    /// Shows the control, so that its items are loaded, and returns its first ComboBox child, or
    /// null if there is none.
    /// </summary>
    private static ComboBox Load(ExportControl control, Form form)
    {
        form.Controls.Add(control);
        form.Show();
        Application.DoEvents();
        foreach (Control c in control.Controls)
            if (c is ComboBox)
                return (ComboBox)c;
        return null;
    }

    [Fact]
    public void RestoresTheStoredProgramsAndStoresEveryChange()
    {
        // Entries are separated by '|', and each holds a path and a shown name split by '*', as
        // the assertions on Items[0] and ExportProgram show.
        RegistryAccess.ExportProgramsListString = "/opt/editor/editor.exe*Editor|DefaultViewer*Default Viewer";
        RegistryAccess.ExportProgramsIndex = 1;
        RegistryAccess.ExportEnabled = true;
        using (Form form = new Form())
        {
            ExportControl control = new ExportControl();
            ComboBox programs = Load(control, form);
            // The two stored programs, then the separator at index 2 and the browse item at index
            // 3 that the steps below select.
            Assert.Equal(4, programs.Items.Count);
            Assert.Equal("Editor", programs.Items[0].ToString());
            // Stored index 1 picks the second entry, the default viewer.
            Assert.Equal(ExportControl.DefaultViewerKey, control.ExportProgram);
            Assert.True(programs.Enabled);

            programs.SelectedIndex = 0;
            Assert.Equal("/opt/editor/editor.exe", control.ExportProgram);
            Assert.Equal(0, RegistryAccess.ExportProgramsIndex);
            // The separator item puts the selection back on the first program.
            programs.SelectedIndex = 2;
            Assert.Equal(0, programs.SelectedIndex);
            // Browse with its file dialog cancelled leaves the program chosen before.
            programs.SelectedIndex = 1;
            // Setting index 3 returns only after the browse window closes; this timer ticks inside
            // that modal loop and closes the first open form other than the test's own.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += delegate
                {
                    foreach (Form open in Application.OpenForms)
                        if (open != form)
                        {
                            open.Close();
                            break;
                        }
                };
                timer.Start();
                programs.SelectedIndex = 3;
            }
            Assert.Equal(1, programs.SelectedIndex);
            Assert.Equal(ExportControl.DefaultViewerKey, control.ExportProgram);

            // The second child is the check box; clearing it stores ExportEnabled as false and
            // disables the program list.
            CheckBox openWith = (CheckBox)control.Controls[1];
            openWith.Checked = false;
            Assert.False(RegistryAccess.ExportEnabled);
            Assert.False(programs.Enabled);
        }
    }

    [Fact]
    public void ABrokenStoredListFallsBackToTheProgramsOnDisk()
    {
        string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
        string folder = Path.Combine(root, "Adobe", "Adobe Photoshop 2024");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, "photoshop.exe"), "");
        // The program folders of this machine are empty paths, so the scan looks in the current one.
        Environment.CurrentDirectory = root;
        // A list without a '*' split and an index past its end, so the stored value can't be used.
        RegistryAccess.ExportProgramsListString = "editor.exe";
        RegistryAccess.ExportProgramsIndex = 5;
        try
        {
            using (Form form = new Form())
            {
                ExportControl control = new ExportControl();
                ComboBox programs = Load(control, form);
                // Only the program found on disk, followed by the separator and the browse item.
                Assert.Equal(3, programs.Items.Count);
                Assert.Equal("Adobe Photoshop 2024", programs.Items[0].ToString());
                Assert.EndsWith("photoshop.exe", control.ExportProgram);
                // The found program replaces the broken list in the registry, written as path '*'
                // name.
                Assert.StartsWith(Path.Combine(folder, "photoshop.exe") + "*Adobe Photoshop 2024", RegistryAccess.ExportProgramsListString);
            }
        }
        finally
        {
            // The current directory is put back before the delete, as Windows won't remove a
            // folder that a process uses as its current directory.
            Environment.CurrentDirectory = directory;
            Directory.Delete(root, true);
        }
    }

    [Fact]
    public void WithNothingStoredOrFoundTheDefaultViewerIsTheOnlyProgram()
    {
        // A folder where the program scan is expected to find nothing.
        Environment.CurrentDirectory = Path.GetTempPath();
        RegistryAccess.ExportProgramsListString = "";
        RegistryAccess.ExportProgramsIndex = 3;
        using (Form form = new Form())
        {
            ExportControl control = new ExportControl();
            ComboBox programs = Load(control, form);
            Assert.Equal(3, programs.Items.Count);
            Assert.Equal("Default Viewer", programs.Items[0]);
            Assert.Equal(ExportControl.DefaultViewerKey, control.ExportProgram);
            // Both the index and the list are rewritten to describe the default viewer alone.
            Assert.Equal(0, RegistryAccess.ExportProgramsIndex);
            Assert.Equal("DefaultViewer*Default Viewer", RegistryAccess.ExportProgramsListString);
        }
    }
}
