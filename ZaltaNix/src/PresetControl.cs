/*
 * Shows tone-mapping and blending presets as one drop-down and keeps an undo/redo history of the
 * chosen settings. A MenuStrip that is never added to the control, mnuPreset, holds the master
 * list in order: the save, load and delete commands, Previous, Custom, the default item, built-in
 * presets that SetBuiltinMenu inserts once, and user XMP files that SetMenu re-reads from
 * RegistryAccess.XmpSettingsPath and places after mnuSep1. SetComboFromMenu then clones that list
 * into the drop-down of mnuMain, the only item of the visible strip cbxPreset, and CheckOnly marks
 * one entry and copies its text to mnuMain. A preset click raises BeforeSettingsChanged, which may
 * cancel, loads the file into the XmpSettingsList or, for a file of another method, into a value
 * that CurrentSetting hands out once, and then raises SettingsChanged. The settings list is
 * rebuilt, losing its history, whenever Method or BlendingType changes to a new number.
 */
using System;
using System.IO;
using System.ComponentModel;
using System.Drawing;
using System.IO.Compression;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Quarevel.Misc;
using Quarevel.Imaging.Processing.Settings;
using Quarevel.Misc.Exceptions;
using Quarevel.Utils;

namespace ZaltaNix
{
    /// <summary>
    /// Summary description for PresetControl.
    /// </summary>
    public class PresetControl : UserControl, IQuarevelControl
    {
        #region Designer Variables
        /// <summary>
        /// Hidden by the constructor, which also shrinks the control by the label's height and
        /// moves the strip up to where the label was.
        /// </summary>
        private Label lblPreset;
        #endregion
        /// <summary>
        /// Master list of menu items in display order; it is never added to Controls, so it only
        /// serves as the source that SetComboFromMenu copies into the visible drop-down.
        /// </summary>
        private MenuStrip mnuPreset;
        /// <summary>
        /// Sole item of cbxPreset; its Text shows the current preset name (set by CheckOnly) and
        /// its drop-down holds the clones built by SetComboFromMenu.
        /// </summary>
        private PresetComboMenuItem mnuMain;
        private PresetComboMenuItem mnuItmDefault;
        private PresetComboMenuItem mnuItmPrevious;
        private PresetComboMenuItem mnuItmLoadSettings;
        private PresetComboMenuItem mnuItmSaveSettings;
        private PresetComboMenuItem mnuItmDeleteSettings;
        private PresetComboMenuItem mnuItmExportSettings;
        /// <summary>
        /// Separators are PresetComboMenuItems rather than ToolStripSeparators; SetComboFromMenu
        /// turns any item whose text is "-" into a real separator. User preset files sit between
        /// mnuSep1 and mnuSep2.
        /// </summary>
        private PresetComboMenuItem mnuSep1;
        private PresetComboMenuItem mnuSep2;
        private PresetComboMenuItem mnuSep4;
        private PresetComboMenuItem mnuSep5;
        /// <summary>
        /// The only visible strip; it holds just mnuMain, so it behaves like a combo box whose
        /// single button opens the preset list.
        /// </summary>
        private MenuStrip cbxPreset;
        private System.ComponentModel.Container components = null;
        protected int sepIdx;
        /// <summary>
        /// Undo/redo history of settings; CreateSettings replaces it, and with it the whole
        /// history, each time the method number changes.
        /// </summary>
        protected XmpSettingsList settingsList;
        private XmpSettings initialSetting;
        protected string sepLabel;
        private const string SeparatorStart = "---";

        /// <summary>
        /// Its start folder is re-read from the registry before each use, and the registry is
        /// updated after a successful load.
        /// </summary>
        OpenFileDialog openXmpDialog;
        OpenFileDialog deleteXmpDialog;
        /// <summary>
        /// Checked when the current settings match no listed preset, for example after a load from
        /// outside the preset folder or a mismatching AddSettingsToList.
        /// </summary>
        PresetComboMenuItem mnuItmCustom;
        
        /// <summary>
        /// Rebuilt on every read of the SaveXmpDialog property, which disposes the previous
        /// instance first.
        /// </summary>
        ZaltaNix.Win32.Dialogs.SavePresetDialog saveXmpDialog;
        
        // this is the method type for which this instance has been created
        private int method;
        
        /// <summary>
        /// Blending type number; the constructor starts it equal to method, and GetPresetsFiles
        /// uses it as a second filter when the method test rejects a file.
        /// </summary>
        private int ebType;
	
        /// <summary>
        /// Does nothing until a drop-down has been built by SetMenu; otherwise marshals to the UI
        /// thread and goes through the default item's click handler, so BeforeSettingsChanged
        /// subscribers can still cancel the reset.
        /// </summary>
        public void SetDefault()
        {
            if(mnuMain.DropDownItems.Count == 0)
                return;
            
            if(InvokeRequired)
            {
                Invoke(new MethodInvoker(SetDefault));
                return;
            }
            
            MenuItemDefaultSettingsClick(mnuItmDefault, null);
        }

        private ECustomControlColorScheme colorScheme;

        /// <summary>
        /// Unlike PresetName, returns the Custom item's text as well. Only top-level drop-down
        /// entries are scanned, so a checked preset inside a category submenu gives null.
        /// </summary>
        public string SelectedItemText
        {
            get
            {
                foreach (ToolStripItem item in mnuMain.DropDownItems)
                {
                    if ((item is ToolStripMenuItem) && ((ToolStripMenuItem)item).Checked)
                        return item.Text;
                }
                return null;
            }
        }
        private bool allowSave = true;
        
        /// <summary>
        /// Only toggles the master save item; the drop-down is rebuilt from the master list by
        /// SetComboFromMenu.
        /// </summary>
        public bool AllowSave
        {
            get
            {
                return allowSave;
            }
            set
            {
                allowSave = value;
                mnuItmSaveSettings.Visible = value;
            }
        }
        private bool allowDelete = true;
        /// <summary>
        /// The separator mnuSep5 is hidden with the delete item because it sits directly after it
        /// in the master list.
        /// </summary>
        public bool AllowDelete
        {
            get
            {
                return allowDelete;
            }
            set
            {
                allowDelete = value;
                mnuItmDeleteSettings.Visible = value;
                mnuSep5.Visible = value;
            }
        }
        
        /// <summary>
        /// DesignMode is not yet set while a control is being constructed, so the LicenseManager
        /// usage mode is also checked; the constructor relies on this to decide whether to swallow
        /// its exception.
        /// </summary>
        protected bool InDesignMode
        {
            get 
            {
                if(DesignMode)
                    return true;
                return LicenseManager.UsageMode == LicenseUsageMode.Designtime;
            }
        }
        
        /// <summary>
        /// Must be set before InitializeComponent runs, as the constructor does, because that
        /// method reads it to decide whether the default item joins the master list at all.
        /// </summary>
        public bool ShowAllPresets
        {
        	get;
        	set;
        }
        
        /// <summary>
        /// Gates exposure-fusion and other blending entries: in the built-in list, in the user file
        /// filter and in LoadXmpSettings, which refuses such files when this is false.
        /// </summary>
        public bool AllowExposureFusion
        {
        	get;
        	set;
        }
        
        #region Properties
        
        #region Events
        public event QuarevelEvents.SettingsChangedHandler SettingsChanged;
        public event QuarevelEvents.BeforeSettingsChangedHandler BeforeSettingsChanged;
        /// <summary>
        /// The manual flag is passed straight to subscribers; the parameterless overload always
        /// reports true.
        /// </summary>
        protected void FireSettingsChangedEvent(bool manual)
        {
            if(SettingsChanged != null)
                SettingsChanged(manual);
        }
        protected void FireSettingsChangedEvent()
        {
            FireSettingsChangedEvent(true);
        }
        
        /// <summary>
        /// Returns true when nobody subscribes; otherwise the handlers' Cancel decides. The event
        /// type is chosen by comparing the sender's text with the Previous item's text, so any
        /// clone with that text also counts as Previous. The sender must be a PresetComboMenuItem
        /// or the cast throws.
        /// </summary>
        protected bool FireBeforeSettingsChangedEvent(object sender)
        {
            bool proceed = true;
            
            BeforeSettingsChangedEventArgs e = new BeforeSettingsChangedEventArgs();
            e.EventType = ((PresetComboMenuItem)sender).Text == mnuItmPrevious.Text?
                            SettingsChangedType.PreviousSettings :
                            SettingsChangedType.Normal;
            
            if(BeforeSettingsChanged != null) {
                BeforeSettingsChanged(this, e);
                proceed = !e.Cancel;
            }
            return proceed;
        }
        
        /// <summary>
        /// Save raises SettingsSaving before the dialog opens, then exactly one of SettingsSaved,
        /// with the written path, or SettingsSavingCancelled, when the dialog is aborted or writing
        /// fails.
        /// </summary>
        public event QuarevelEvents.SettingsSavedHandler SettingsSaved;
        public event EventHandler SettingsSaving;
        public event EventHandler SettingsSavingCancelled;
        protected void FireSettingsSavedEvent(string fileName)
        {
            if(SettingsSaved != null)
                SettingsSaved(fileName);
        }
        protected void FireSettingsSavingEvent()
        {
            if (SettingsSaving != null) SettingsSaving(this, new EventArgs());
        }
        protected void FireSettingsSavingCancelledEvent()
        {
            if (SettingsSavingCancelled != null) SettingsSavingCancelled(this, new EventArgs());
        }
        #endregion
        /// <summary>
        /// Holds a loaded file whose method differs from this control's; differentMethod marks it
        /// as pending for CurrentSetting.
        /// </summary>
        private XmpSettings selectedSettings;
        private bool differentMethod = false;
        private int selectedIndex = 0;
        /// <summary>
        /// One-shot: after a file of another method is loaded, the first read returns that file's
        /// settings and clears the flag; every later read returns the history's current setting.
        /// Internal reads count too, such as those in GetPresetsFiles, OnLoad,
        /// SettingsSettingsChanged and the save tracing, so any of them can use up the pending
        /// value.
        /// </summary>
        public XmpSettings CurrentSetting 
        {
            get 
            {
                if(differentMethod)
                {
                    differentMethod = false;
                    return selectedSettings;
                }
                return settingsList.CurrentSetting;
            }
        }
        public XmpSettingsList SettingsHistory 
        { 
            get 
            {
                return settingsList;
            } 
        }
        
        /// <summary>
        /// A null argument is replaced by defaults for the method number, so the list always starts
        /// with one setting. The new list's change event is wired to SettingsSettingsChanged so the
        /// menu check follows undo, redo and other history changes.
        /// </summary>
        private void CreateSettings(int method, XmpSettings settings)
        {
            if(settings == null) 
            {
                settings = XmpSettings.GetXmpSettings(method);
                settings.SetDefault();
            }
            settingsList = new XmpSettingsList(settings);
            settingsList.SettingsChanged += new QuarevelEvents.SettingsChangedHandler(SettingsSettingsChanged);
        }
        /// <summary>
        /// Setting the same value keeps the history; a new value rebuilds the settings list with
        /// defaults and leaves the menu as it is.
        /// </summary>
        public EToneMappingMethod Method
        {
            get 
            {
                return (EToneMappingMethod) method;
            }
            set 
            {
                int newType = (int) value;
                if(newType != method) 
                {
                    method = newType;
                    CreateSettings(method, null);
                }
            }
        }
        /// <summary>
        /// Hidden from designer serialization. After any set, method equals the blending number,
        /// even when the value is unchanged and no new list is created; e.g. setting ExposureFusion
        /// again keeps the history but still overwrites method.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public EBlendingType BlendingType
        {
            get
            {
                return (EBlendingType) ebType;
            }
            set
            {
                int newEBType = (int) value;
                if(newEBType != ebType)
                {
                    ebType = newEBType;
                    CreateSettings(ebType, null);
                }
                method = ebType;
            }
        }
        #endregion
        
        /// <summary>
        /// Parameterless form used by the designer; it starts with the DetailsEnhancer method and
        /// default settings.
        /// </summary>
        public PresetControl()
            : this(EToneMappingMethod.DetailsEnhancer)
        {
        }
        
        public PresetControl(EToneMappingMethod method)
            : this(method, null)
        {
        }
        
        /// <summary>
        /// Takes the method from the settings object, so settings must not be null here.
        /// </summary>
        public PresetControl(ToneMappingSettings settings)
        	: this(settings.Method, settings)
        {
        }
        
        public PresetControl(EToneMappingMethod method, ToneMappingSettings settings)
            : this((int) method, settings)
        {
        }
        
        public PresetControl(int method, XmpSettings settings)
            : this(method, settings, false, false) {}
            
        /// <summary>
        /// Order matters: ShowAllPresets is set before InitializeComponent reads it, and
        /// CreateSettings runs before SetBuiltinMenu because HasBuiltinPresets inspects the new
        /// settings list. Any failure is swallowed at design time and rethrown wrapped at run time.
        /// </summary>
        public PresetControl(int method, XmpSettings settings, bool showAll, bool allowEF)
        {
            try {
                ShowAllPresets = showAll;
                AllowExposureFusion = allowEF;
                SetStyle(ControlStyles.SupportsTransparentBackColor, true);
                
                this.method = method;
                ebType = method;
                InitializeComponent();
                
                mnuPreset.TabStop = false;
                
                // Only these method numbers get a method-specific default caption; any other keeps
                // the text from the resources.
                switch (method)
                {
                    case (int)EToneMappingMethod.ToneCompressor:
                        mnuItmDefault.Text = LocalText.TextPresetThumbnailsCompressorDefault;
                        break;
                    case (int)EToneMappingMethod.ContrastOptimizer:
                        mnuItmDefault.Text = LocalText.TextPresetThumbnailsContrastOptimizerDefault;
                        break;
                    case (int)EToneMappingMethod.ToneBalancer:
                        mnuItmDefault.Text = LocalText.TextPresetThumbnailsToneBalancerDefault;
                        break;
                    case  (int)EBlendingType.ExposureFusion:
                        mnuItmDefault.Text = LocalText.TextPresetThumbnailsFusionDefault;
                        break;
                    case (int)EBlendingType.RealisticType3:
                        mnuItmDefault.Text = LocalText.TextPresetThumbnailsRealisticDefault;
                        break;
                }
                
                BackColor = Color.Transparent;
                lblPreset.Visible = false;
                cbxPreset.Location = new Point(cbxPreset.Left, lblPreset.Top);
                Size = new Size(Width, Height - lblPreset.Height);

                openXmpDialog.InitialDirectory = RegistryAccess.LastOpenDirectoryForPresets;
                deleteXmpDialog.InitialDirectory = RegistryAccess.XmpSettingsPath;

                // Starts from empty strips so that only mnuMain ends up in cbxPreset and its
                // drop-down stays empty until SetMenu fills it.
                cbxPreset.Items.Clear();
                mnuMain.DropDownItems.Clear();
                
                
                initialSetting = settings;
                CreateSettings(method, settings);
                SetBuiltinMenu();

                cbxPreset.AutoSize = false;
                // The drop-down under mnuMain stays empty until OnLoad calls SetMenu.
                cbxPreset.Items.Add(mnuMain);
                KMenuStripRenderer r = new KMenuStripRenderer();
                r.MainMenuStrip = cbxPreset;
                cbxPreset.Renderer = r;

                SizeChanged += new EventHandler(PresetControlSizeChanged);
                
                // Hovering the menu button moves focus to the control, see
                // PresetComboBoxMouseMove.
                mnuMain.MouseMove += new MouseEventHandler(PresetComboBoxMouseMove);
            }
            catch(Exception e)
            {
                if(!InDesignMode)
                    throw new Exception("Designer mode not set: " + e);
            }
       }		
        
        /// <summary>
        /// Focuses the parent of the strip when neither it nor the strip has focus; the strip's
        /// parent is this control, to which the designer code adds it.
        /// </summary>
        private void PresetComboBoxMouseMove(object sender, MouseEventArgs e)
        {
            if(!cbxPreset.Parent.Focused && !cbxPreset.Focused)
                cbxPreset.Parent.Focus();
        }
        
       /// <summary>
       /// Keeps the visible strip and its single button the same size as the control.
       /// </summary>
       private void PresetControlSizeChanged(object sender, EventArgs e)
        {
            mnuMain.Size = Size;
            cbxPreset.Size = Size;
        }

        /// <summary>
        /// Only a setting of this control's method is copied into the history; either way the menu
        /// is then searched, and Custom is checked when nothing matches, which always happens for
        /// another method because CheckMenuForSetting rejects it.
        /// </summary>
        public void AddSettingsToList(XmpSettings setting)
        {
            if(method == setting.MethodNumber)
                settingsList.Add(setting.GetCopy());
            if(!CheckMenuForSetting(setting))
                CheckOnly(mnuItmCustom);
        }

        /// <summary>
        /// Replaces the strip renderer with one built for the current ColorScheme.
        /// </summary>
        public void CleanupSkinImages()
        {
            KMenuStripRenderer r = new KMenuStripRenderer(ColorScheme);
            r.MainMenuStrip = cbxPreset;
            cbxPreset.Renderer = r;
        }

        /// <summary>
        /// Each assignment rebuilds the renderer through CleanupSkinImages.
        /// </summary>
        public ECustomControlColorScheme ColorScheme
        {
            set
            {
                this.colorScheme = value;
                CleanupSkinImages();
            }
            get
            {
                return this.colorScheme;
            }
        }

        /// <summary>
        /// Reads the drop-down clones, which CheckOnly checks, not the master list. Custom gives
        /// null, not its text.
        /// </summary>
        public string PresetName
        {
            get
            {
                foreach (ToolStripItem item in mnuMain.DropDownItems)
                {
                    if ((item is ToolStripMenuItem) && ((ToolStripMenuItem)item).Checked)
                        return item.Text == mnuItmCustom.Text ? null : item.Text;
                }
                return null;
            }
        }
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so this is true for any tone-mapping setting, or for
        /// blending settings only when BlendingType is ExposureFusion.
        /// </summary>
        private bool HasBuiltinPresets
        {
            get
            {
                return this.settingsList != null && (this.settingsList.CurrentSetting is ToneMappingSettings || 
                       this.settingsList.CurrentSetting is BlendingSettings && BlendingType == EBlendingType.ExposureFusion);
            }
        }
        
        /// <summary>
        /// Set once the built-in items are in the master list; SetMenu only calls SetBuiltinMenu
        /// while this is false, so built-ins are never inserted twice.
        /// </summary>
        bool builtinSet = false;
        private void SetBuiltinMenu()
        {
            // files and names are parallel lists; an entry starting with "*" followed by a method
            // number is the default of that method, not a file.
            if(this.HasBuiltinPresets || ShowAllPresets) {
            
                List<string> files = null;
                List<string> names = null;
                
                if(!RegistryAccess.IsPhotogrammetryMode) {
                    // Builds a mixed list from the DetailsEnhancer short list. Each Insert shifts
                    // later entries: the ToneBalancer entry inserted at 8 pushes the
                    // ContrastOptimizer entry inserted just before it to 9. Inserting at 8 needs
                    // at least eight entries at that point, so six in the short list.
                    if(ShowAllPresets) {
                        files = new List<string>(ToneMappingSettings.BuiltinPresetFilesDetailsEnhancerShortList);
                        names = new List<string>(LocalText.TextBuiltinPresetNamesDetailsEnhancer.Split(":".ToCharArray()));
                        
                        files.Insert(3, ToneMappingSettings.BuiltinPresetFilesToneCompressor[0]);
                        names.Insert(3, LocalText.TextBuiltinPresetNamesToneCompressor.Split(":".ToCharArray())[0]);
                        
                        files.Insert(2, ToneMappingSettings.BuiltinPresetFilesContrastOptimizerShortList[1]);
                        names.Insert(2, LocalText.TextBuiltinPresetNamesContrastOptimizer.Split(":".ToCharArray())[1]);

                        files.Insert(8, ToneMappingSettings.BuiltinPresetFilesContrastOptimizerShortList[0]);
                        names.Insert(8, LocalText.TextBuiltinPresetNamesContrastOptimizer.Split(":".ToCharArray())[0]);

                        files.Insert(8, ToneMappingSettings.BuiltinPresetFilesToneBalancerShortList[0]);
                        names.Insert(8, LocalText.TextBuiltinPresetNamesToneBalancer.Split(":".ToCharArray())[0]);
                        
                        if(AllowExposureFusion)
                        {
                            files.Insert(4, "*" + (int) EBlendingType.RealisticType3);
                            names.Insert(4, LocalText.TextPresetThumbnailsRealisticDefault);
                        }
                        
                        // With fusion allowed, only the file at index 0 becomes the fusion default
                        // marker and names[0] keeps its text; otherwise that first pair is
                        // dropped.
                        if (AllowExposureFusion)
                            files[0] = "*" + (int) EBlendingType.ExposureFusion;
                        else
                        {        
                            files.RemoveAt(0);
                            names.RemoveAt(0);
                        }
                        
                        // The four method defaults are inserted at the front in reverse, so the
                        // list finally starts DetailsEnhancer, ContrastOptimizer, ToneBalancer,
                        // ToneCompressor defaults.
                        files.Insert(0, "*" + (int) EToneMappingMethod.ToneCompressor);
                        names.Insert(0, LocalText.TextPresetThumbnailsCompressorDefault);
                        
                        files.Insert(0, "*" + (int) EToneMappingMethod.ToneBalancer);
                        names.Insert(0, LocalText.TextPresetThumbnailsToneBalancerDefault);
                        
                        files.Insert(0, "*" + (int) EToneMappingMethod.ContrastOptimizer);
                        names.Insert(0, LocalText.TextPresetThumbnailsContrastOptimizerDefault);
                        
                        files.Insert(0, "*" + (int) EToneMappingMethod.DetailsEnhancer);
                        names.Insert(0, LocalText.TextPresetThumbnailsEnhancerDefault);
                    }
                    else
                    {
                        // Blending settings use the adjust lists; otherwise the lists follow
                        // Method, with DetailsEnhancer also taking any method not named here.
                        files = new List<string>(this.settingsList.CurrentSetting is BlendingSettings?
                                                BlendingSettings.BuiltinPresetFilesAdjust :
                                                this.Method == EToneMappingMethod.ToneBalancer?
                                                    ToneMappingSettings.BuiltinPresetFilesToneBalancer :
                                                    this.Method == EToneMappingMethod.ToneCompressor?
                                                        ToneMappingSettings.BuiltinPresetFilesToneCompressor :
                                                        this.Method == EToneMappingMethod.ContrastOptimizer?
                                                            ToneMappingSettings.BuiltinPresetFilesContrastOptimizer :
                                                            ToneMappingSettings.BuiltinPresetFilesDetailsEnhancerShortList);
                        names = new List<string>((this.settingsList.CurrentSetting is BlendingSettings?
                                                LocalText.TextBuiltinPresetNamesAdjust :
                                                this.Method == EToneMappingMethod.ToneBalancer?
                                                    LocalText.TextBuiltinPresetNamesToneBalancer :
                                                    this.Method == EToneMappingMethod.ToneCompressor?
                                                        LocalText.TextBuiltinPresetNamesToneCompressor :
                                                        this.Method == EToneMappingMethod.ContrastOptimizer?
                                                            LocalText.TextBuiltinPresetNamesContrastOptimizer :
                                                            LocalText.TextBuiltinPresetNamesDetailsEnhancer).Split(":".ToCharArray()));
 
                        // Keeps names no longer than files, since the loop below runs over
                        // names.Count and indexes files with it.
                        if(files.Count == 0) names.Clear();
                        // ShowAllPresets is false in this branch, so only the DetailsEnhancer
                        // tone-mapping case drops the first pair.
                        if(settingsList.CurrentSetting is ToneMappingSettings && Method == EToneMappingMethod.DetailsEnhancer || ShowAllPresets)
                        {
                            files.RemoveAt(0);
                            names.RemoveAt(0);
                        }
                    }
                }
                else
                {
                    // Each file entry is the bare file name of the built-in XMP or, when there is
                    // none, a "*" marker with the method number; labels line up with settings by
                    // index.
                    files = new List<string>();
                    XmpSettings[] settings = SharedProcessingSettings.GetPhotogrammetryBuiltinSettings(EHdrDocumentType.Hdr32BitInput);
                    foreach(XmpSettings _settings in settings) {
                        if(_settings.InitialXmpFileName != null)
                            files.Add(Path.GetFileName(_settings.InitialXmpFileName));
                        else
                            files.Add("*" + _settings.MethodNumber);
                    }
                    
                    names = new List<string>(SharedProcessingSettings.LabelsTextPhotogrammetry);
                    
                    // Rebuilds both lists together so blending entries are removed without
                    // breaking the index pairing of files and names.
                    if(!AllowExposureFusion)
                    {
                        List<string> f = new List<string>();
                        List<string> n = new List<string>();
                        
                        for(int i = 0; i < settings.Length; i++) {
                            if(!(settings[i] is BlendingSettings)) {
                                f.Add(files[i]);
                                n.Add(names[i]);
                            }
                        }
                        files = f;
                        names = n;
                    }
                }

                int len = names.Count;
                PresetComboMenuItem item;
                PresetComboMenuItem anchor;
                
                // Becomes a separator in the drop-down. With ShowAllPresets it goes before mnuSep1
                // and the presets follow it; otherwise it goes before the default item and the
                // presets follow the default.
                item = new PresetComboMenuItem("-");
                mnuPreset.Items.Insert(GetItemIndex(ShowAllPresets? mnuSep1 : mnuItmDefault), item);
                anchor = ShowAllPresets ? item : mnuItmDefault;

                // Walks the list backwards while always inserting right after the anchor, so the
                // menu ends in list order: for A, B, C it inserts C, then B above it, then A,
                // giving anchor, A, B, C.
                for (int i = 0; i < len; i++)
                {
                    // File names are cut at their first dot, e.g. "Warm.xmp" becomes "Warm";
                    // markers keep their "*" form.
                    string file = files[len - 1 - i];
                    if(!file.StartsWith("*"))
                        file = file.Substring(0, file.IndexOf("."));
                    // The true flag marks the item as built-in, so GetXmpFileName resolves it
                    // against BuiltinSettingsPath.
                    PresetComboMenuItem itmPreset = new PresetComboMenuItem(names[len - 1 - i], true, file);
                    if(itmPreset.DropDownItems.Count == 0)
                        itmPreset.Click += new EventHandler(PresetSettingClick);
                    mnuPreset.Items.Insert(GetItemIndex(anchor) + 1, itmPreset);
                }
                builtinSet = true;
            }
        }
        
        /// <summary>
        /// Returns null when the folder is missing or access is denied, otherwise a possibly empty
        /// array. Subfolders are read only at level 0, so presets deeper than one folder down never
        /// appear.
        /// </summary>
        protected PresetComboMenuItem[] GetPresetsFiles(string searchPath, int level) {
            ArrayList list = new ArrayList();
            DirectoryInfo settingsPath = new DirectoryInfo(searchPath);
            if (settingsPath.Exists) {
                try {
                    FileSystemInfo[] settingsFiles = settingsPath.GetFileSystemInfos(QuarevelConstants.XmpSearchFilter);
                    if (settingsFiles.Length > 0) {
                        for (int i = 0; i < settingsFiles.Length; i++) {
                            FileSystemInfo fileInfo = settingsFiles[i];
                            // Keeps only entries directly in searchPath: the part after the root
                            // contains no backslash, or starts with one. E.g. root "C:\P" and
                            // "C:\P\a.xmp" leave "\a.xmp", index 0, accepted.
                            if (fileInfo.FullName.Substring(searchPath.Length).IndexOf("\\") <= 0) {
                                int fileMethodNumber = 0;
                                string fileName = fileInfo.FullName;
                                // Reads CurrentSetting, which clears a pending setting of another
                                // method.
                                fileMethodNumber = this.CurrentSetting.DetermineFileMethod(fileName);
                                
                                // A file is listed when its method equals the control's, or with
                                // ShowAllPresets when it is not fusion or fusion is allowed; with
                                // method 0 or a rejected match the blending number is tried the
                                // same way.
                                bool isEF = fileMethodNumber >= (int) EBlendingType.ExposureFusion;
                                if (method > 0 && (method == fileMethodNumber ||
                                    this.ShowAllPresets && (!isEF || this.AllowExposureFusion))) {
                                    list.Insert(0, new PresetComboMenuItem(fileInfo.Name.Substring(0, fileInfo.Name.LastIndexOf("."))));
                                }
                                else if (ebType > 0 && (ebType == fileMethodNumber ||
                                    this.ShowAllPresets && this.AllowExposureFusion)) {
                                    list.Insert(0, new PresetComboMenuItem(fileInfo.Name.Substring(0, fileInfo.Name.LastIndexOf("."))));
                                }
                            }
                        }
                    }
                    // A level-1 call never recurses, so a sub-subfolder gives an empty submenu,
                    // and empty submenus are dropped.
                    DirectoryInfo[] subDirs = settingsPath.GetDirectories();
                    foreach(DirectoryInfo subDir in subDirs) {
                        PresetComboMenuItem subDirMenu = new PresetComboMenuItem(subDir.Name);
                        if (level == 0) {
                            PresetComboMenuItem[] subDirList = GetPresetsFiles(string.Format("{0}\\{1}", searchPath, subDir.Name), level + 1);
                            if (subDirList != null && subDirList.Length > 0) {
                                foreach (PresetComboMenuItem menuItem in subDirList)
                                {
                                    // The category is the subfolder name; GetXmpFileName inserts
                                    // it into the path when loading.
                                    menuItem.Category = subDir.Name;
                                    if(menuItem.DropDownItems.Count == 0)
                                        menuItem.Click += new EventHandler(PresetSettingClick);
                                    
                                    subDirMenu.DropDownItems.Insert(0, menuItem);
                                }
                            }
                        }
                        if(subDirMenu.DropDownItems.Count > 0)
                            list.Insert(0, subDirMenu);
                    }
                } 
                catch(UnauthorizedAccessException)
                {
                    // Do not process directory anymore
                    return null;
                }
            } else {
                return null;
            }
            // Insert(0) reverses the scan order; SetMenu sorts the result anyway.
            return (PresetComboMenuItem[]) list.ToArray(typeof(PresetComboMenuItem));
        }
        
        /// <summary>
        /// Rebuilds the visible drop-down from scratch. A clone is checked when its text equals
        /// mnuMain.Text, so every clone with that text is checked. selectedIndex counts
        /// non-separator entries and stays -1 when nothing matches.
        /// </summary>
        private void SetComboFromMenu()
        {
            cbxPreset.Items.Clear();
            mnuMain.DropDownItems.Clear();
            
            selectedIndex = -1;
            int index = 0;
            foreach (ToolStripMenuItem item in mnuPreset.Items)
            {
                if(item.Text != "-")
                {
                    PresetComboMenuItem itmNew = ((PresetComboMenuItem)item).Clone();
                    itmNew.Checked = itmNew.Text == mnuMain.Text;
                    mnuMain.DropDownItems.Add(itmNew);
                    
                    if(itmNew.Checked)
                    {
                        // The clone ends with the master item's Enabled state.
                        bool enabledState = item.Enabled;
                        itmNew.Enabled = false;
                        selectedIndex = index;
                        itmNew.Enabled = enabledState;
                    }
                    
                    index++;
                }
                // Available, not Visible: mnuPreset is never shown, so Visible also depends on
                // where its layout put the item; only a separator hidden on purpose is left out.
                else if (item.Available)
                    mnuMain.DropDownItems.Add(new ToolStripSeparator());
            }
            
            cbxPreset.Items.Add(mnuMain);
        }
        /// <summary>
        /// Compares by reference; returns -1 when the item is not in the master list.
        /// </summary>
        private int GetItemIndex(ToolStripMenuItem menuItem)
        {
            for(int i = 0;i < mnuPreset.Items.Count;i++)
                if(mnuPreset.Items[i] == menuItem)
                    return i;
            return -1;
        }
        
        /// <summary>
        /// Built-ins first, then user presets, then the visible copy; the drop-down only reflects
        /// mnuPreset after SetComboFromMenu runs at the end.
        /// </summary>
        public void SetMenu()
        {
            if(!builtinSet)
                SetBuiltinMenu();
            
            string path = RegistryAccess.XmpSettingsPath;
            PresetComboMenuItem[] presets = GetPresetsFiles(path, 0);
            
            if(presets != null && presets.Length > 0)
            {
                // Sort presets by name
                Array.Sort(presets, delegate(PresetComboMenuItem item1, PresetComboMenuItem item2) { return -item1.Text.CompareTo(item2.Text); });
                
                string fileName = null;
                // Old user presets occupy the slots between the two separators; e.g. mnuSep1 at 7
                // and mnuSep2 at 10 give 3, so two items are removed, each time the one right
                // after mnuSep1. The checked one's text is kept to re-check its replacement.
                int nCurItems = GetItemIndex(mnuSep2) - GetItemIndex(mnuSep1);
                if(nCurItems > 1)
                {
                    for(int i = 1; i < nCurItems; i++)
                    {
                        ToolStripMenuItem item = (ToolStripMenuItem) mnuPreset.Items[GetItemIndex(mnuSep1) + 1];
                        if(item.Checked)
                            fileName = item.Text;
                        
                        int index = GetItemIndex(item);
                        if(index >= 0)
                            mnuPreset.Items.RemoveAt(index);
                    }
                }
                
                foreach (PresetComboMenuItem item in presets)
                {
                    // The remembered text is matched against the new items' FileName.
                    if(item.FileName == fileName)
                        CheckOnly(item);
                    
                    if(item.DropDownItems.Count == 0)
                        item.Click += new EventHandler(PresetSettingClick);
    
                    // Appends when mnuSep1 is the last master item, since Insert at Count is the
                    // only other way to reach the end.
                    if(GetItemIndex(mnuSep1) + 1 >= mnuPreset.Items.Count)
                        mnuPreset.Items.Add(item);
                    else
                        mnuPreset.Items.Insert(GetItemIndex(mnuSep1) + 1, item);
                }
                
                // mnuSep1 shows only when user presets exist; mnuSep2 is always hidden, and
                // SetComboFromMenu leaves out separators that are not Available.
                mnuSep1.Visible = true;
            }
            else
            {
                mnuSep1.Visible = false;
            }
            
            mnuSep2.Visible = false;
            
            SetComboFromMenu();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
                    components.Dispose();
                }
                // cbxPreset is disposed here only when still alive, then the field is cleared so
                // later code sees null.
                if (cbxPreset != null && !cbxPreset.IsDisposed)
                    cbxPreset.Dispose();
                cbxPreset = null;
            }
            base.Dispose( disposing );
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PresetControl));
            this.lblPreset = new System.Windows.Forms.Label();
            this.mnuPreset = new System.Windows.Forms.MenuStrip();
            this.mnuMain = new PresetComboMenuItem();
            this.mnuItmDefault = new PresetComboMenuItem();
            this.mnuItmPrevious = new PresetComboMenuItem();
            this.mnuItmCustom = new PresetComboMenuItem();
            this.mnuSep1 = new PresetComboMenuItem();
            this.mnuSep2 = new PresetComboMenuItem();
            this.mnuItmLoadSettings = new PresetComboMenuItem();
            this.mnuItmSaveSettings = new PresetComboMenuItem();
            this.mnuItmDeleteSettings = new PresetComboMenuItem();
            this.mnuSep5 = new PresetComboMenuItem();
            this.mnuSep4 = new PresetComboMenuItem();
            this.mnuItmExportSettings = new PresetComboMenuItem();
            this.cbxPreset = new System.Windows.Forms.MenuStrip();
            this.openXmpDialog = new System.Windows.Forms.OpenFileDialog();
            this.deleteXmpDialog = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // lblPreset
            // 
            this.lblPreset.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
            resources.ApplyResources(this.lblPreset, "lblPreset");
            this.lblPreset.Name = "lblPreset";
            // 
            // mnuPreset
            // 
            this.mnuPreset.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuItmSaveSettings,
            this.mnuItmLoadSettings,
            this.mnuItmDeleteSettings,
            this.mnuSep5,
            this.mnuItmPrevious,
            this.mnuItmCustom});
            if(!ShowAllPresets)
                this.mnuPreset.Items.Add(this.mnuItmDefault);
            this.mnuPreset.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuSep1,
            this.mnuSep2});
            // 
            // mnuItmDefault
            // 
            if(!ShowAllPresets) 
            {
	            resources.ApplyResources(this.mnuItmDefault, "mnuItmDefault");
	            this.mnuItmDefault.Checked = true;
	            this.mnuItmDefault.MergeAction = System.Windows.Forms.MergeAction.Insert;
	        }
            this.mnuItmDefault.Click += new System.EventHandler(this.MenuItemDefaultSettingsClick);
            // 
            // mnuMain
            // 
            this.mnuMain.Checked = false;
            this.mnuMain.Text = "Main";
            this.mnuMain.Width = 150;
            this.mnuMain.Height = 22;
            this.mnuMain.AutoSize = false;
            this.mnuMain.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // mnuItmPrevious
            // 
            resources.ApplyResources(this.mnuItmPrevious, "mnuItmPrevious");
            this.mnuItmPrevious.Click += new System.EventHandler(this.MenuItemPreviousSettingsClick);
            // 
            // mnuItmCustom
            // 
            resources.ApplyResources(this.mnuItmCustom, "mnuItmCustom");
            // 
            // mnuSep1
            // 
            resources.ApplyResources(this.mnuSep1, "mnuSep1");
            // 
            // mnuSep2
            // 
            resources.ApplyResources(this.mnuSep2, "mnuSep2");
            // 
            // mnuItmLoadSettings
            // 
            resources.ApplyResources(this.mnuItmLoadSettings, "mnuItmLoadSettings");
            this.mnuItmLoadSettings.Click += new System.EventHandler(this.MenuItemLoadSettingsClick);
            // 
            // mnuItmSaveSettings
            // 
            resources.ApplyResources(this.mnuItmSaveSettings, "mnuItmSaveSettings");
            this.mnuItmSaveSettings.Click += new System.EventHandler(this.MenuItemSaveSettingsClick);
            // 
            // mnuItmDeleteSettings
            // 
            resources.ApplyResources(this.mnuItmDeleteSettings, "mnuItmDeleteSettings");
            this.mnuItmDeleteSettings.Click += new System.EventHandler(this.MenuItemDeleteSettingsClick);
            // 
            // mnuSep4
            // 
            resources.ApplyResources(this.mnuSep4, "mnuSep4");
            // 
            // mnuSep5
            // 
            resources.ApplyResources(this.mnuSep5, "mnuSep5");
            // 
            // mnuItmExportSettings
            // 
            resources.ApplyResources(this.mnuItmExportSettings, "mnuItmExportSettings");
            this.mnuItmExportSettings.Click += new System.EventHandler(this.MenuItemExportSettingsClick);
            // 
            // cbxPreset
            // 
            this.cbxPreset.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.cbxPreset, "cbxPreset");
            this.cbxPreset.Dock = System.Windows.Forms.DockStyle.None;
            this.cbxPreset.AllowMerge = false;
            this.cbxPreset.AllowItemReorder = false;
            this.cbxPreset.AllowDrop = false;
            this.cbxPreset.Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.cbxPreset.TabStop = false;
            this.cbxPreset.Name = "cbxPreset";
            // 
            // openXmpDialog
            // 
            this.openXmpDialog.DefaultExt = "xmp";
            resources.ApplyResources(this.openXmpDialog, "openXmpDialog");
            // 
            // deleteXmpDialog
            // 
            this.deleteXmpDialog.DefaultExt = "xmp";
            resources.ApplyResources(this.deleteXmpDialog, "deleteXmpDialog");
            // 
            // PresetControl
            // 
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(230)))), ((int)(((byte)(230)))), ((int)(((byte)(230)))));
            this.Controls.Add(this.cbxPreset);
            this.Controls.Add(this.lblPreset);
            this.Name = "PresetControl";
            resources.ApplyResources(this, "$this");
            this.ResumeLayout(false);
        }
        #endregion
        /// <summary>
        /// Rebuilds the whole menu through SetMenu.
        /// </summary>
        private void MenuButtonClick(object sender, EventArgs e)
        {
            SetMenu();
        }
		
        #region Undo/Redo history
        
        public bool CanUndo 
        {
            get 
            {
                return settingsList.CanUndo;
            }
        }
        
        public bool CanRedo 
        {
            get
            {
                return settingsList.CanRedo;
            }
        }
        
        /// <summary>
        /// Returns null and raises nothing when there is nothing to undo; otherwise the event
        /// reports a manual change.
        /// </summary>
        public XmpSettings Undo() 
        {
            XmpSettings setting = null;
            if (CanUndo) 
            {
                setting = settingsList.Undo();
                FireSettingsChangedEvent();
            }
            return setting;
        }
        
        public XmpSettings Redo() 
        {
            XmpSettings setting = null;
            if (CanRedo) 
            {
                setting = settingsList.Redo();
                FireSettingsChangedEvent();
            }
            return setting;
        }
        
        /// <summary>
        /// Drops the redo steps from the history.
        /// </summary>
        public void RemoveRedoHistory() 
        {
            settingsList.RemoveRedoHistory();
        }
        
        #endregion
        
        #region XMP File handling stuff
		
        /// <summary>
        /// Returns false after showing a message when the file is fusion but fusion is not allowed,
        /// or when an XmpSettingsException occurs; other exceptions propagate. A same-method file
        /// joins the history; any other is kept for one read of CurrentSetting.
        /// </summary>
        private bool LoadXmpSettings(string xmpFileName) 
        {
            try 
            {
                // Load settings and add it to the settings history list
                XmpSettings settings = XmpSettings.GetSettingsForFile(xmpFileName);
                if(settings.MethodNumber >= (int) EBlendingType.ExposureFusion && !AllowExposureFusion)
                {
                	MessageBox.Show(LocalText.TextMsgErrorFusionPreset);
                	return false;
               }
                if(settings.MethodNumber == method)
                {
                    settingsList.AddSettings(settings);                    
                }
                else 
                {
                    differentMethod = true;
                    selectedSettings = settings;
                }
                CheckMenuForSetting(settings);
            }
            catch (XmpSettingsException ex) 
            {
                // Error while loading file
                MessageBox.Show(ex.Message);
                return false;
            }
            return true;
        }
		
        /// <summary>
        /// Save errors are shown in a message box, and false tells the caller nothing was saved.
        /// </summary>
        private bool SaveXmpSettings(string xmpFileName) 
        {
            // Writes the history's current setting, not a pending setting of another method.
            try 
            {
                settingsList.CurrentSetting.SaveXmpParams(xmpFileName);
            }
            catch (Exception ex) 
            {
                // Error while saving file
                MessageBox.Show(string.Format("The following error occured while saving settings file:\n{0}", ex.Message));
                return false;
            }
            return true;
        }
        #endregion

        private void SetToolTips()
        {
            new ToolTip();
        }
        
        /// <summary>
        /// Skipped at design time. SetMenu runs first because CheckMenuForSetting searches the
        /// drop-down clones. With no match, Previous is checked only when the setting has sticky
        /// values, sticky is its default and the registry asks for previous settings; otherwise
        /// Default.
        /// </summary>
        override protected void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            
            if(!InDesignMode)
            {
                SetMenu();

                if(!CheckMenuForSetting(CurrentSetting))
                    CheckOnly(
                        CurrentSetting.HasSticky && CurrentSetting.DefaultSticky && 
                        RegistryAccess.UsePreviousSettings? mnuItmPrevious : mnuItmDefault);

                // In ShowAllPresets mode the method defaults come from the built-in list, so the
                // separate default item is hidden.
                mnuItmDefault.Visible = !ShowAllPresets;
                
                SetToolTips();
            }
        }
        private void PresetDropDown(object sender, System.EventArgs e)
        {
            SetMenu();
        }

        /// <summary>
        /// Fired by the history list; the manual flag is not used.
        /// </summary>
        private void SettingsSettingsChanged(bool manual)
        {
            CheckMenuForSetting(CurrentSetting);
        }
        
        private void PresetClick(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Returns the text of every drop-down entry, separators included.
        /// </summary>
        private string[] GetPresetMenuFileNames()
        {
            int nCurItems = GetItemIndex(mnuSep2) - GetItemIndex(mnuSep1);
            
            ArrayList list = null;
            
            list = new ArrayList();
            foreach (ToolStripItem item in mnuMain.DropDownItems) {
                list.Add(item.Text);
            }
            return (string[]) list.ToArray(typeof(string));
        }
		
        /// <summary>
        /// Only acts on files under XmpSettingsPath: the root and the extension are cut off and the
        /// rest is matched against top-level entries. E.g. with root "C:\P\", "C:\P\Warm.xmp"
        /// becomes "Warm". Files elsewhere leave the checks unchanged; a file in a category
        /// subfolder keeps its folder part, matches nothing, and checks Custom.
        /// </summary>
        private void CheckFileMenuItem(string fileName)
        {
            if (fileName.StartsWith(RegistryAccess.XmpSettingsPath))
            {
                bool found = false;
                fileName = fileName.Substring(RegistryAccess.XmpSettingsPath.Length);
                fileName = fileName.Substring(0, fileName.LastIndexOf("."));
                foreach (ToolStripItem item in mnuMain.DropDownItems)
                {
                    if (item.Text == fileName && (item is ToolStripMenuItem)) 
                    {
                        CheckOnly((ToolStripMenuItem)item);
                        found = true;
                        break;
                    }
                } 
                if(!found) 
                    CheckOnly(mnuItmCustom);
            }
        }
        /// <summary>
        /// Cancelable through BeforeSettingsChanged; the registry folder, the check mark and
        /// SettingsChanged are only updated when the load succeeds.
        /// </summary>
        private void MenuItemLoadSettingsClick(object sender, EventArgs e)
        {
            if(!FireBeforeSettingsChangedEvent(sender))
                return;
		
            openXmpDialog.InitialDirectory = RegistryAccess.LastOpenDirectoryForPresets;
            openXmpDialog.FileName = "";
            if (openXmpDialog.ShowDialog() == DialogResult.OK) {
                string xmpFileName = openXmpDialog.FileName;

                if (LoadXmpSettings(xmpFileName)) {
                    RegistryAccess.LastOpenDirectoryForPresets = FileUtils.GetFilePath(xmpFileName);
                    CheckFileMenuItem(xmpFileName);
                    FireSettingsChangedEvent();
                }
            }
        }
        
        /// <summary>
        /// Each read disposes the previous dialog and builds a new one whose start folder is the
        /// preset folder. The filter string uses the Win32 layout of NUL-separated pairs.
        /// </summary>
        private ZaltaNix.Win32.Dialogs.SavePresetDialog SaveXmpDialog {
            get {
                if(saveXmpDialog != null)
                {
                    saveXmpDialog.Dispose();
                    saveXmpDialog = null;
                }
                
                if(saveXmpDialog == null)
                {
                    string filterString = MiscUtils.GetImagesFiterString();
                    saveXmpDialog = new ZaltaNix.Win32.Dialogs.SavePresetDialog("xmp", "",
                                                                                            "XMP files (*.xmp)\0*.xmp\0All files (*.*)\0*.*\0");
                }
                
                saveXmpDialog.InitialPath = RegistryAccess.XmpSettingsPath;
                return saveXmpDialog;
            }
        }

        /// <summary>
        /// After the dialog, the field is read rather than the property, because another property
        /// read would dispose the dialog that holds the chosen name.
        /// </summary>
        private void MenuItemSaveSettingsClick(object sender, EventArgs e)
        {
            MiscUtils.TraceMsg("In Save settings");
            MiscUtils.TraceMsg("In Save settings", CurrentSetting.GetDebugDump());
            FireSettingsSavingEvent();

            if (this.SaveXmpDialog.Show(this))
            {
                string xmpFileName = saveXmpDialog.FileNames[0];
                  
                MiscUtils.TraceMsg("Settings file choosen is {0}, proceeding with saving...", xmpFileName);

                if (!SaveXmpSettings(xmpFileName))
                {
                    FireSettingsSavingCancelledEvent();
                    return;
                }
                MiscUtils.TraceMsg("Done SaveXmpSettings, dump is:\n{0}", CurrentSetting.GetDebugDump());
                
                // The menu is rebuilt after the file is written so the new preset is listed, and
                // only then can CheckFileMenuItem find and check it.
                XmpSettings.RemoveFromCache(xmpFileName);
                // Update file list in menu
                SetMenu();
                CheckFileMenuItem(xmpFileName);
                
                FireSettingsSavedEvent(xmpFileName);
            }
            else
            {
                MiscUtils.TraceMsg("Save settings dialog aborted");
                FireSettingsSavingCancelledEvent();
            }
        }

        /// <summary>
        /// Refuses to open the dialog when the preset folder is missing; every failure after
        /// confirmation, in deleting or rebuilding, ends in the error message.
        /// </summary>
        private void MenuItemDeleteSettingsClick(object sender, EventArgs e)
        {
            MiscUtils.TraceMsg("In Delete settings");
            
            if(!Directory.Exists(RegistryAccess.XmpSettingsPath))
            {
                MessageBox.Show(LocalText.TextMsgErrDeletePresetFolderDoesntExist);
                return;
            }
            
            deleteXmpDialog.InitialDirectory = RegistryAccess.XmpSettingsPath;
            deleteXmpDialog.FileName = null;
            if (deleteXmpDialog.ShowDialog() == DialogResult.OK) {
                string xmpFileName = deleteXmpDialog.FileName;
                // Confirm deletion
                if (MessageBox.Show(string.Format(LocalText.TextMsgDeletePreset, xmpFileName.Substring(xmpFileName.LastIndexOf("\\") + 1)), "", MessageBoxButtons.YesNo) == DialogResult.Yes) {
                    // try deleting file and update menu
                    try
                    {
                        // A count of 2 means exactly one user preset is listed. SetMenu only
                        // removes old entries when new files exist, so the last one must be
                        // removed here by hand.
                        int nCurItems = GetItemIndex(mnuSep2) - GetItemIndex(mnuSep1);
                        FileInfo file = new FileInfo(xmpFileName);
                        // File.Delete throws on read-only files, so the attribute is cleared
                        // first.
                        if (file.IsReadOnly) {
                            File.SetAttributes(xmpFileName, FileAttributes.Normal);
                        }
                        File.Delete(xmpFileName);

                        if(nCurItems == 2)
                            mnuPreset.Items.Remove(mnuPreset.Items[GetItemIndex(mnuSep2) - 1]);

                        SetMenu();

                        // Cuts the base name out of the path: the length subtracts the extension
                        // and 2 more for the backslash and the dot, so with a three-letter
                        // extension "C:\P\Warm.xmp" gives "Warm". When the deleted preset was the
                        // shown one, Custom is checked.
                        if(xmpFileName.Substring(xmpFileName.LastIndexOf("\\") + 1, xmpFileName.Length - xmpFileName.LastIndexOf("\\") - QuarevelConstants.XmpExtensions[0].Length - 2) == mnuMain.Text)
                            CheckOnly(mnuItmCustom);
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(string.Format(LocalText.TextMsgErrDeletePreset, xmpFileName.Substring(xmpFileName.LastIndexOf("\\") + 1)));
                    }
                }
            }
        }

        /// <summary>
        /// Cancelable; resets the history to defaults and, outside ShowAllPresets mode, checks the
        /// clicked item. SetDefault also calls this with mnuItmDefault as sender.
        /// </summary>
        private void MenuItemDefaultSettingsClick(object sender, System.EventArgs e)
        {
            try
            {
                if(!FireBeforeSettingsChangedEvent(sender))
                    return;

                settingsList.SetDefault();
                if(!ShowAllPresets)
                    CheckOnly(sender as ToolStripMenuItem);

                FireSettingsChangedEvent();
            }
            catch(XmpSettingsException ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Cancelable; applies the sticky previous settings through the history before checking and
        /// notifying.
        /// </summary>
        private void MenuItemPreviousSettingsClick(object sender, EventArgs e)
        {
            try 
            {
                if(!FireBeforeSettingsChangedEvent(sender))
                    return;

                settingsList.SetSticky();
                // The sender is the Previous item clicked, wherever hidden items put it in the
                // drop-down.
                CheckOnly((ToolStripMenuItem) sender);
                FireSettingsChangedEvent();
            } 
            catch(XmpSettingsException ex) 
            {
                MessageBox.Show(ex.Message);
            }
        }
        
        private void MenuItemExportSettingsClick(object sender, EventArgs e)
        {
        }
        
        #region Menu handling

        /// <summary>
        /// Clears checks on top-level entries and one level of submenu entries, which is as deep as
        /// GetPresetsFiles builds.
        /// </summary>
        private void UnCheckAllMenuItems()
        {
            foreach (ToolStripItem item in mnuMain.DropDownItems)
            {
                if(item is ToolStripMenuItem)
                {
                    ToolStripMenuItem i = (ToolStripMenuItem)item;
                    i.Checked = false;

                    if (i.DropDownItems.Count > 0)
                    {
                        foreach (ToolStripItem submenu in i.DropDownItems)
                            if (submenu is ToolStripMenuItem)
                                ((ToolStripMenuItem)submenu).Checked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only top-level entries are searched; with no match everything is left unchecked and
        /// mnuMain.Text is unchanged.
        /// </summary>
        public void CheckMenuItemForXmpFileName(string xmpFileName2Match)
        {
            UnCheckAllMenuItems();
            foreach (object _item in mnuMain.DropDownItems) {
                PresetComboMenuItem item = _item as PresetComboMenuItem;
                if(item != null && item.FileName == xmpFileName2Match)
                {
                    CheckOnly(item);
                    break;
                }
            }
        }
        /// <summary>
        /// Items with a submenu are category headers and are ignored, so a folder can never become
        /// the selected preset.
        /// </summary>
        private void CheckOnly(ToolStripMenuItem item)
        {
            if (item.DropDownItems.Count == 0)
            {
                mnuMain.Text = item.Text;
                UnCheckAllMenuItems();
                item.Checked = true;
            }
        }
        #endregion
        /// <summary>
        /// Markers are returned unchanged. Otherwise the path is built from the built-in or user
        /// root, the category subfolder and the default extension; e.g. FileName "Warm" in category
        /// "Outdoor" gives XmpSettingsPath\Outdoor\Warm.&lt;extension&gt;.
        /// </summary>
        private static string GetXmpFileName(PresetComboMenuItem item)
        {
            if(item.FileName.StartsWith("*"))
                return item.FileName;
            
            string xmpFileName = item.IsBuiltin ? RegistryAccess.BuiltinSettingsPath : RegistryAccess.XmpSettingsPath;
            if (item.Category != null && item.Category.Length > 0)
                xmpFileName = Path.Combine(xmpFileName, item.Category);
            
            return Path.Combine(xmpFileName, string.Format("{0}.{1}", item.FileName, QuarevelConstants.XmpDefaultExtension));
        }
        /// <summary>
        /// Returns false at once for another method, leaving the checks untouched. The first match
        /// in drop-down order is checked: the default item by resetting a copy to defaults and
        /// testing equality, a preset by comparing with its file, and a category by trying each of
        /// its entries.
        /// </summary>
        public bool CheckMenuForSetting(XmpSettings setting)
        {
            // Compare current settings in the menu
            if(setting.MethodNumber != method)
                return false;
            
            foreach (ToolStripItem item in mnuMain.DropDownItems)
            {
                if (item is ToolStripMenuItem)
                {
                    PresetComboMenuItem i = item as PresetComboMenuItem;
                    
                    bool isDefaultItem = i.Text == mnuItmDefault.Text || item == mnuItmDefault;
                    
                    // Reads as (a preset with a real file name) or the default item, since &&
                    // binds tighter than ||.
                    if (i != null && i.FileName != null && i.FileName != "-" || isDefaultItem)
                    {
                        XmpSettings settingsCopy = setting.GetCopy();
                        if(isDefaultItem)
                        {
                            settingsCopy.SetDefault();
                            if (settingsCopy.Equals(setting))
                            {
                                CheckOnly((ToolStripMenuItem)item);
                                return true;
                            }
                        }
                        else
                        {
                            if (i.DropDownItems.Count == 0)
                            {
                                if (settingsCopy.EqualsFile(GetXmpFileName(i)))
                                {
                                    CheckOnly((ToolStripMenuItem)item);
                                    return true;
                                }
                            }
                            else
                            {
                                foreach (PresetComboMenuItem submenu in i.DropDownItems)
                                {
                                    if (settingsCopy.EqualsFile(GetXmpFileName(submenu)))
                                    {
                                        CheckOnly(submenu);
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// The file's method is read before loading. A file of another method is loaded as the
        /// pending setting for CurrentSetting, but the menu check stays where it was;
        /// SettingsChanged is raised in both cases, not after a failed load.
        /// </summary>
        private void PresetSettingClick(object sender, EventArgs e)
        {
            if(!FireBeforeSettingsChangedEvent(sender))
                return;

            PresetComboMenuItem menuItem = (PresetComboMenuItem)sender;
            int fileMethod = XmpSettings.DetermineXmpFileMethod(GetXmpFileName(menuItem));
            if(!LoadXmpSettings(GetXmpFileName(menuItem)))
                return;
            if(fileMethod == method)
            {
                mnuMain.Text = menuItem.Text;
                CheckOnly(menuItem);
            }
            
            FireSettingsChangedEvent();
        }
        #region Utilities
        
        /// <summary>
        /// Reports only whether any SettingsChanged handler is subscribed; it does not compare
        /// settings.
        /// </summary>
        public bool HasSettingsChanged()
        {
            if(SettingsChanged != null)
                return true;
            return false;
        }
        #endregion
    }
}
