/*
 * Lets the user pick an external program for the export step, and keeps the program list, the
 * chosen index and the on/off flag through RegistryAccess. The combo box holds program entries at
 * indices 0 to NumberOfProg - 1, followed by the two items loaded from resources. Every new entry
 * is inserted just before those two items, and choosing the last one opens a file dialog. OnLoad
 * builds the entries from the stored "file*name|file*name" string, or from a scan of the program
 * files folders when that string is missing or malformed. It then restores the selection, writes
 * the list back and only then attaches the change handlers.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using Quarevel.Misc;
using Quarevel.Utils;
using Quarevel.Imaging;
namespace ZaltaNix
{
	public class ExportControl : UserControl
	{
        private CheckBox chkOpenWith;
        private ComboBox cbxPrograms;
        private OpenFileDialog dlgOpenFile;
		private System.ComponentModel.Container components = null;

        /// <summary>
        /// Separates the entries of the stored program list. Each entry is a file name, then
        /// ProgramPairSeparator, then a display name.
        /// </summary>
        private const string ProgramListSeparator = "|";
        private const string ProgramPairSeparator = "*";
        /// <summary>
        /// Count of the trailing combo items that are not programs. Every index from NumberOfProg
        /// upward belongs to them.
        /// </summary>
        private const int NumberOfNonProgItems     = 2;

        /// <summary>
        /// Folder name patterns searched under the vendor folder. Entry i pairs with the executable
        /// pattern knownPrograms[i], so the two arrays must keep the same length and order.
        /// </summary>
        private readonly string[] knownProgramsPaths = 
            { 
                "*Photoshop*Element*", 
                "*Photoshop*Lightroom*", 
                "*Photoshop*CS*", 
                "Adobe Lightroom*", 
                "Adobe Photoshop*"
            };

        /// <summary>
        /// Executable patterns for GetFiles. The registry scan also reaches indices 0 to 2 through
        /// knownKeywords, so their order must match that array.
        /// </summary>
        private readonly string[] knownPrograms = 
            { 
                "photoshop elements *.exe", 
                "*lightroom*.exe", 
                "photoshop*.exe", 
                "*lightroom*.exe", 
                "photoshop*.exe",                 
            };

        /// <summary>
        /// Matched in order, so an application name containing more than one keyword is filed under
        /// the earliest one.
        /// </summary>
        private readonly string[] knownKeywords = 
            { 
                "elements", 
                "lightroom", 
                "photoshop" 
            };


        private const string ParenAppPath   = "Adobe";
        /// <summary>
        /// Stored in place of a file name for the default viewer entry, and returned by
        /// ExportProgram when that entry is selected.
        /// </summary>
        public  const string DefaultViewerKey = "DefaultViewer";
        private const string KeywordAdobe = "adobe";
        private const string KeywordPhotoshop = "photoshop";
        private const string KeywordPhotoshopElements = "elements";
        private const string KeywordLightroom = "lightroom";


      
        // prgram names will take the gree number of indexes: first (default program) is 0
        // last (last program + 2) is NumberofProg + 1
        // use this to size arrays with program names.
        public string ExportProgram
        {
            // Returns the selected entry's FileName. A selected entry that is not an
            // ApplicationItem (the localized default viewer text) gives DefaultViewerKey. No
            // selection, or a selected trailing item, gives null.
            get
            {
                if (cbxPrograms.SelectedIndex >= 0 && cbxPrograms.SelectedIndex < NumberOfProg)
                {
                    ApplicationItem item = cbxPrograms.Items[cbxPrograms.SelectedIndex] as ApplicationItem;
                    if (item != null)
                    {
                        return item.FileName;
                    }
                    return DefaultViewerKey;
                }
                return null;
            }
        }

        private int NumberOfProg
        {
            // With N program entries the combo holds N + 2 items, so this value is also the index
            // of the first trailing item.
            get
            {
                // number of ittems in the list minus the two errtainty items
                return cbxPrograms.Items.Count - NumberOfNonProgItems;
            }
        }

		public ExportControl()
		{
            InitializeComponent();
        }



        /// <summary>
        /// Expects the combo to hold only its two resource items at this point. Each loaded entry
        /// is inserted before them, so stored order is kept.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            string programList = RegistryAccess.ExportProgramsListString;

            ApplicationItem[] progListFromRegistry = null;

            // Example: "DefaultViewer*Default Viewer|C:\Apps\Tool\run.exe*Tool" gives two pairs.
            // The first pair becomes the localized default item below, the second an
            // ApplicationItem.
            if (MiscUtils.StringIsSet(programList))
            {
                string[] PairList = programList.Split(ProgramListSeparator.ToCharArray());
                progListFromRegistry = new ApplicationItem[PairList.Length];

                for(int i=0; i<PairList.Length; i++)
                {
                    string[] Pair = PairList[i].Split(ProgramPairSeparator.ToCharArray());
                    // A single entry without a pair separator, including an empty one, discards
                    // everything parsed so far and falls back to the disk scan.
                    if( Pair.Length < 2 )
                    {
                        progListFromRegistry = GetKnownApplications();
                        break;
                    }

                    // Extra separators are tolerated: for "a*b*c" only the first two parts are
                    // used.
                    progListFromRegistry[i] = new ApplicationItem(Pair[0], Pair[1]);
                }
            }
            else
            {
                progListFromRegistry = GetKnownApplications();
            }


            // A scan that found nothing yields null or an empty array. Either way the list falls
            // back to the single default item, with index 0 stored.
            if (progListFromRegistry != null && progListFromRegistry.Length > 0)
            {
                foreach (ApplicationItem item in progListFromRegistry)
                {
                    if (item.FileName != DefaultViewerKey)
                    {
                        AddProgramItemToMenu(item);
                        continue;
                    }
                    // The default viewer goes in as its localized display string, not an
                    // ApplicationItem. ExportProgram and SaveProgramsList rely on that to
                    // recognise it.
                    AddProgramItemToMenu(LocalText.TextExportDefaultProgram);
                }
            }
            else
            {
                AddProgramItemToMenu(LocalText.TextExportDefaultProgram);
                RegistryAccess.ExportProgramsIndex = 0;
            }

            // restore selection index
            if (RegistryAccess.ExportProgramsIndex < NumberOfProg)
            {
                // An out-of-range stored index, for example 5 when there are three programs, falls
                // back to the first entry.
                cbxPrograms.SelectedIndex = RegistryAccess.ExportProgramsIndex;
            }
            else
            {
                cbxPrograms.SelectedIndex = 0;
            }
            

            // now save the list
            SaveProgramsList();

            chkOpenWith.Checked = RegistryAccess.ExportEnabled;

            SetEnability();
            
            // The handlers are attached last, so restoring the selection and checkbox above
            // neither writes the index back nor opens the file dialog.
            cbxPrograms.SelectedIndexChanged += new EventHandler(ListSelectedIndexChanged);
            chkOpenWith.CheckedChanged       += new EventHandler(OpenWithCheckedChanged);
        }

        /// <summary>
        /// Inserts at NumberOfProg, just before the two trailing items, then selects the inserted
        /// item. After the insert NumberOfProg has grown by one, so NumberOfProg - 1 is the new
        /// item's index. Example: with programs at 0 and 1, the new item goes to 2 and the trailing
        /// items move to 3 and 4.
        /// </summary>
        private void AddProgramItemToMenu(object item, bool select)
        {
            // add new program first in the list
            // there will be always a default and a browse item
            // default: Photoshop, location. Browse: "Browse..."
            cbxPrograms.Items.Insert(NumberOfProg, item);

            // and it's selectedbecause the expectation is for func to be called when user
            // willingly adds a program
            cbxPrograms.SelectedIndex = NumberOfProg - 1;
        }

        private void AddProgramItemToMenu(object item)
        {
            AddProgramItemToMenu(item, false);

        }

        /// <summary>
        /// Returns the trailing run of digits and dots, for example "7.0" from "Tool 7.0". A name
        /// ending in another character gives an empty string, and a name made only of digits and
        /// dots is returned whole.
        /// </summary>
        private string GetApplicationVersion(string fileName)
        {
            int i;

            for (i = fileName.Length - 1; i >= 0; i--)
            {
                if( '0' <= fileName[i] && fileName[i]<= '9' || fileName[i] == '.')
                    continue;
                break;
            }
            return fileName.Substring(i+1);
        }
        
        /// <summary>
        /// Only the disk scan is used here, and its result may be null.
        /// </summary>
        private ApplicationItem[] GetKnownApplications()
        {
            return GetKnownApplicationsFromDisk();
        }

        /// <summary>
        /// Builds the list from installed-application records whose lowercase name contains
        /// KeywordAdobe and one of knownKeywords, treating each record's FileName as an install
        /// folder. A record whose folder matches one already kept for the same keyword is skipped.
        /// </summary>
        private ApplicationItem[] GetKnownApplicationsFromRegistry()
        {
            // installed programs
            int j;
            int appCount  =0;

            // One bucket per program pattern, each created on first use. Only the first
            // knownKeywords.Length buckets can ever be filled.
            ArrayList[] appListByType = new ArrayList[knownPrograms.Length];
            ApplicationItem[] arrayToReturn;
     
            // searching the elts
            ApplicationItem[] installedAppList = RegistryAccess.GetInstalledApplications();
                       
            foreach(ApplicationItem item in installedAppList)
            {
                // correct name use old, coorect filename use new
                if( item.ApplicationName != null )
                {
					string cur = item.ApplicationName.ToLower();
                    // check if corresponding to an Adobe item
                    if (cur.IndexOf(KeywordAdobe) >= 0)
                    {
                        // iterate through known arrays
                        for(j=0; j<knownKeywords.Length; j++)
                        {
                            // check againt known keyword
                            if (cur.IndexOf(knownKeywords[j]) >= 0)
                            {
                                // make sure not a uninstaller
                                if (item.FileName != null && item.FileName.Length >= 4)
                                {

                                    // find actual proggie
                                    // use *.exe in the folder
                                    string folder = item.FileName;
                                    // FileName is replaced by the first executable matching the
                                    // keyword's pattern. If none matches, the folder path stays as
                                    // the file name.
                                    DirectoryInfo dirInfo = new DirectoryInfo(folder);
                                    FileInfo[] exeName = dirInfo.GetFiles(knownPrograms[j]);

                                    if (exeName != null && exeName.Length > 0)
                                    {
                                        // change folder to exe name
                                        item.FileName = exeName[0].FullName;
                                    }


                                    bool isNewFolder = true;
                                    // check if already added
                                    if (appListByType[j] == null)
                                    {
                                        // create and set first value;
                                        appListByType[j] = new ArrayList();
                                    }
                                    else
                                    {
                                        foreach (ApplicationItem addedItem in appListByType[j])
                                        {
                                            // The duplicate check compares a kept item's folder
                                            // plus a trailing backslash with the record's folder
                                            // string exactly as stored.
                                            if (Path.GetDirectoryName(addedItem.FileName) + "\\" == folder)
                                            {
                                                isNewFolder = false;
                                                break;
                                            }
                                        }
                                    }
                                    if (isNewFolder)
                                    {
                                        appListByType[j].Add(item);
                                        appCount++;
                                    }
                                    // Stops at the first matching keyword, so each record lands in
                                    // one bucket at most.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
			// Filled from the end: buckets are read in keyword order but written at decreasing
			// indices, so the first bucket's items end up last. Example: with A in bucket 0 and B
			// in bucket 2 the result is [B, A].
			arrayToReturn = new ApplicationItem[appCount];

            // now add them to a common list, sorted by type
			foreach(ArrayList curList in appListByType)
            {
                if (curList != null)
                {
                    foreach(ApplicationItem item in curList)
                    {                                
                        arrayToReturn[--appCount] = item;
                    }
                }
            }
            return arrayToReturn;
        }

        /// <summary>
        /// For each folder pattern under exePath's vendor folder, takes the first executable
        /// matching the paired program pattern. Returns null when the vendor folder is missing, and
        /// an empty array when it exists but nothing matches. The patterns overlap, so one folder
        /// can be reached twice; the full-path check keeps one item per executable.
        /// </summary>
        private ApplicationItem[] GetKnownApplicationsFromDisk(string exePath)
        {
            // first check existence of path containing some particular folders (Adobe)
            string adobePath = Path.Combine(exePath, ParenAppPath);

            if (!Directory.Exists(adobePath))
            {
                return null;
            }

            ArrayList list = new ArrayList();

            for (int i = 0; i < knownProgramsPaths.Length; i++)
            {
                string curPath = knownProgramsPaths[i];
                string curProg = knownPrograms[i];

                string[] dirs = Directory.GetDirectories(adobePath, curPath);

                if (dirs != null && dirs.Length > 0)
                {
                    foreach (string curDir in dirs)
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(curDir);
                        FileInfo[] exeName = dirInfo.GetFiles(curProg);

                        if (exeName != null && exeName.Length > 0)
                        {
                            // avoid passing items twice: if app exe already in the list ignore
                            bool isNewApp = true;
                            string appFileName = exeName[0].FullName;

                            foreach (ApplicationItem storedAppItem in list)
                            {
                                if (storedAppItem.FileName == appFileName)
                                {
                                    isNewApp = false;
                                    break;
                                }
                            }
                            if (isNewApp)
                            {
                                // now all is created, hook up
                                ApplicationItem newElem = new ApplicationItem(appFileName, Path.GetFileName(curDir));
                                // The display name is the matched folder's own name.
                                list.Add(newElem);
                            }
                        }
                    }
                }
            }
            return (ApplicationItem[])list.ToArray(typeof(ApplicationItem));
        }

        /// <summary>
        /// On a 64-bit machine the ProgramFilesPathFor64Bits folder is tried first, and its result
        /// wins if it has any items. Otherwise the process's Program Files folder is scanned, and
        /// that result may be null.
        /// </summary>
        private ApplicationItem[] GetKnownApplicationsFromDisk()
        {
            ApplicationItem[] arrayToReturn = null;
            // try first: check whether 64 bits: if so, try to find in program files x86

            if (RegistryAccess.IsMachine64Bits)
            {
                arrayToReturn = GetKnownApplicationsFromDisk(RegistryAccess.ProgramFilesPathFor64Bits);

                if (arrayToReturn != null && arrayToReturn.Length > 0)
                {
                    return arrayToReturn;
                }
            }

            // if not try the standard program dir
            arrayToReturn = GetKnownApplicationsFromDisk(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles));

            return arrayToReturn;
        }

        /// <summary>
        /// Writes the program entries in combo order as file-name pairs joined by
        /// ProgramListSeparator; the two trailing items are never stored. A non-ApplicationItem at
        /// index 0 is written with DefaultViewerKey, so OnLoad turns it back into the localized
        /// default item.
        /// </summary>
        private void SaveProgramsList()
        {
            if (cbxPrograms.Items.Count > 0)
            {
                // obtain list from menu item: "path<ext>name"
                string[] PairList = new string[NumberOfProg];

                // An entry that is neither an ApplicationItem nor at index 0 stays null and is
                // joined as an empty segment. OnLoad treats an empty segment as malformed.
                for(int i=0; i<NumberOfProg; i++)
                {
                    ApplicationItem item = cbxPrograms.Items[i] as ApplicationItem;
                    if (item != null)
                    {
                        // item is app, combine path and name
                        PairList[i] = String.Format("{0}{1}{2}", item.FileName, ProgramPairSeparator, item.ApplicationName);
                    }
                    else if (i == 0)
                    {
                        // is default program, name and id
                        PairList[i] = String.Format("{0}{1}{2}", DefaultViewerKey, ProgramPairSeparator, "Default Viewer");
                    }
                }

                RegistryAccess.ExportProgramsListString = String.Join(ProgramListSeparator, PairList);
            }
        }

        // function caller as add program also used from caller
        private void AddProgram()
        {
            dlgOpenFile.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            dlgOpenFile.Filter = "Programs Files (*.exe)|*.exe";

            // Either outcome moves the selection off the browse item, so the handler runs again
            // but does not reopen the dialog.
            if (dlgOpenFile.ShowDialog() == DialogResult.OK)
            {
                // The display name comes from the executable's folder, for example "Tool" for
                // "C:\Apps\Tool\run.exe".
                ApplicationItem item = 
                    new ApplicationItem(dlgOpenFile.FileName, Path.GetFileName(Path.GetDirectoryName(dlgOpenFile.FileName)));
                // Selecting the new item re-enters ListSelectedIndexChanged, which stores its
                // index before the list is saved.
                AddProgramItemToMenu(item, true);
				SaveProgramsList();
            }
            else
            {
                // Cancelled: the program chosen before is selected again.
                cbxPrograms.SelectedIndex = RegistryAccess.ExportProgramsIndex;
            }
        }


		/// <summary>
		/// The designer container is released only on an explicit Dispose, not on the finalizer
		/// path.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ExportControl));
            this.chkOpenWith = new System.Windows.Forms.CheckBox();
            this.cbxPrograms = new System.Windows.Forms.ComboBox();
            this.dlgOpenFile = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // chkOpenWith
            // 
            resources.ApplyResources(this.chkOpenWith, "chkOpenWith");
            this.chkOpenWith.Name = "chkOpenWith";
            // 
            // cbxPrograms
            // 
            this.cbxPrograms.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            resources.ApplyResources(this.cbxPrograms, "cbxPrograms");
            this.cbxPrograms.Items.AddRange(new object[] {
            resources.GetString("cbxPrograms.Items"),
            resources.GetString("cbxPrograms.Items1")});
            this.cbxPrograms.Name = "cbxPrograms";
            // 
            // ExportControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.cbxPrograms);
            this.Controls.Add(this.chkOpenWith);
            this.Name = "ExportControl";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
		#endregion
		    
        /// <summary>
        /// The program list is usable only while the open-with checkbox is checked.
        /// </summary>
        private void SetEnability()
        {
            cbxPrograms.Enabled = chkOpenWith.Checked;
        }

        /// <summary>
        /// The first trailing item just returns the selection to index 0, which re-enters this
        /// handler and stores 0. A program index is stored in the registry. Choosing the last item
        /// opens the file dialog, which changes the selection again before the dialog call returns.
        /// </summary>
        private void ListSelectedIndexChanged(object sender, EventArgs e)
        {
            // add browse item selected, start dlg to add program

            if (cbxPrograms.SelectedIndex == NumberOfProg)
            {
                // reselect the default application
                cbxPrograms.SelectedIndex = 0;
            }
            else
            {
                // save selection index
                if (cbxPrograms.SelectedIndex < NumberOfProg)
                {
                    RegistryAccess.ExportProgramsIndex = cbxPrograms.SelectedIndex;
                }
                
                // add program for browse item
                if (cbxPrograms.SelectedIndex == (cbxPrograms.Items.Count - 1))
                {
                    AddProgram();
                }

                cbxPrograms.SelectAll();
            }
        }

        private void OpenWithCheckedChanged(object sender, EventArgs e)
        {
            // Stored on every toggle, and the combo's enabled state follows it.
            RegistryAccess.ExportEnabled = chkOpenWith.Checked;
            SetEnability();
        }
	}

}
