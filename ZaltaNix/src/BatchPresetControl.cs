/*
 * A Windows Forms user control for choosing a batch-processing preset. It has two parts: a filter
 * combo box of categories, and a menu strip whose single top item drops down the presets that
 * match the filter. InitializePresets builds a table of built-in settings with parallel display
 * names, collects favorites from those built-ins and from the preset files under
 * RegistryAccess.XmpSettingsPath, and then fills the filter combo. After that, each filter change
 * calls SetMenu. SetMenu fills the mnuPreset staging strip with built-in, favorite, last-session
 * and custom items, and SetComboFromMenu then copies clones of them into the visible drop-down. A
 * click on any item goes through PresetSettingClick, which stores the item that SelectedFileName,
 * SelectedName and SelectedPreset report, while the ignored list and the single-file flag filter
 * every build.
 */
using System;
using System.Drawing;
using System.IO;
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms;

using Quarevel.Misc;
using Quarevel.Utils;
using Quarevel.Imaging;
using Quarevel.Imaging.Processing.Settings;

namespace ZaltaNix
{
	/// <summary>
	/// InitializePresets has to run before SetMenu or the ignore-list methods, because those read
	/// builtinPresets, which it fills. Every index range compared in this class depends on the
	/// order in which InitializeComboBoxes adds the filter entries.
	/// </summary>
	[Designer(typeof(ZaltaNix.BatchPresetControlDesigner))]
	public class BatchPresetControl : UserControl, IQuarevelControl
    {
		#region Fields
		/// <summary>
		/// These sizes are read from RegistryAccess once, when the class is first used. The value
		/// minus one is the filter index just after the built-in categories and their closing
		/// separator, where Favorite sits when present and otherwise My Presets. Example for a
		/// single file outside photogrammetry mode: All 0, Short List 1, separator 2, four style
		/// groups 3-6, separator 7, four method groups 8-11, separator 12, so index 13 = 14 - 1.
		/// </summary>
		private static int PresetsCategoriesBatchSingle = RegistryAccess.IsPhotogrammetryMode ? 7+1 : 13+1;
		/// <summary>
		/// Bracketed input adds the Exposure Fusion category, which moves the same boundary one
		/// place later: 15 - 1 = 14 outside photogrammetry mode and 9 - 1 = 8 inside it.
		/// </summary>
		private static int PresetsCategoriesBatchBracketed = RegistryAccess.IsPhotogrammetryMode ? 8+1 : 14+1;

		/// <summary>
		/// Preset names left out of every menu build. They are compared with item Text, so
		/// AddToIgnoredList stores them with '&amp;&amp;' collapsed to '&amp;'.
		/// </summary>
		private List<string> ignoredList = new List<string>();
		/// <summary>
		/// Filled once by InitializeFavoritePresets, keyed by preset name or file name. Built-in
		/// favorites come first and custom ones follow, and favoriteBuiltInPresetsCount marks where
		/// the two groups meet.
		/// </summary>
		private List<KeyValuePair<string, PresetComboMenuItem>> favoriteList = new List<KeyValuePair<string, PresetComboMenuItem>>();
		/// <summary>
		/// Parallel to builtinPresetsNames: entry i of the name array labels builtinPresets[i], so
		/// both arrays must keep the same order and length.
		/// </summary>
		private Quarevel.Imaging.Processing.Settings.XmpSettings[] builtinPresets;
		private string[] builtinPresetsNames;

		/// <summary>
		/// Becomes true after the first SetMenu that loads custom presets, so folder names are
		/// added to cbxFilterPresets only once.
		/// </summary>
		private bool addedCustomCategories;
		/// <summary>
		/// The item picked last through PresetSettingClick or the SelectedName setter. The
		/// Selected* properties read it, and SetComboFromMenu clears it when the drop-down ends up
		/// empty.
		/// </summary>
		private PresetComboMenuItem selectedItem;
		/// <summary>
		/// Number of leading favoriteList entries that are built-in presets. SetFavoriteMenu uses
		/// it to place the separator between built-in and custom favorites.
		/// </summary>
		private int favoriteBuiltInPresetsCount;

		/// <summary>
		/// When true, blending presets are dropped from every list and the filter combo has no
		/// Exposure Fusion category.
		/// </summary>
		private bool singleFile;
		/// <summary>
		/// Set once any favorite is found. It adds the Favorite filter entry and moves the
		/// custom-folder boundary in GetPresetsFiles one place later.
		/// </summary>
		private bool hasFavoritePresets;
		/// <summary>
		/// Position of the checked entry among the copied non-separator items, not counting the
		/// placeholder, or -1 when no entry matches the caption.
		/// </summary>
		private int selectedIndex;
		#endregion

		/// <summary>
		/// When set, SetComboFromMenu puts a disabled placeholder first and selects it, and
		/// SelectedFileName returns null while that placeholder stays selected.
		/// </summary>
		public bool AddSelectOneItem { get; set; }

		#region PresetControl's own properties

		[Localizable(true)]
		public Size PresetComboSize
		{
			get
			{
				// Reports the top item's size; the strip that holds it is kept 24 pixels wider.
				return mnuMain.Size;
			}
			set
			{
				mnuMain.Size = value;
				// Example: assigning 200 x 22 gives mnuMain 200 x 22 and the cbxPreset strip 224 x
				// 22.
				cbxPreset.Size = new Size(value.Width+24, value.Height);
			}
		}

		[Localizable(true)]
		public Point PresetComboLocation
		{
			get { return cbxPreset.Location; }
			set { cbxPreset.Location = value; }
		}
		#endregion

		#region FilterPresets control properties
		// Return the FilterPresets combobox control size
		[Localizable(true)]
		public Size FilterPresetsComboBoxSize
		{
			get
			{
				return cbxFilterPresets.Size;
			}
			set
			{
				cbxFilterPresets.Size = value;
			}
		}

		// Return the FilterPresets combobox
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public KComboBox ComboBoxFilterPresets
		{
			get { return this.cbxFilterPresets; }
		}

		// Return the Presets MenuStrip control
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public MenuStrip ComboBoxPresetsList
		{
			get { return this.cbxPreset; }
		}
		#endregion

		#region FilterPresets control properties
		// Return the FilterPresets label control (no set since this control is fix)
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public Label LabelFilterPresets
		{
			get { return this.lblFilterPresets; }
		}

		// Return the Filter label text
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public string LabelFilterText
		{
			get { return this.lblFilterPresets.Text; }
			set { this.lblFilterPresets.Text = value; }
		}

		// Return the Filter label location
		[Localizable(true)]
		public Point LabelFilterPresetsLocation
		{
			get { return this.lblFilterPresets.Location; }
			set
			{
				this.lblFilterPresets.Location = value;
			}
		}

		// Return the Filter label size
		[Localizable(true)]
		public Size LabelFilterPresetsSize
		{
			get { return this.lblFilterPresets.Size; }
			set
			{
				this.lblFilterPresets.Size = value;
			}
		}

		// Return the FilterPresets combobox location
		[Localizable(true)]
		public Point FilterPresetsComboBoxLocation
		{
			get
			{
				return this.cbxFilterPresets.Location;
			}
			set
			{
				this.cbxFilterPresets.Location = value;
			}
		}
		#endregion

		#region IQuarevelControl Members

		public bool FusionPresetsEnabled
		{
			// The inverse of singleFile: true means blending presets may be listed. This setter
			// does not rebuild the menus by itself.
			get { return !this.singleFile; }
			set { this.singleFile = !value; }
		}

		public void AddToIgnoredList(string presetName)
		{
			// '&&' is collapsed so the stored name matches the Text of built-in items, which are
			// built the same way. Duplicates are not checked, and SetMenu rebuilds at once so the
			// preset disappears.
			ignoredList.Add(presetName.Replace("&&", "&"));
			// to update without the newly added preset
			SetMenu();
		}

		public void RemoveFromIgnoredList(string presetName)
		{
			// A rebuild happens only for a name already in the list. List.Remove drops the first
			// occurrence, so a name added twice stays ignored until it is removed twice.
			if (ignoredList.Contains(presetName))
			{
				ignoredList.Remove(presetName);
				// to update with the removed preset
				SetMenu();
			}
		}

		public void ClearIgnoredList()
		{
			// Empties the list and rebuilds, so every preset becomes eligible again.
			ignoredList.Clear();
			SetMenu();
		}
		#endregion

		/// <summary>
		/// Creates a new instance of BatchPresetControl
		/// </summary>
        public BatchPresetControl() : this(false) { }

		#region Initialize Methods

		/// <summary>
		/// Reads the built-in, favorite and custom presets and fills the combo boxes.
		/// </summary>
		public void InitializePresets()
		{
			// In design mode nothing is read from the registry or disk, and the combos keep what
			// the designer gave them.
			if (!DesignMode)
			{
				// Order matters. Favorites index into builtinPresets and builtinPresetsNames, and
				// InitializeComboBoxes adds the Favorite entry only if hasFavoritePresets is
				// already set. Its final index assignment then builds the first menu.
				this.InitializeBuiltinPresets();
				this.InitializeFavoritePresets();
				this.InitializeComboBoxes();
			}
		}

		/// <summary>
		/// Gets favorite presets and adds them to the favorite list
		/// </summary>
		private void InitializeFavoritePresets()
		{
			// Walks the built-in table, skips blending settings in single-file mode, and keeps
			// entries that RegistryAccess marks as favorite under their display name.
			for (int i = 0; i < builtinPresets.Length; i++)
			{
				if (!(singleFile && builtinPresets[i] is BlendingSettings))
				{
					if (RegistryAccess.IsFavoritePreset(builtinPresetsNames[i]))
					{
						// '&&' is collapsed so the Text can be compared with ignoredList entries.
						PresetComboMenuItem item = new PresetComboMenuItem(builtinPresetsNames[i].Replace("&&", "&"), true, builtinPresets[i].LastFileNameLoaded);

						if (!this.ignoredList.Contains(item.Text))
						{
							if (item.DropDownItems.Count == 0)
							{
								item.Click += new EventHandler(PresetSettingClick);
							}
							item.ProcessingMethod = builtinPresets[i].MethodNumber;
							item.Settings = builtinPresets[i];
							// The key keeps the raw name with '&&', while the item's Text has it
							// collapsed.
							this.favoriteList.Add(new KeyValuePair<string, PresetComboMenuItem>(builtinPresetsNames[i], item));
						}
					}
				}
			}
			// Everything added so far is built-in and custom favorites come next, so this count
			// splits the list into its two groups.
			this.favoriteBuiltInPresetsCount = this.favoriteList.Count;

			// Custom files are read flat (preserveHierarchy false) and without touching the combo,
			// so presets from one subfolder level come back as plain items. On the first call the
			// filter combo has no items and SelectedIndex is -1, which passes the category test in
			// GetPresetsFiles, so root files are read.
			PresetComboMenuItem[] customItems = GetPresetsFiles(RegistryAccess.XmpSettingsPath, 0, false, false);

			// null means the settings folder does not exist.
			if (customItems != null)
			{
				foreach (PresetComboMenuItem item in customItems)
				{
					if (!(singleFile && item.Settings is BlendingSettings))
					{
	                    // Only items that GetPresetsFiles tied to a folder path are checked
	                    // against the favorites registry, by FileName.
	                    if (item.FilePath != null)
	                    {
	                        if (RegistryAccess.IsFavoritePreset(item.FileName))
	                        {
	                            this.favoriteList.Add(new KeyValuePair<string, PresetComboMenuItem>(item.FileName , item));
	                        }
	                    }
					}
				}
			}

			// With nothing found, hasFavoritePresets stays false and no Favorite filter entry is
			// added.
			if (this.favoriteList.Count > 0)
			{
				this.hasFavoritePresets = true;
			}
		}
		#endregion

		/// <summary>
		/// isSingleFile is fixed here, before InitializePresets, because it decides which blending
		/// presets and filter entries exist.
		/// </summary>
		public BatchPresetControl(bool isSingleFile)
		{
			InitializeComponent();

			this.singleFile = isSingleFile;

			// give good size
			this.cbxPreset.AutoSize = false;

			// mnuMain is the strip's top-level item, and SetComboFromMenu fills its drop-down.
			this.cbxPreset.Items.Add(this.mnuMain);

			// set custom renderers
            KMenuStripRenderer renderer = new KMenuStripRenderer();
			// The renderer is told which strip is its main strip before it is attached.
			renderer.MainMenuStrip = this.cbxPreset;

			this.cbxPreset.Renderer = renderer;

			// to fit the longer preset name ("Tone Compressor for Monochrome")
			this.cbxFilterPresets.DropDownWidth = 110;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
		}

		#region PresetsMenu is now a MenuStrip derived control

		public void CleanupSkinImages()
		{
			// Attaches a fresh renderer bound to cbxPreset, the same setup the constructor does,
			// and replaces the previous renderer instance.
			KMenuStripRenderer renderer = new KMenuStripRenderer();
			renderer.MainMenuStrip = this.cbxPreset;

			this.cbxPreset.Renderer = renderer;
		}
		#endregion

		#region FilterPresets control properties
		// Return the label space
		[Localizable(true)]
		public int SpacingBetweenComboBoxAndLabel
		{
			get
			{
				// Horizontal distance between the label's and the combo's left edges. Example: a
				// label at 10 and a combo at 80 give 70.
				return this.cbxFilterPresets.Left - this.lblFilterPresets.Left;
			}
			set
			{
			}
		}
		#endregion

		#region Preset Combobox Menus Methods
		public bool CheckMenuForSetting(XmpSettings setting)
		{
			return false;
		}

		private void UnCheckAllMenuItems()
		{
			// Clears check marks on mnuMain's drop-down items and on their direct children only.
			// That is enough because GetPresetsFiles builds at most one submenu level.
			foreach (ToolStripItem tmsi in this.mnuMain.DropDownItems)
			{
				if (tmsi is ToolStripMenuItem)
				{
					ToolStripMenuItem mi = (ToolStripMenuItem)tmsi;
					mi.Checked = false;

					// check submenus too
					if (mi.DropDownItems.Count > 0)
					{
						foreach (ToolStripItem tsi in mi.DropDownItems)
						{
							if (tsi is ToolStripMenuItem)
							{
								((ToolStripMenuItem)tsi).Checked = false;
							}
						}
					}
				}
			}
		}

		#endregion

		#region Event handling

		private void FilterPresets_Changed(object sender, EventArgs e)
		{
			// Clearing the strip removes mnuMain. SetMenu ends in SetComboFromMenu, which adds it
			// back with a fresh drop-down.
			this.cbxPreset.Items.Clear();
			SetMenu();
		}

		#endregion

		#region Event handlers

		/// <summary>
		/// Sets given menu item's style as checked
		/// </summary>
		/// <param name="item"></param>
		private void CheckOnly(ToolStripMenuItem item)
		{
			// Only leaf items can become the selection; for a submenu header the caption and check
			// marks stay as they are.
			if (item.DropDownItems.Count == 0)
			{
				this.mnuMain.Text = item.Text;
				// Unchecking first leaves this item as the only checked one among the two levels
				// UnCheckAllMenuItems visits.
				UnCheckAllMenuItems();
				item.Checked = true;
			}
		}

		/// <summary>
		/// Event handler for preset menuitem click
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void PresetSettingClick(object sender, EventArgs e)
		{
			// The sender must be a PresetComboMenuItem, since this class attaches the handler only
			// to such items. The PerformClick calls elsewhere route through here to make the first
			// listed item the default.
			PresetComboMenuItem menu = (PresetComboMenuItem)sender;

			this.mnuMain.Text = menu.Text;
			this.selectedItem = menu;

			CheckOnly(menu);
		}
		#endregion

		#region Set Menu methods
		/// <summary>
		/// Set favorite presets on top of combobox
		/// </summary>
		protected void SetFavoriteMenu()
		{
			// Add separator on the top when only Favorite category is available
			if (cbxFilterPresets.SelectedIndex == 0)
			{
				this.mnuPreset.Items.Insert(0, new PresetComboMenuItem("-"));
			}

			// insertionIndex keeps favorites at the top in list order. favoriteCount counts the
			// built-in favorites that survive the ignore filter and later gives the separator
			// position.
			int insertionIndex = 0;
			int favoriteCount = 0;

			for (int index = 0; index < this.favoriteList.Count; index++)
			{
				PresetComboMenuItem presetItem = this.favoriteList[index].Value;

				if (!this.ignoredList.Contains(presetItem.Text))
				{
					// Indices below favoriteBuiltInPresetsCount are built-in entries, because
					// InitializeFavoritePresets adds those first.
					if ((index < this.favoriteBuiltInPresetsCount))
					{
						favoriteCount++;
					}

					if (presetItem.DropDownItems.Count == 0)
					{
						presetItem.Click += new EventHandler(PresetSettingClick);
					}

					// The first favorite shown becomes the default selection through
					// PresetSettingClick.
					if (insertionIndex == 0)
					{
						// We select the first preset
						presetItem.PerformClick();
					}
					this.mnuPreset.Items.Insert(insertionIndex++, presetItem);
				}
			}

			// A separator goes between the groups only when at least one built-in favorite is
			// shown and custom favorites exist. Example: built-ins A, B, C with B ignored, plus
			// custom D, insert A at 0, C at 1 and D at 2. favoriteCount is 2, so the result is A,
			// C, separator, D.
			if (favoriteCount > 0 && this.favoriteBuiltInPresetsCount < this.favoriteList.Count)
			{
				PresetComboMenuItem separatorItem = new PresetComboMenuItem("-");
				// Available flags the separator as wanted; SetComboFromMenu checks this flag when
				// copying it.
				separatorItem.Available = true;
				this.mnuPreset.Items.Insert(favoriteCount, separatorItem);
			}
		}

		protected override void ScaleControl(SizeF factor, BoundsSpecified specified)
		{
			base.ScaleControl(factor, specified);
			// The width is scaled by GraphicsUtils.DpiRatioX rather than by the passed factor, the
			// height by factor.Height, and both are truncated. Example: width 200 at ratio 1.5
			// becomes 300, and the setter then makes the strip 324 wide.
			PresetComboSize = new Size((int)(PresetComboSize.Width * GraphicsUtils.DpiRatioX), (int)(PresetComboSize.Height * factor.Height));
		}

		/// <summary>
		/// Adds the built-in presets that match the current filter
		/// </summary>
		protected void SetBuiltinMenu()
		{
			// Add separator on the top
			if (cbxFilterPresets.SelectedIndex == 0)
			{
				// Built-ins are then inserted from index 0, so this separator ends up after them,
				// dividing them from the items SetMenu appends.
				this.mnuPreset.Items.Insert(0, new PresetComboMenuItem("-"));
			}

			int insertionIndex = 0;

			// A built-in is listed when the filter is All or its SettingsCategories contain the
			// filter text. Blending settings are dropped in single-file mode.
			for (int index = 0; index < builtinPresets.Length; index++)
			{
                if (!(singleFile && builtinPresets[index] is BlendingSettings))
				{
					//check for group
                    if (cbxFilterPresets.Text == LocalText.TextAllPresets || builtinPresets[index].SettingsCategories.Contains(cbxFilterPresets.Text))
                    {
                        // '&&' is collapsed so the Text matches ignoredList entries.
                        PresetComboMenuItem item = new PresetComboMenuItem(builtinPresetsNames[index].Replace("&&", "&"), true, builtinPresets[index].LastFileNameLoaded);

                        if (!this.ignoredList.Contains(item.Text))
                        {
                            if (item.DropDownItems.Count == 0)
                            {
                                item.Click += new EventHandler(PresetSettingClick);
                            }

                            item.ProcessingMethod = builtinPresets[index].MethodNumber;
                            item.Settings = builtinPresets[index];
                            if (insertionIndex == 0)
                            {
                                // We select the first preset
                                item.PerformClick();
                            }
                            this.mnuPreset.Items.Insert(insertionIndex++, item);

                            // Counts the built-ins added, starting from the 0 that SetMenu assigns
                            // to a fresh mnuSep1.
                            this.mnuSep1.MergeIndex++;
                        }
                    }
				}
			}
		}

		/// <summary>
		/// Recursively adds xmp files to the given submenu
		/// </summary>
		/// <param name="searchPath"></param>
		/// <returns></returns>
		protected PresetComboMenuItem[] GetPresetsFiles(string searchPath, int level, bool addToComboBox, bool preserveHierarchy)
		{
			// nrCategories is the index of the first custom-folder entry in cbxFilterPresets: the
			// built-in block, plus Favorite when present, plus My Presets. Example: single file,
			// no favorites, outside photogrammetry mode gives 14 + 0; My Presets sits at 13 and
			// folder names start at 14.
			int nrCategories = (singleFile ? PresetsCategoriesBatchSingle : PresetsCategoriesBatchBracketed)
				+ (this.hasFavoritePresets ? 1 : 0);

			ArrayList presetComboMenuItemList = new ArrayList();

			// A missing folder makes the method return null rather than an empty array, so callers
			// test for both.
			DirectoryInfo thisPath = new DirectoryInfo(searchPath);

			if (thisPath.Exists)
			{
				// Root files are skipped when a custom folder is the active filter, so only that
				// folder's presets show. At level 1 files are always read.
				if (level != 0 || cbxFilterPresets.SelectedIndex < nrCategories)
				{
					// Get all the xmps
					FileSystemInfo[] filesInDir = thisPath.GetFileSystemInfos(QuarevelConstants.XmpSearchFilter);

					if (filesInDir.Length != 0)
					{
						// we mean logical files/ subdirs, so ignore Thumbs.db, etc

						// Descending order, so they appear ascending
						for (int file = 0; file < filesInDir.Length; file++)
						{
							FileSystemInfo fsi = filesInDir[file];
							// Keeps entries that sit directly in searchPath. Example: with C:\P\
							// the path C:\P\a.xmp leaves a.xmp and IndexOf gives -1. Without the
							// trailing slash the rest is \a.xmp and IndexOf gives 0, so both pass.
							if (fsi.FullName.Substring(searchPath.Length).IndexOf("\\") <= 0)
							{
								// ParseXmp gives the method number stored for the file. In
								// single-file mode any value at or above
								// EBlendingType.ExposureFusion is skipped on the next line.
								int methodNumber = InteropPM.ParseXmp(fsi.FullName, -1, null);

								if (!(singleFile && methodNumber >= (int)EBlendingType.ExposureFusion))
								{
									// The name is the file name up to its last dot, so
									// Night.v2.xmp becomes Night.v2.
									string menuItemName = fsi.Name.Substring(0, fsi.Name.LastIndexOf("."));

									// Check if the preset name is in the ignoreList
									if (!ignoredList.Contains(menuItemName))
									{
										// Only ProcessingMethod and FilePath are set here.
										// SelectedFileName later joins FilePath, FileName and
										// '.xmp'.
										PresetComboMenuItem item =
											// we pack the filename inside the menu item
											new PresetComboMenuItem(menuItemName);

										item.ProcessingMethod = methodNumber;
										item.FilePath = searchPath;

										presetComboMenuItemList.Insert(0, item);
									}
								}
							}
						}
					}
				}

				// get the subdirs
				foreach (DirectoryInfo subDir in thisPath.GetDirectories())
				{
					// A submenu is made for each subfolder but kept only if it gets items. That
					// happens only at level 0, with preserveHierarchy set and a filter below
					// nrCategories.
					PresetComboMenuItem submenu = new PresetComboMenuItem(subDir.Name);

					if (level == 0)
					{
						// The trailing backslash is added once, so child paths are well formed;
						// the change stays local to this call.
						if (!searchPath.EndsWith("\\"))
						{
							searchPath += "\\";
						}

						// Recursion goes one level only: level 1 calls do not search their
						// subfolders, so deeper folders never contribute presets.
						PresetComboMenuItem[] xmpFiles = GetPresetsFiles(searchPath + subDir.Name + "\\", level + 1, addToComboBox, preserveHierarchy);

						if (xmpFiles != null && xmpFiles.Length > 0)
						{
							// A folder name becomes a filter entry only while addToComboBox is
							// set, before SetMenu marks addedCustomCategories, and only if the
							// folder produced at least one preset.
							if (!this.addedCustomCategories & addToComboBox)
							{
								this.cbxFilterPresets.Items.Add(subDir.Name);
							}

							// Under a built-in, Favorite or My Presets filter every folder passes;
							// under a folder filter only the folder with that name does. The combo
							// entry is added before this test, so skipped folders still appear as
							// filters.
							if (!(cbxFilterPresets.SelectedIndex < nrCategories || subDir.Name == cbxFilterPresets.Text))
							{
								continue;
							}
                            
                            foreach (PresetComboMenuItem item in xmpFiles)
							{
								if (item.DropDownItems.Count == 0)
								{
									item.Click += new EventHandler(PresetSettingClick);
								}
								// Category records the source folder, so flattened items still
								// carry it.
								item.Category = subDir.Name;

								// Items are flattened into the returned list when a folder filter
								// is active or the caller wants a flat result; otherwise they nest
								// under the folder's submenu.
								if (cbxFilterPresets.SelectedIndex >= nrCategories || !preserveHierarchy)
								{
									presetComboMenuItemList.Insert(0, item);
								}
								else
								{
									submenu.DropDownItems.Insert(0, item);
								}
							}
						}
					}

					if (submenu.DropDownItems.Count > 0)
					{
						// Inserting at 0 puts folder entries ahead of loose files, which were
						// inserted earlier.
						presetComboMenuItemList.Insert(0, submenu);
					}
				}
			}
			else
				return null;

			// An existing folder with no usable presets yields an empty array, not null.
			return (PresetComboMenuItem[])presetComboMenuItemList.ToArray(typeof(PresetComboMenuItem));
		}
		#endregion

		#region PresetControl's own properties

		/// <summary>
		/// Returns active preset name (null if nothing is selected)
		/// </summary>
		public string SelectedFileName
		{
			get
			{
				// Returns null when nothing is selected or the placeholder is selected. Custom
				// presets give a full path, and built-ins return FileName as stored.
				if (this.selectedItem == null)
				{
					return null;
				}

				if (AddSelectOneItem && selectedItem.Text.Equals(LocalText.TextBatchSelectOnePresetItem))
				{
					return null;
				}

				if (!this.selectedItem.IsBuiltin)
				{
                    // Example: FilePath C:\P\Night\ and FileName Dusk give C:\P\Night\Dusk.xmp.
                    return Path.Combine(this.selectedItem.FilePath, this.selectedItem.FileName + ".xmp");
				}
				else
				{
					return this.selectedItem.FileName;
				}
			}
		}

		/// <summary>
		/// Returns or sets name of the active preset (null if nothing is selected)
		/// </summary>
		public string SelectedName
		{
			get
			{
				if (this.selectedItem != null)
					return this.selectedItem.Text;
				return null;
			}
			// Searches only the top level of mnuPreset by Text and takes the first match. An
			// unmatched name, or one inside a submenu, leaves the selection unchanged, and the
			// visible drop-down is not rebuilt here.
			set
			{
				// set selected item if we find a match
				foreach (PresetComboMenuItem item in this.mnuPreset.Items)
				{
					if (value == item.Text)
					{
						this.mnuMain.Text = item.Text;
						this.selectedItem = item;
						CheckOnly(item);
						break;
					}
				}
			}
		}

		public XmpSettings SelectedPreset
		{
			get
			{
				// Built-in items, including built-in favorites, carry their XmpSettings.
				// GetPresetsFiles gives file-based items none, so for those this returns whatever
				// the item holds from construction.
				if (this.selectedItem != null)
					return this.selectedItem.Settings;
				return null;
			}
		}

		public PresetComboMenuItem SelectedMenuItem
		{
			get { return this.selectedItem; }
		}
		#endregion

		/// <summary>
		/// Sets menu. calls SetFavoriteMenu() and SetBuiltinMenu()
		/// </summary>
		public void SetMenu()
		{
			// A fresh mnuSep1 starts each build with MergeIndex 0, and SetBuiltinMenu raises it
			// once per built-in added.
			this.mnuSep1 = new PresetComboMenuItem("-");
			this.mnuSep1.MergeIndex = 0;

			// mnuPreset is the staging list, and the last step copies it into the visible
			// drop-down.
			this.mnuPreset.Items.Clear();

			// Let load the favourite or the built-in presets
			if (this.hasFavoritePresets && this.cbxFilterPresets.SelectedIndex == (singleFile ? PresetsCategoriesBatchSingle : PresetsCategoriesBatchBracketed) - 1)
			{
				// Favorite preset
				SetFavoriteMenu();
			}
			else
			{
				// Favorites are shown alone when the Favorite filter is picked, at index value - 1
				// with favorites present. Otherwise indices below value - 1 are built-in
				// categories and get built-ins; My Presets and folder filters skip them.
				if (this.cbxFilterPresets.SelectedIndex < (singleFile ? PresetsCategoriesBatchSingle - 1 : PresetsCategoriesBatchBracketed - 1))
				{
					// Built-in presets
					SetBuiltinMenu();

					// Delete the first separator if there is no built-in presets available in this filter
					if (mnuPreset.Items.Count > 0 && mnuPreset.Items.Count == 1 && mnuPreset.Items[0].Text == "-")
					{
						// Under All, SetBuiltinMenu always adds a separator. If no built-in
						// matched, that separator is the only item, so it is removed.
						mnuPreset.Items.RemoveAt(0);
					}
				}

				// check last setting used
				if (RegistryAccess.LastSettingsUsed != null && RegistryAccess.LastSettingsUsed.Length > 0
					&& this.FusionPresetsEnabled
					&& this.cbxFilterPresets.Text == LocalText.TextAllPresets)
				{
					//add a separator and a special option
					PresetComboMenuItem item = new PresetComboMenuItem(LocalText.TextBatchPreviousSessionItem, true, RegistryAccess.LastSettingsUsed);

					// Offered only for the All filter with fusion allowed. The two named values
					// map to the same blending types as the last two built-in entries: Fusion Auto
					// to FUSION_REALISTIC_STRONG and the weighted average to
					// FUSION_NATURAL_SUBTLE. Any other value is treated as a preset file and
					// parsed.
					if (RegistryAccess.LastSettingsUsed == LocalText.TextTxtAve)
					{
						item.ProcessingMethod = (int)EBlendingType.FUSION_NATURAL_SUBTLE;
					}
					else if (RegistryAccess.LastSettingsUsed == LocalText.TextPresetThumbnailsFusionAuto)
					{
						item.ProcessingMethod = (int)EBlendingType.FUSION_REALISTIC_STRONG;
					}
					else
					{
						item.ProcessingMethod = InteropPM.ParseXmp(RegistryAccess.LastSettingsUsed, -1, null);
					}
					item.Click += new EventHandler(PresetSettingClick);
					// The last-session item and a separator are appended after any built-ins and
					// ahead of custom presets.
					this.mnuPreset.Items.Add(item);
					this.mnuPreset.Items.Add(new PresetComboMenuItem("-"));
				}

				// preset search directory
				string xmpPath = RegistryAccess.XmpSettingsPath;

				// Custom presets load under All and under My Presets or folder filters. The
				// Favorite index also meets this bound but has already taken the branch above.
				if (cbxFilterPresets.Text == LocalText.TextAllPresets
					|| cbxFilterPresets.SelectedIndex >= (singleFile ? PresetsCategoriesBatchSingle - 1 : PresetsCategoriesBatchBracketed - 1))
				{
					// Get the custom presets
					PresetComboMenuItem[] menuItems = GetPresetsFiles(xmpPath, /*first level*/ 0, true, true);

					// Set after the first scan so later scans do not add folder names again.
					if (!addedCustomCategories)
					{
						addedCustomCategories = true;
					}

					if (menuItems != null && menuItems.Length > 0)
					{
						// alphabetize the first level of xmlFiles
						Array.Sort(menuItems, (item1, item2) => item1.Text.CompareTo(item2.Text));

						// Only the top level was sorted by Text with culture-aware string
						// comparison. Submenu contents keep the order GetPresetsFiles produced.
						int insertionIndex = 0;

						foreach (PresetComboMenuItem item in menuItems)
						{
							if (item.DropDownItems.Count == 0)
							{
								item.Click += new EventHandler(PresetSettingClick);
							}

							// The first custom item becomes the default only when nothing else was
							// listed before it or a My Presets or folder filter is active. Under
							// All, the first built-in keeps the selection.
							if (insertionIndex == 0 &&
								(cbxFilterPresets.SelectedIndex >= (singleFile ? PresetsCategoriesBatchSingle - 1 : PresetsCategoriesBatchBracketed - 1)
									|| this.mnuPreset.Items.Count == 0))
							{
								// We select the first preset
								item.PerformClick();
							}
							this.mnuPreset.Items.Add(item);
							insertionIndex++;
						}
					}
					else
					{
						// hide the separator
						this.mnuSep1.Visible = false;
					}
				}
			}

			this.mnuSep1.Visible = false;
			// Rebuilding the visible drop-down last lets it reflect the selection made by the
			// PerformClick calls above.
			SetComboFromMenu();
		}

		/// <summary>
		/// This will rebuild the combobox from the menus. Since the combobox
		/// case is not supported, we need to do this when something changes in
		/// the menu items.
		/// </summary>
		private void SetComboFromMenu()
		{
			// The strip is emptied so mnuMain can be added back at the end, after its drop-down is
			// complete.
			this.cbxPreset.Items.Clear();
			this.mnuMain.DropDownItems.Clear();

			// index counts only real items copied from mnuPreset; the placeholder and separators
			// are not counted.
			this.selectedIndex = -1;
			int index = 0;

			if (this.AddSelectOneItem)
			{
				PresetComboMenuItem item = new PresetComboMenuItem(LocalText.TextBatchSelectOnePresetItem);
				item.ProcessingMethod = -1;
				item.FilePath = string.Empty;
				item.Click += new EventHandler(PresetSettingClick);
				// The click comes while the item is still enabled, because PerformClick does
				// nothing on a disabled item. Disabling it afterwards keeps it as the selection
				// but makes it unclickable.
				item.PerformClick();    // we select it by default
				this.mnuMain.DropDownItems.Add(item);

				item.Enabled = false;
				item.Checked = false;	// unmark
			}

			// foreach casts each staging item to ToolStripMenuItem. Separators are built as
			// PresetComboMenuItem("-"), so they pass the cast.
			foreach (ToolStripMenuItem menuItem in this.mnuPreset.Items)
			{
				if (menuItem.Text != "-")
				{
					PresetComboMenuItem originalMenuItem = (PresetComboMenuItem) menuItem;
					// Adding the original would move it out of mnuPreset, since a ToolStripItem
					// has one owner. A clone leaves the staging list intact for SelectedName and
					// GetItemIndex.
					PresetComboMenuItem newMenuItem = originalMenuItem.Clone();

					// Any item whose Text equals the current caption is checked. With duplicate
					// names each match is checked, and selectedIndex ends on the last one.
					if (newMenuItem.Text == this.mnuMain.Text)
					{
						newMenuItem.Checked = true;

						bool enabledState = menuItem.Enabled;

						newMenuItem.Enabled = false;
						this.selectedIndex = index;

						// Reinstate the enabled state
						newMenuItem.Enabled = enabledState;
					}
					else
					{
						newMenuItem.Checked = false;
					}

					this.mnuMain.DropDownItems.Add(newMenuItem);
					index++;
				}
				else if (menuItem.Visible || ((PresetComboMenuItem)menuItem).Available)
				{
					// A '-' item becomes a real separator if it is visible or flagged Available.
					// Visible reads false while an item's strip is not shown, so Available carries
					// the flag set in SetFavoriteMenu.
					this.mnuMain.DropDownItems.Add(new ToolStripSeparator());
				}
			}

			// With nothing to show, the caption and selection are cleared, so the Selected*
			// properties return null.
			if (this.mnuMain.DropDownItems.Count == 0)
			{
				this.mnuMain.Text = "";
				this.selectedItem = null;
			}

			this.cbxPreset.Items.Add(this.mnuMain);
		}

		#region Initialisation methods
		///<summary>
		/// Save Preset configuration onto the Combo boxes
		///</summary>
		private void InitializeComboBoxes()
		{
			// The entry order here fixes every index test in the class: the two category
			// constants, nrCategories in GetPresetsFiles, and the ranges in SetMenu all count on
			// it.
			this.cbxFilterPresets.Items.Add(LocalText.TextAllPresets);

            if (!RegistryAccess.IsPhotogrammetryMode)
            {
                this.cbxFilterPresets.Items.Add(LocalText.TextBuiltinPresetsShortList);
                // Separator entries are FilterComboMenuItem objects whose ToString gives '-'.
                this.cbxFilterPresets.Items.Add(new FilterComboMenuItem("-"));
                this.cbxFilterPresets.Items.Add(LocalText.TextBuiltinPresetsArtistic);
                this.cbxFilterPresets.Items.Add(LocalText.TextBuiltinPresetsRealistic);
                this.cbxFilterPresets.Items.Add(LocalText.TextBuiltinPresetsArchitecture);
                this.cbxFilterPresets.Items.Add(LocalText.TextBuiltinPresetsBlackAndWhite);
            }

            this.cbxFilterPresets.Items.Add(new FilterComboMenuItem("-"));
			this.cbxFilterPresets.Items.Add(LocalText.TextBuiltinPresetsDetailsEnhancer);
            // Exposure Fusion is listed only for bracketed input: right after Details Enhancer in
            // photogrammetry mode, and after the tone methods otherwise.
            if (!singleFile && RegistryAccess.IsPhotogrammetryMode)
            {
                this.cbxFilterPresets.Items.Add(LocalText.TextBuiltinPresetsExposureFusion);
            }
			this.cbxFilterPresets.Items.Add(LocalText.TextBuiltinPresetsContrastOptimizer);
			// The two tone methods swap order between modes. Both stay inside the counted block,
			// so the boundary constants are unaffected.
			if (RegistryAccess.IsPhotogrammetryMode)
			{
				this.cbxFilterPresets.Items.Add(LocalText.TextBuiltinPresetsToneBalancer);
				this.cbxFilterPresets.Items.Add(LocalText.TextBuiltinPresetsToneCompressor);
			}
			else
			{
				this.cbxFilterPresets.Items.Add(LocalText.TextBuiltinPresetsToneCompressor);
				this.cbxFilterPresets.Items.Add(LocalText.TextBuiltinPresetsToneBalancer);
			}
            if (!singleFile && !RegistryAccess.IsPhotogrammetryMode)
			{
				this.cbxFilterPresets.Items.Add(LocalText.TextBuiltinPresetsExposureFusion);
			}

			this.cbxFilterPresets.Items.Add(new FilterComboMenuItem("-"));

			// When present, Favorite sits at index value - 1, My Presets moves one place later,
			// and GetPresetsFiles appends folder names after it.
			if (this.hasFavoritePresets)
			{
				this.cbxFilterPresets.Items.Add(LocalText.TextBuiltinPresetsFavorite);
			}
			this.cbxFilterPresets.Items.Add(LocalText.TextPresetThumbnailsTabMyPresets.Trim());

			// The handler is attached before the first index is set, so that assignment can raise
			// SelectedIndexChanged and build the first menu.
			cbxFilterPresets.SelectedIndexChanged += new EventHandler(FilterPresets_Changed);
			// Real-estate mode starts on index 5, which outside photogrammetry mode is
			// Architecture; otherwise the filter starts on All.
			this.cbxFilterPresets.SelectedIndex = RegistryAccess.IsRealEstateMode ? 5 : 0;
		}
		#endregion

		#region Read Preset Configuration methods

		/// <summary>
		/// Initialize Preset Control
		/// </summary>
		private void InitializeBuiltinPresets()
		{
            if (!RegistryAccess.IsPhotogrammetryMode)
            {
                // Each entry's string array lists the filter categories; SetBuiltinMenu compares
                // them with the selected filter text.
                this.builtinPresets = new XmpSettings[]
                {
                    // Short List

                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        XmpSettings.ESettingsType.MostLikelyUsed,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsShortList, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new ToneMappingSettings(EToneMappingMethod.ContrastOptimizer, 
                        XmpSettings.ESettingsType.MostLikelyUsed,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsShortList, LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsContrastOptimizer}),

                    new ToneMappingSettings(EToneMappingMethod.ToneBalancer, 
                        XmpSettings.ESettingsType.MostLikelyUsed,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsShortList, LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsArchitecture, LocalText.TextBuiltinPresetsToneBalancer}),

                    new ToneMappingSettings(EToneMappingMethod.ToneCompressor, 
                        XmpSettings.ESettingsType.MostLikelyUsed,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsShortList, LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsToneCompressor}),

                    new BlendingSettings(EBlendingType.FUSION_MOSTLYUSED_SUBTLE, 
                        XmpSettings.ESettingsType.MostLikelyUsed,
                        new string[]{LocalText.TextBuiltinPresetsShortList, LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsArchitecture, LocalText.TextBuiltinPresetsExposureFusion}),



                    // Artistic
                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.Painterly,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsShortList, LocalText.TextBuiltinPresetsArtistic, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.Painterly2,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsArtistic, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.Painterly3,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsArtistic, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.Painterly4,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsArtistic, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new BlendingSettings(EBlendingType.FUSION_MOSTLYUSED_SUBTLE, 
                        BlendingSettings.EFusionAdjustBuiltinPreset.Monochrome,
                        new string[]{LocalText.TextBuiltinPresetsArtistic, LocalText.TextBuiltinPresetsExposureFusion}),

                    new ToneMappingSettings(EToneMappingMethod.ContrastOptimizer, 
                        ToneMappingSettings.EContrastOptimizerBuiltinPreset.Vibrant,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsShortList, LocalText.TextBuiltinPresetsArtistic, LocalText.TextBuiltinPresetsContrastOptimizer}),
                
                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.Enhanced,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsShortList, LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsDetailsEnhancer}),



                    // Realistic
                    new ToneMappingSettings(EToneMappingMethod.ContrastOptimizer, 
                        ToneMappingSettings.EContrastOptimizerBuiltinPreset.Enhanced,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsContrastOptimizer}),
                
                    new ToneMappingSettings(EToneMappingMethod.ToneBalancer, 
                        ToneMappingSettings.EToneBalancerBuiltinPreset.Realistic,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsShortList, LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsToneBalancer}),

                    new BlendingSettings(EBlendingType.FUSION_MOSTLYUSED_STRONG, 
                        XmpSettings.ESettingsType.MostLikelyUsed,
                        new string[]{LocalText.TextBuiltinPresetsShortList, LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsArchitecture, LocalText.TextBuiltinPresetsExposureFusion}),

                    new BlendingSettings(EBlendingType.FUSION_MOSTLYUSED_STRONG, 
                        BlendingSettings.EFusionRealisticBuiltinPreset.Architecture,
                        new string[]{LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsArchitecture, LocalText.TextBuiltinPresetsExposureFusion}),

                    new ToneMappingSettings(EToneMappingMethod.ContrastOptimizer, 
                        ToneMappingSettings.EContrastOptimizerBuiltinPreset.Interior,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsArchitecture, LocalText.TextBuiltinPresetsContrastOptimizer}),

                    new ToneMappingSettings(EToneMappingMethod.ToneBalancer, 
                        ToneMappingSettings.EToneBalancerBuiltinPreset.Interior,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsArchitecture, LocalText.TextBuiltinPresetsToneBalancer}),

                    new ToneMappingSettings(EToneMappingMethod.ToneCompressor, 
                        ToneMappingSettings.EToneCompressorBuiltinPreset.Deep,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsShortList, LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsToneCompressor}),

                    new ToneMappingSettings(EToneMappingMethod.ToneBalancer, 
                        ToneMappingSettings.EToneBalancerBuiltinPreset.Vibrant,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsArtistic, LocalText.TextBuiltinPresetsToneBalancer}),

                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.Surreal,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsShortList, LocalText.TextBuiltinPresetsArtistic, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new BlendingSettings(EBlendingType.FUSION_MOSTLYUSED_SUBTLE,
                        BlendingSettings.EFusionAdjustBuiltinPreset.Monochrome2,
                        new string[]{LocalText.TextBuiltinPresetsArtistic, LocalText.TextBuiltinPresetsExposureFusion}),

                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.Grunge,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsShortList, LocalText.TextBuiltinPresetsArtistic, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.Grunge2,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsArtistic, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.Creative,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsShortList, LocalText.TextBuiltinPresetsArtistic, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.Creative2,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsArtistic, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.Creative3,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsArtistic, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new ToneMappingSettings(EToneMappingMethod.ContrastOptimizer, 
                        ToneMappingSettings.EContrastOptimizerBuiltinPreset.Natural,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsShortList, LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsContrastOptimizer}),

                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.Soft2,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.Soft3,
                         EHdrDocumentType.LdrToneMap,
                       new string[]{LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new BlendingSettings(EBlendingType.FUSION_MOSTLYUSED_SUBTLE, 
                        BlendingSettings.EFusionAdjustBuiltinPreset.Monochrome3,
                        new string[]{LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsExposureFusion}),

                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.Smooth,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsShortList, LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.Smooth2,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.Smooth3,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsArchitecture, LocalText.TextBuiltinPresetsDetailsEnhancer}),



                    // black and white
                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.BlackAndWhite,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsShortList, LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsBlackAndWhite, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.BlackAndWhite2,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsArtistic, LocalText.TextBuiltinPresetsBlackAndWhite, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new ToneMappingSettings(EToneMappingMethod.ContrastOptimizer, 
                        ToneMappingSettings.EContrastOptimizerBuiltinPreset.Monochrome,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsArtistic, LocalText.TextBuiltinPresetsBlackAndWhite, LocalText.TextBuiltinPresetsContrastOptimizer}),

                    new ToneMappingSettings(EToneMappingMethod.ToneBalancer, 
                        ToneMappingSettings.EToneBalancerBuiltinPreset.Monochrome,
                         EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsBlackAndWhite, LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsToneBalancer}),
                                         
                     new ToneMappingSettings(EToneMappingMethod.ToneCompressor, 
                        ToneMappingSettings.EToneCompressorBuiltinPreset.Monochrome,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsBlackAndWhite, LocalText.TextBuiltinPresetsToneCompressor}),

                    new ToneMappingSettings(EToneMappingMethod.DetailsEnhancer, 
                        ToneMappingSettings.EDetailsEnhancerBuiltinPreset.MonochromeArtistic,
                        EHdrDocumentType.LdrToneMap,
                        new string[]{LocalText.TextBuiltinPresetsArtistic, LocalText.TextBuiltinPresetsBlackAndWhite, LocalText.TextBuiltinPresetsDetailsEnhancer}),

                    new BlendingSettings(EBlendingType.FUSION_MOSTLYUSED_SUBTLE,
                        BlendingSettings.EFusionAdjustBuiltinPreset.MonochromeNatural,
                        new string[]{LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsBlackAndWhite, LocalText.TextBuiltinPresetsExposureFusion}),

                    // Other presets
                    new BlendingSettings(EBlendingType.FUSION_REALISTIC_STRONG,
                        new string[]{LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsExposureFusion}),

                    new BlendingSettings(EBlendingType.FUSION_NATURAL_SUBTLE,
                        new string[]{LocalText.TextBuiltinPresetsRealistic, LocalText.TextBuiltinPresetsExposureFusion})
                };
            }
            else
            {
                // Photogrammetry mode takes both the settings and their names from
                // SharedProcessingSettings.
                this.builtinPresets = SharedProcessingSettings.GetPhotogrammetryBuiltinSettings(EHdrDocumentType.LdrToneMap);
            }

			// these are in the order des they are in the XmpSettings array
            if (!RegistryAccess.IsPhotogrammetryMode)
            {
                // Names pair with builtinPresets by index, and both arrays hold 43 entries here.
                // Adding or moving a preset means editing both at the same position.
                builtinPresetsNames = new string[]
				{
					// Details Enhancer
					LocalText.TextPresetThumbnailsEnhancerDefault,
					
					// Optimizer
					LocalText.TextPresetThumbnailsContrastOptimizerDefault,
		
					// Balancer
					LocalText.TextPresetThumbnailsToneBalancerDefault,

					// Compressor
					LocalText.TextPresetThumbnailsCompressorDefault,

					// Fusion
					LocalText.TextPresetThumbnailsFusionDefault,

					// Artistic 
					LocalText.TextPresetThumbnailsEnhancerPainterly,
					LocalText.TextPresetThumbnailsEnhancerPainterly2,
					LocalText.TextPresetThumbnailsEnhancerPainterly3,
					LocalText.TextPresetThumbnailsEnhancerPainterly4,
					LocalText.TextPresetThumbnailsEnhancerPainterly5,

					LocalText.TextPresetThumbnailsOptimizerVibrant,
	
					LocalText.TextPresetThumbnailsEnhancerEnhanced,	
					LocalText.TextPresetThumbnailsOptimizerEnhanced2,

					LocalText.TextPresetThumbnailsToneBalancerRealistic2,

					// Realistic
					LocalText.TextPresetThumbnailsRealisticDefault,
					LocalText.TextPresetThumbnailsRealisticInterior2,
					LocalText.TextPresetThumbnailsRealisticInterior3,		
					LocalText.TextPresetThumbnailsToneBalancerInterior4,		
					LocalText.TextPresetThumbnailsCompressorDeep,	
					LocalText.TextPresetThumbnailsToneBalancerVibrant2,	

					LocalText.TextPresetThumbnailsEnhancerSurreal,		
					LocalText.TextPresetThumbnailsEnhancerSurreal2,
	
					LocalText.TextPresetThumbnailsEnhancerGrunge,	
					LocalText.TextPresetThumbnailsEnhancerGrunge2,

					LocalText.TextPresetThumbnailsEnhancerCreative,	
					LocalText.TextPresetThumbnailsEnhancerCreative2,
					LocalText.TextPresetThumbnailsEnhancerCreative3,
					
					LocalText.TextPresetThumbnailsEnhancerSoft,	
					LocalText.TextPresetThumbnailsEnhancerSoft2,
					LocalText.TextPresetThumbnailsEnhancerSoft3,
					LocalText.TextPresetThumbnailsEnhancerSoft4,
										
					LocalText.TextPresetThumbnailsEnhancerSmooth,
					LocalText.TextPresetThumbnailsEnhancerSmooth2,
					LocalText.TextPresetThumbnailsEnhancerSmooth3,
					
					LocalText.TextPresetThumbnailsEnhancerBlackAndWhite,
					LocalText.TextPresetThumbnailsEnhancerBlackAndWhite2,
					LocalText.TextPresetThumbnailsOptimizerBlackAndWhite3,
					LocalText.TextPresetThumbnailsToneBalancerRealisticBW,
					LocalText.TextPresetThumbnailsCompressorMonochromePhotographic,
					LocalText.TextPresetThumbnailsEnhancerMonochromeArtistic,
					LocalText.TextPresetThumbnailsFusionMonochromeNatural,

					LocalText.TextPresetThumbnailsFusionAuto,

					// weighted average
					LocalText.TextTxtAve
				};
            }
            else
            {
                builtinPresetsNames = SharedProcessingSettings.LabelsTextPhotogrammetry;
            }
		}
		#endregion

		/// <summary>
		/// Linear search by reference over the top-level staging items. It returns -1 when the item
		/// is absent, which includes the clones shown in the visible drop-down.
		/// </summary>
		protected int GetItemIndex(ToolStripMenuItem menuItem)
		{
			
			for (int index = 0; index < this.mnuPreset.Items.Count; index++)
			{
				if (this.mnuPreset.Items[index] == menuItem)
				{
					return index;
				}
			}

			return -1;
		}

        #region Designer generated code

        private System.ComponentModel.IContainer components;
        private KComboBox cbxFilterPresets;
		private MenuStrip cbxPreset;
		/// <summary>
		/// The staging strip, filled by SetMenu. cbxPreset shows mnuMain, whose drop-down holds the
		/// clones.
		/// </summary>
		private MenuStrip mnuPreset;
		private PresetComboMenuItem mnuMain;
		private PresetComboMenuItem mnuSep1;
        private System.Windows.Forms.Label lblFilterPresets;


        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BatchPresetControl));
			this.cbxPreset = new System.Windows.Forms.MenuStrip();
			this.mnuMain = new PresetComboMenuItem();
			this.mnuPreset = new System.Windows.Forms.MenuStrip();
			this.mnuSep1 = new PresetComboMenuItem();
			this.lblFilterPresets = new System.Windows.Forms.Label();
			this.cbxFilterPresets = new KComboBox();

			this.cbxPreset.SuspendLayout();
			this.mnuPreset.SuspendLayout();
			this.SuspendLayout();
			// 
			// cbxPreset
			// 
			resources.ApplyResources(this.cbxPreset, "cbxPreset");
			this.cbxPreset.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
																					   this.mnuMain});
			this.cbxPreset.Name = "cbxPreset";
			// 
			// mnuMain
			// 
			resources.ApplyResources(this.mnuMain, "mnuMain");
			this.mnuMain.Category = null;
			this.mnuMain.FileName = null;
			this.mnuMain.FilePath = null;
			this.mnuMain.IsBuiltin = false;
			this.mnuMain.MergeIndex = 0;
			this.mnuMain.Name = "mnuMain";
			this.mnuMain.ProcessingMethod = 0;
			this.mnuMain.Settings = null;
			// 
			// mnuPreset
			// 
			resources.ApplyResources(this.mnuPreset, "mnuPreset");
			this.mnuPreset.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
																					   this.mnuSep1});
			this.mnuPreset.Name = "mnuPreset";
			// 
			// mnuSep1
			// 
			resources.ApplyResources(this.mnuSep1, "mnuSep1");
			this.mnuSep1.Category = null;
			this.mnuSep1.FileName = null;
			this.mnuSep1.FilePath = null;
			this.mnuSep1.IsBuiltin = false;
			this.mnuSep1.MergeIndex = 3;
			this.mnuSep1.Name = "mnuSep1";
			this.mnuSep1.ProcessingMethod = 0;
			this.mnuSep1.Settings = null;
			// 
			// lblFilterPresets
			// 
			this.lblFilterPresets.BackColor = System.Drawing.Color.Transparent;
			resources.ApplyResources(this.lblFilterPresets, "lblFilterPresets");
			this.lblFilterPresets.Name = "lblFilterPresets";
			// 
			// cbxFilterPresets
			// 
			this.cbxFilterPresets.BackColor = System.Drawing.Color.Transparent;
			this.cbxFilterPresets.CustomControlSize = Quarevel.Misc.ECustomControlSize.Small;
			this.cbxFilterPresets.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.cbxFilterPresets.DropDownItemHeight = 15;
			this.cbxFilterPresets.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			resources.ApplyResources(this.cbxFilterPresets, "cbxFilterPresets");
			this.cbxFilterPresets.ItemsCanBeChecked = true;
			this.cbxFilterPresets.Name = "cbxFilterPresets";
			// 
			// BatchPresetControl
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
			this.BackColor = System.Drawing.Color.Transparent;
			this.Controls.Add(this.cbxFilterPresets);
			this.Controls.Add(this.lblFilterPresets);
			this.Controls.Add(this.cbxPreset);
			this.Name = "BatchPresetControl";
			resources.ApplyResources(this, "$this");
			this.cbxPreset.ResumeLayout(false);
			this.cbxPreset.PerformLayout();
			this.mnuPreset.ResumeLayout(false);
			this.mnuPreset.PerformLayout();
			this.ResumeLayout(false);

        }
        #endregion

        #region Filter Combo menu item class
        /// <summary>
        /// This is a private menuitems, we don't need the fancy class name for this.
        /// </summary>
        private class FilterComboMenuItem : MenuItem
        {
            /// <summary>
            /// The filter combo displays items through ToString, so this returns Text, e.g. '-' for
            /// separator entries.
            /// </summary>
            public override string ToString() { return this.Text; }

            /// <summary>
            /// Constructs a new menu item.
            /// </summary>
            /// <param name="text">Name of the menu item</param>
            public FilterComboMenuItem(string text) : base(text) { }
        }
        #endregion
    }

}
