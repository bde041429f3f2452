using System.Collections.Generic;
using Quarevel.Misc;

namespace Quarevel.Imaging.Processing.Settings
{
    /// <summary>
    /// The undo and redo history of the settings of a PresetControl. CurrentSetting is the entry
    /// undone to or added last; adding an entry drops the ones that could be redone.
    /// SettingsChanged is raised whenever CurrentSetting changes, except through Add.
    /// </summary>
    public class XmpSettingsList
    {
        private List<XmpSettings> history = new List<XmpSettings>();
        private int current;

        public event QuarevelEvents.SettingsChangedHandler SettingsChanged;

        public XmpSettingsList(XmpSettings settings)
        {
            history.Add(settings);
        }

        public XmpSettings CurrentSetting
        {
            get { return history[current]; }
        }

        public bool CanUndo
        {
            get { return current > 0; }
        }

        public bool CanRedo
        {
            get { return current < history.Count - 1; }
        }

        /// <summary>
        /// Goes back one entry and returns it.
        /// </summary>
        public XmpSettings Undo()
        {
            if (CanUndo)
            {
                current--;
                FireSettingsChanged();
            }
            return CurrentSetting;
        }

        /// <summary>
        /// Goes forward one entry and returns it.
        /// </summary>
        public XmpSettings Redo()
        {
            if (CanRedo)
            {
                current++;
                FireSettingsChanged();
            }
            return CurrentSetting;
        }

        public void RemoveRedoHistory()
        {
            history.RemoveRange(current + 1, history.Count - current - 1);
        }

        /// <summary>
        /// Adds settings that the owner has already applied, without raising SettingsChanged.
        /// </summary>
        public void Add(XmpSettings settings)
        {
            RemoveRedoHistory();
            history.Add(settings);
            current = history.Count - 1;
        }

        /// <summary>
        /// Adds settings, loaded from a preset for instance, and raises SettingsChanged.
        /// </summary>
        public void AddSettings(XmpSettings settings)
        {
            Add(settings);
            FireSettingsChanged();
        }

        /// <summary>
        /// Adds the defaults of the current method.
        /// </summary>
        public void SetDefault()
        {
            XmpSettings settings = CurrentSetting.GetCopy();
            settings.SetDefault();
            AddSettings(settings);
        }

        /// <summary>
        /// Adds the sticky values of the current method (its defaults when none were kept).
        /// </summary>
        public void SetSticky()
        {
            XmpSettings settings = CurrentSetting.GetCopy();
            settings.SetSticky();
            AddSettings(settings);
        }

        private void FireSettingsChanged()
        {
            if (SettingsChanged != null)
                SettingsChanged(true);
        }
    }
}
