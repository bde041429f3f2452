using System;
using System.Windows.Forms;

namespace ZaltaNix.Win32.Dialogs
{
    /// <summary>
    /// The dialog that asks where to save a preset: a Windows Forms SaveFileDialog, given the
    /// Win32 form of a filter (parts separated by NUL characters), which it turns into the '|'
    /// form.
    /// </summary>
    public class SavePresetDialog : IDisposable
    {
        private SaveFileDialog dialog = new SaveFileDialog();

        public SavePresetDialog(string defaultExtension, string fileName, string filter)
        {
            dialog.DefaultExt = defaultExtension;
            dialog.AddExtension = true;
            dialog.FileName = fileName;
            dialog.Filter = filter.TrimEnd('\0').Replace('\0', '|');
        }

        public string InitialPath
        {
            get { return dialog.InitialDirectory; }
            set { dialog.InitialDirectory = value; }
        }

        public string[] FileNames
        {
            get { return dialog.FileNames; }
        }

        /// <summary>
        /// Shows the dialog; true when the user chose a file.
        /// </summary>
        public bool Show(IWin32Window owner)
        {
            return dialog.ShowDialog(owner) == DialogResult.OK;
        }

        public void Dispose()
        {
            dialog.Dispose();
        }
    }
}
