using Quarevel.Misc;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZaltaNix
{
  partial class WhiteBalanceExposuresControl
  {
    /// <summary> 
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary> 
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary> 
    /// Required method for Designer support - do not modify 
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(WhiteBalanceExposuresControl));
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
      this.lblApplyTo = new System.Windows.Forms.Label();
      this.dgvPerExposureWB = new System.Windows.Forms.DataGridView();
      this.colPhotoEV = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.colWB = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.colTemperature = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.lblApplyWB = new System.Windows.Forms.Label();
      this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.txtTemperature = new ZaltaNix.DisablableTextBox();
      this.cbxWhiteBalance = new ZaltaNix.KComboBox();
      this.btnSetWB = new ZaltaNix.KButton();
      this.cbxAppliesTo = new ZaltaNix.KComboBox();
      this.scrollVertical = new ZaltaNix.KScrollBar();
      ((System.ComponentModel.ISupportInitialize)(this.dgvPerExposureWB)).BeginInit();
      this.SuspendLayout();
      // 
      // lblApplyTo
      // 
      resources.ApplyResources(this.lblApplyTo, "lblApplyTo");
      this.lblApplyTo.Name = "lblApplyTo";
      // 
      // dgvPerExposureWB
      // 
      this.dgvPerExposureWB.AllowUserToAddRows = false;
      this.dgvPerExposureWB.AllowUserToDeleteRows = false;
      this.dgvPerExposureWB.AllowUserToResizeColumns = false;
      this.dgvPerExposureWB.AllowUserToResizeRows = false;
      this.dgvPerExposureWB.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
      this.dgvPerExposureWB.BackgroundColor = System.Drawing.Color.White;
      this.dgvPerExposureWB.BorderStyle = System.Windows.Forms.BorderStyle.None;
      dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
      dataGridViewCellStyle1.Font = new System.Drawing.Font("Tahoma", 7.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
      dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
      dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
      this.dgvPerExposureWB.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
      this.dgvPerExposureWB.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
      this.dgvPerExposureWB.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colPhotoEV,
            this.colWB,
            this.colTemperature});
      dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
      dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
      dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
      this.dgvPerExposureWB.DefaultCellStyle = dataGridViewCellStyle2;
      this.dgvPerExposureWB.EnableHeadersVisualStyles = false;
      resources.ApplyResources(this.dgvPerExposureWB, "dgvPerExposureWB");
      this.dgvPerExposureWB.MultiSelect = false;
      this.dgvPerExposureWB.Name = "dgvPerExposureWB";
      this.dgvPerExposureWB.ReadOnly = true;
      dataGridViewCellStyle3.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle3.BackColor = System.Drawing.SystemColors.Control;
      dataGridViewCellStyle3.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      dataGridViewCellStyle3.ForeColor = System.Drawing.SystemColors.WindowText;
      dataGridViewCellStyle3.SelectionBackColor = System.Drawing.SystemColors.Highlight;
      dataGridViewCellStyle3.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle3.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
      this.dgvPerExposureWB.RowHeadersDefaultCellStyle = dataGridViewCellStyle3;
      this.dgvPerExposureWB.RowHeadersVisible = false;
      this.dgvPerExposureWB.RowTemplate.ReadOnly = true;
      // 
      // colPhotoEV
      // 
      this.colPhotoEV.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      this.colPhotoEV.FillWeight = 59F;
      resources.ApplyResources(this.colPhotoEV, "colPhotoEV");
      this.colPhotoEV.Name = "colPhotoEV";
      this.colPhotoEV.ReadOnly = true;
      this.colPhotoEV.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
      // 
      // colWB
      // 
      this.colWB.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      resources.ApplyResources(this.colWB, "colWB");
      this.colWB.Name = "colWB";
      this.colWB.ReadOnly = true;
      this.colWB.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
      // 
      // colTemperature
      // 
      this.colTemperature.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
      resources.ApplyResources(this.colTemperature, "colTemperature");
      this.colTemperature.Name = "colTemperature";
      this.colTemperature.ReadOnly = true;
      this.colTemperature.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
      // 
      // lblApplyWB
      // 
      resources.ApplyResources(this.lblApplyWB, "lblApplyWB");
      this.lblApplyWB.Name = "lblApplyWB";
      // 
      // dataGridViewTextBoxColumn1
      // 
      this.dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
      this.dataGridViewTextBoxColumn1.FillWeight = 59F;
      resources.ApplyResources(this.dataGridViewTextBoxColumn1, "dataGridViewTextBoxColumn1");
      this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
      this.dataGridViewTextBoxColumn1.ReadOnly = true;
      // 
      // dataGridViewTextBoxColumn2
      // 
      this.dataGridViewTextBoxColumn2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
      resources.ApplyResources(this.dataGridViewTextBoxColumn2, "dataGridViewTextBoxColumn2");
      this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
      this.dataGridViewTextBoxColumn2.ReadOnly = true;
      // 
      // dataGridViewTextBoxColumn3
      // 
      this.dataGridViewTextBoxColumn3.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.ColumnHeader;
      resources.ApplyResources(this.dataGridViewTextBoxColumn3, "dataGridViewTextBoxColumn3");
      this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
      this.dataGridViewTextBoxColumn3.ReadOnly = true;
      // 
      // txtTemperature
      // 
      this.txtTemperature.BackColor = System.Drawing.SystemColors.Window;
      this.txtTemperature.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      resources.ApplyResources(this.txtTemperature, "txtTemperature");
      this.txtTemperature.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(186)))), ((int)(((byte)(186)))), ((int)(((byte)(186)))));
      this.txtTemperature.IsEnabled = false;
      this.txtTemperature.Name = "txtTemperature";
      this.txtTemperature.TextBoxBorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
      // 
      // cbxWhiteBalance
      // 
      this.cbxWhiteBalance.BackColor = System.Drawing.Color.Transparent;
      this.cbxWhiteBalance.ColorScheme = Quarevel.Misc.ECustomControlColorScheme.Default;
      this.cbxWhiteBalance.CustomControlSize = Quarevel.Misc.ECustomControlSize.Normal;
      this.cbxWhiteBalance.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
      this.cbxWhiteBalance.DropDownHeight = 300;
      this.cbxWhiteBalance.DropDownItemHeight = 14;
      this.cbxWhiteBalance.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      resources.ApplyResources(this.cbxWhiteBalance, "cbxWhiteBalance");
      this.cbxWhiteBalance.ItemsCanBeChecked = true;
      this.cbxWhiteBalance.Name = "cbxWhiteBalance";
      // 
      // btnSetWB
      // 
      this.btnSetWB.ColorScheme = Quarevel.Misc.ECustomControlColorScheme.Default;
      this.btnSetWB.ControlType = Quarevel.Misc.ECustomControlType.NormalButton;
      resources.ApplyResources(this.btnSetWB, "btnSetWB");
      this.btnSetWB.Icon = null;
      this.btnSetWB.IsExpanded = false;
      this.btnSetWB.IsFlatButton = false;
      this.btnSetWB.IsPushButton = false;
      this.btnSetWB.IsSelectePushButton = true;
      this.btnSetWB.IsToggleButton = false;
      this.btnSetWB.IsToggled = false;
      this.btnSetWB.Name = "btnSetWB";
      this.btnSetWB.PushButtonFace = null;
      // 
      // cbxAppliesTo
      // 
      this.cbxAppliesTo.BackColor = System.Drawing.Color.Transparent;
      this.cbxAppliesTo.ColorScheme = Quarevel.Misc.ECustomControlColorScheme.Default;
      this.cbxAppliesTo.CustomControlSize = Quarevel.Misc.ECustomControlSize.Normal;
      this.cbxAppliesTo.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
      this.cbxAppliesTo.DropDownHeight = 300;
      this.cbxAppliesTo.DropDownItemHeight = 14;
      this.cbxAppliesTo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
      resources.ApplyResources(this.cbxAppliesTo, "cbxAppliesTo");
      this.cbxAppliesTo.FormattingEnabled = true;
      this.cbxAppliesTo.Items.AddRange(new object[] {
            resources.GetString("cbxAppliesTo.Items"),
            resources.GetString("cbxAppliesTo.Items1"),
            resources.GetString("cbxAppliesTo.Items2")});
      this.cbxAppliesTo.ItemsCanBeChecked = true;
      this.cbxAppliesTo.Name = "cbxAppliesTo";
      // 
      // scrollVertical
      // 
      this.scrollVertical.AllowMouseWheelEvents = true;
      this.scrollVertical.BackColor = System.Drawing.Color.Transparent;
      this.scrollVertical.ChannelColorDisabled = System.Drawing.SystemColors.ControlDark;
      this.scrollVertical.ChannelColorNormal = System.Drawing.SystemColors.ScrollBar;
      this.scrollVertical.ColorScheme = Quarevel.Misc.ECustomControlColorScheme.Default;
      this.scrollVertical.CustomControlSize = Quarevel.Misc.ECustomControlSize.Normal;
      this.scrollVertical.GripEnabled = false;
      this.scrollVertical.IsChannelImageEnabled = true;
      this.scrollVertical.LargeChange = 1;
      resources.ApplyResources(this.scrollVertical, "scrollVertical");
      this.scrollVertical.Name = "scrollVertical";
      this.scrollVertical.PmeSlider = false;
      this.scrollVertical.TabStop = false;
      this.scrollVertical.TrackColor = System.Drawing.SystemColors.Highlight;
      this.scrollVertical.UseFlatSkin = false;
      this.scrollVertical.Scroll += new System.Windows.Forms.ScrollEventHandler(this.ScrollbarScrollValueChanged);
      // 
      // WhiteBalanceExposuresControl
      // 
      resources.ApplyResources(this, "$this");
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.BackColor = System.Drawing.Color.Transparent;
      this.Controls.Add(this.lblApplyWB);
      this.Controls.Add(this.lblApplyTo);
      this.Controls.Add(this.txtTemperature);
      this.Controls.Add(this.cbxWhiteBalance);
      this.Controls.Add(this.dgvPerExposureWB);
      this.Controls.Add(this.btnSetWB);
      this.Controls.Add(this.cbxAppliesTo);
      this.Controls.Add(this.scrollVertical);
      this.Name = "WhiteBalanceExposuresControl";
      ((System.ComponentModel.ISupportInitialize)(this.dgvPerExposureWB)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

    private ZaltaNix.KComboBox cbxAppliesTo;
    private ZaltaNix.KButton btnSetWB;
    private System.Windows.Forms.Label lblApplyTo;
    private System.Windows.Forms.DataGridView dgvPerExposureWB;
    private ZaltaNix.DisablableTextBox txtTemperature;
    private ZaltaNix.KComboBox cbxWhiteBalance;
    private ZaltaNix.KScrollBar scrollVertical;
    private System.Windows.Forms.Label lblApplyWB;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
    private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
    private System.Windows.Forms.DataGridViewTextBoxColumn colPhotoEV;
    private System.Windows.Forms.DataGridViewTextBoxColumn colWB;
    private System.Windows.Forms.DataGridViewTextBoxColumn colTemperature;
  }

}
