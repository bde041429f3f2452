using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Quarevel.Misc;
using Quarevel.Utils;
using Quarevel.Imaging;

namespace ZaltaNix
{
	/// <summary>
	/// Description résumée de SaveSettingsControl.
	/// </summary>
	public class SaveSettingsControl : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.CheckBox chkSaveSettings;
		/// <summary>
		/// Variable nécessaire au concepteur.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SaveSettingsControl()
		{
			InitializeComponent();

			// CheckedChanged is already wired, so this raises the handler, which writes the same
			// value back to the registry.
			chkSaveSettings.Checked = RegistryAccess.SaveSettingsWithImage;
		}

		/// <summary> 
		/// Nettoyage des ressources utilisées.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Code généré par le Concepteur de composants
		/// <summary>
		/// Méthode requise pour la prise en charge du concepteur - ne modifiez pas
		/// le contenu de cette méthode avec l'éditeur de code.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SaveSettingsControl));
            this.chkSaveSettings = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // chkSaveSettings
            // 
            resources.ApplyResources(this.chkSaveSettings, "chkSaveSettings");
            this.chkSaveSettings.Name = "chkSaveSettings";
            this.chkSaveSettings.CheckedChanged += new System.EventHandler(this.SaveSettingsCheckedChanged);
            // 
            // SaveSettingsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.chkSaveSettings);
            this.Name = "SaveSettingsControl";
            this.ResumeLayout(false);

		}
		#endregion

		private void SaveSettingsCheckedChanged(object sender, System.EventArgs e)
		{
			// Every toggle is stored immediately, and the preference is shared by all instances.
			RegistryAccess.SaveSettingsWithImage = chkSaveSettings.Checked;
		}
	}
}
