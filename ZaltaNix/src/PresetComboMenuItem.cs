using System.IO;
using System.Windows.Forms;
using Quarevel.Imaging.Processing.Settings;
using Quarevel.Misc.Exceptions;

namespace ZaltaNix
{
    /// <summary>
    /// A menu item of the preset menus that carries its preset: the file name (without folder and
    /// extension, or a "*N" method-default marker), the folder and category it lies in, whether it
    /// is built in, its method number and settings. An item with the text "-" stands for a
    /// separator. The menus show clones of their items, which keep the items' click handlers.
    /// </summary>
    public class PresetComboMenuItem : ToolStripMenuItem
    {
        private string category;
        private string fileName;
        private string filePath;
        private bool isBuiltin;
        private int processingMethod;
        private XmpSettings settings;

        public PresetComboMenuItem()
        {
        }

        /// <summary>
        /// A user preset, named after its file.
        /// </summary>
        public PresetComboMenuItem(string text)
            : base(text)
        {
            this.fileName = text;
        }

        public PresetComboMenuItem(string text, bool isBuiltin, string fileName)
            : base(text)
        {
            this.isBuiltin = isBuiltin;
            this.fileName = fileName;
        }

        public string Category
        {
            get { return category; }
            set { category = value; }
        }

        public string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        public string FilePath
        {
            get { return filePath; }
            set { filePath = value; }
        }

        public bool IsBuiltin
        {
            get { return isBuiltin; }
            set { isBuiltin = value; }
        }

        public int ProcessingMethod
        {
            get { return processingMethod; }
            set { processingMethod = value; }
        }

        /// <summary>
        /// The preset's settings. An item of a preset's method reads them from its file the first
        /// time they are asked for: a user preset from its folder, an item without a folder (the
        /// previous session's preset) from the whole path in its file name; null when the file
        /// holds no preset.
        /// </summary>
        public XmpSettings Settings
        {
            get
            {
                if (settings == null && processingMethod > 0)
                {
                    try
                    {
                        settings = XmpSettings.GetSettingsForFile(string.IsNullOrEmpty(filePath) ? fileName : Path.Combine(filePath, fileName + ".xmp"));
                    }
                    catch (XmpSettingsException)
                    {
                    }
                }
                return settings;
            }
            set { settings = value; }
        }

        /// <summary>
        /// A copy with the same preset, state, event handlers and (cloned) sub-items.
        /// </summary>
        public PresetComboMenuItem Clone()
        {
            PresetComboMenuItem clone = new PresetComboMenuItem(Text, isBuiltin, fileName);
            clone.Name = Name;
            clone.category = category;
            clone.filePath = filePath;
            clone.processingMethod = processingMethod;
            clone.settings = settings;
            clone.Checked = Checked;
            clone.Enabled = Enabled;
            clone.Available = Available;
            clone.Image = Image;
            clone.ToolTipText = ToolTipText;
            clone.MergeIndex = MergeIndex;
            clone.Events.AddHandlers(Events);
            foreach (ToolStripItem item in DropDownItems)
            {
                if (item is PresetComboMenuItem)
                    clone.DropDownItems.Add(((PresetComboMenuItem)item).Clone());
                else if (item is ToolStripSeparator)
                    clone.DropDownItems.Add(new ToolStripSeparator());
            }
            return clone;
        }
    }
}
