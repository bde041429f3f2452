/*
 * Lets the user pick a white-balance mode, plus a value in temperature mode, then applies it
 * through a WhiteBalanceInfos collection and lists one grid row per entry. The collection given to
 * SetWhiteBalances is shared by the apply button, the table refresh and the WhiteBalances getter.
 * A refresh that adds rows also sets HasCustomWhiteBalance, which gates that getter. The grid's
 * own scroll bars are off; a separate bar appears beside it only when more rows exist than fit,
 * and it is kept in step with the mouse wheel and with its own Scroll event.
 */
using System;
using System.Windows.Forms;
using Quarevel.Imaging.Processing.Settings;
using Quarevel.Misc;
using Quarevel.Utils;

namespace ZaltaNix
{
  public partial class WhiteBalanceExposuresControl : UserControl
  {
    /// <summary>
    /// Captured from the designer size before any scroll bar narrows the grid, so hiding the bar
    /// can restore the full width.
    /// </summary>
    private int defaultSettingsGridWidth;
    /// <summary>
    /// HandleButtonApplyClick reads this directly, so SetWhiteBalances must be called before the
    /// apply button is used.
    /// </summary>
    private WhiteBalanceInfos balances;

    public WhiteBalanceInfos WhiteBalances
    {
      get
      {
        // Null until RefreshWhiteBalanceTable has filled the grid at least once, unless a caller
        // sets HasCustomWhiteBalance itself.
        if (HasCustomWhiteBalance)
          return this.balances;
        return null;
      }
    }
    public bool HasCustomWhiteBalance { get; set; }
    private EWhiteBalance CurrentBalance
    {
      get
      {
        // The combo is filled from WhiteBalanceTexts and its index is used unchanged on
        // WhiteBalanceValues, so both arrays must share one order; with nothing selected the first
        // value is used.
        if (cbxWhiteBalance.SelectedIndex >= 0)
          return WhiteBalanceHelper.WhiteBalanceValues[cbxWhiteBalance.SelectedIndex];
        return WhiteBalanceHelper.WhiteBalanceValues[0];
      }

      set
      {
        // A value not found in the array leaves the selection as it was.
        for (int i = 0; i < WhiteBalanceHelper.WhiteBalanceValues.Length; ++i)
        {
          if (WhiteBalanceHelper.WhiteBalanceValues[i] == value)
          {
            cbxWhiteBalance.SelectedIndex = i;
            return;
          }
        }
      }
    }
    /// <summary>
    /// Returns a sentinel rather than a temperature: 0 for Automatic, -1 for Neutral, -3 when the
    /// text is not a number an int holds (an empty box included). ValidatingTemperature relies on
    /// these three values.
    /// </summary>
    private int Temperature
    {
      get
      {
        int temperature = 0;
        EWhiteBalance wb = CurrentBalance;

        // For Automatic and Neutral the mode decides the result and the box text is not read.
        if (wb == EWhiteBalance.Automatic)
          temperature = 0;
        else if (wb == EWhiteBalance.Neutral)
          temperature = -1;
        else
        {
          try
          {
            temperature = int.Parse(txtTemperature.Text);
          }
          catch (FormatException)
          {
            temperature = -3;
          }
          catch (OverflowException)
          {
            temperature = -3;
          }
        }

        return temperature;
      }
      set
      {
        // Zero and negative values clear the box instead of showing a sentinel.
        if (value > 0)
          txtTemperature.Text = value.ToString();
        else
          txtTemperature.Text = "";
      }
    }

    public WhiteBalanceExposuresControl()
    {
      InitializeComponent();

      // Read after InitializeComponent so the designer layout and resources are already applied.
      defaultSettingsGridWidth = dgvPerExposureWB.Width;

      cbxAppliesTo.SelectedIndex = 0;

      cbxWhiteBalance.Items.AddRange(WhiteBalanceHelper.WhiteBalanceTexts);
      // Set before the handler is attached, so the initial choice does not run
      // WhiteBalanceSelectedIndexChanged and the box keeps its designer state.
      cbxWhiteBalance.SelectedIndex = 0;
      cbxWhiteBalance.SelectedIndexChanged += WhiteBalanceSelectedIndexChanged;

      btnSetWB.Click += HandleButtonApplyClick;

      txtTemperature.Validating += ValidatingTemperature;

      dgvPerExposureWB.ScrollBars = ScrollBars.None;
      dgvPerExposureWB.MouseWheel += OnSettingsListMouseWheel;
      dgvPerExposureWB.ColumnHeadersDefaultCellStyle.BackColor = QuarevelConstants.ColorBackPanelLight;
      dgvPerExposureWB.ColumnHeadersDefaultCellStyle.ForeColor = QuarevelConstants.ColorForeDark;
      dgvPerExposureWB.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
      dgvPerExposureWB.EnableHeadersVisualStyles = false;
      // 23 pixels at the base DPI scaled by the horizontal ratio; a ratio of 1.5 gives (int)34.5 =
      // 34.
      dgvPerExposureWB.ColumnHeadersHeight = (int)(23 * GraphicsUtils.DpiRatioX);
    }

    private void ValidatingTemperature(object sender, System.ComponentModel.CancelEventArgs e)
    {
      // Values from 1 to 1999 and above 50000 are clamped with a message; 0, -1 and 2000 to 50000
      // pass silently; only -3 (unparsable) cancels, which keeps focus in the box.
      int temp = Temperature;

      if (temp > 0 && temp < 2000)
      {
        // Clamp to the lowest allowed temperature.
        Temperature = 2000;
        // The limit is passed first and the typed value second, so 1500 is reported against 2000.
        MessageBox.Show(string.Format(LocalText.TextWhiteBalanceTempTooLow, 2000, temp));
      }
      else if (temp > 50000)
      {
        // Clamp to the highest allowed temperature.
        Temperature = 50000;
        MessageBox.Show(string.Format(LocalText.TextWhiteBalanceTempTooHigh, 50000, temp));
      }
      else if (temp < -2)
      {
        MessageBox.Show(string.Format(LocalText.TextWhiteBalanceTempCantParse, 2000, 50000));
        e.Cancel = true;
      }
    }

    private void HandleButtonApplyClick(object sender, EventArgs e)
    {
      // Index 0 sets the per-exposure and adjusted values and marks rows, index 1 sets only the
      // per-exposure value, and index 2 sets only the adjusted value and marks rows; markRow
      // equals setAsAdjusted in every case.
      bool setAsPerExposure = cbxAppliesTo.SelectedIndex == 0 || cbxAppliesTo.SelectedIndex == 1;
      bool setAsAdjusted = cbxAppliesTo.SelectedIndex == 0 || cbxAppliesTo.SelectedIndex == 2;
      bool markRow = cbxAppliesTo.SelectedIndex == 0 || cbxAppliesTo.SelectedIndex == 2;

      // Delegate all the work to whitebalance container class.
      balances.ApplyWhiteBalance(WhiteBalanceHelper.WhiteBalanceValues[cbxWhiteBalance.SelectedIndex], Temperature,
        setAsPerExposure, setAsAdjusted, markRow);

      // Rebuilds the grid from balances so it shows what ApplyWhiteBalance changed.
      RefreshWhiteBalanceTable();
    }

    public void RefreshWhiteBalanceTable()
    {
      // A missing or empty collection leaves the existing rows and HasCustomWhiteBalance as they
      // were.
      if (this.balances == null || this.balances.Count < 1)
        return;
      // Cleared first so rows are replaced, whereas AddRow appends.
      this.dgvPerExposureWB.Rows.Clear();
      for (int i = 0; i < this.balances.Count; ++i)
      {
        this.dgvPerExposureWB.Rows.Add(balances[i].GetAsDataRow());
      }
      UpdateScrollbarVisibility();
      HasCustomWhiteBalance = true;
    }
    public void SetWhiteBalances(WhiteBalanceInfos wbInfos)
    {
      this.balances = wbInfos;
      RefreshWhiteBalanceTable();
    }

    private void OnSettingsListMouseWheel(object sender, MouseEventArgs e)
    {
      // Moves one row per wheel event whatever the size of Delta, stopping at the first and at the
      // last row.
      if (e.Delta > 0 && dgvPerExposureWB.FirstDisplayedScrollingRowIndex > 0)
        dgvPerExposureWB.FirstDisplayedScrollingRowIndex--;
      else if (e.Delta < 0 && dgvPerExposureWB.FirstDisplayedScrollingRowIndex < dgvPerExposureWB.Rows.Count - 1)
        dgvPerExposureWB.FirstDisplayedScrollingRowIndex++;

      // Copies the grid position to the bar so the thumb follows the wheel.
      scrollVertical.Value = dgvPerExposureWB.FirstDisplayedScrollingRowIndex;
    }
    private void ScrollbarScrollValueChanged(object sender, ScrollEventArgs e)
    {
      // While the bar is hidden its value is ignored.
      if (scrollVertical.Visible)
        dgvPerExposureWB.FirstDisplayedScrollingRowIndex = scrollVertical.Value;
    }

    private void WhiteBalanceSelectedIndexChanged(object sender, EventArgs e)
    {
      EWhiteBalance selectedWBType = CurrentBalance;
      if (selectedWBType == EWhiteBalance.Temperature)
      {
        // Temperature mode restarts at 6500 each time it is selected, replacing whatever was
        // typed.
        txtTemperature.Text = "6500";
        txtTemperature.IsEnabled = true;
      }
      else
      {
        // Any other mode writes its enum value through the Temperature setter, which clears the
        // box unless that value is positive.
        Temperature = (int)selectedWBType;
        txtTemperature.IsEnabled = false;
      }
    }

    public void AddRow(object[] row)
    {
      dgvPerExposureWB.Rows.Add(row);
      UpdateScrollbarVisibility();
    }

    public void SetDarkBackgroundScheme()
    {
      dgvPerExposureWB.BackgroundColor = dgvPerExposureWB.DefaultCellStyle.BackColor = QuarevelConstants.ColorBackDark;
      dgvPerExposureWB.ColumnHeadersDefaultCellStyle.BackColor = QuarevelConstants.ColorBackTextBoxDark;
      dgvPerExposureWB.ColumnHeadersDefaultCellStyle.ForeColor = QuarevelConstants.ColorForeLight3;
      btnSetWB.CleanupSkinImages();
    }

    protected override void OnLoad(EventArgs e)
    {
      base.OnLoad(e);
      scrollVertical.Value = 0;
      UpdateScrollbarVisibility();
    }

    private void UpdateScrollbarVisibility()
    {
      // DisplayedRowCount(false) counts only fully visible rows, so a partly shown last row also
      // brings up the bar.
      if (dgvPerExposureWB.Rows.Count > dgvPerExposureWB.DisplayedRowCount(false))
      {
        if (!scrollVertical.Visible)
        {
          // The grid narrows only on the change from hidden to visible, so repeated calls don't
          // shrink it again, and the bar fills the freed strip on the right.
          dgvPerExposureWB.Width = defaultSettingsGridWidth - scrollVertical.Width;
          scrollVertical.Left = dgvPerExposureWB.Right;
          scrollVertical.Top = dgvPerExposureWB.Top;
          scrollVertical.Height = dgvPerExposureWB.Height;
          scrollVertical.Visible = true;
        }

        // Maximum is the row count and LargeChange is the number of rows on screen: 20 rows with 8
        // shown give Maximum 20 and LargeChange 8.
        scrollVertical.Maximum = dgvPerExposureWB.Rows.Count;
        scrollVertical.LargeChange = dgvPerExposureWB.DisplayedRowCount(false);
      }
      else
      {
        if (scrollVertical.Visible)
          dgvPerExposureWB.Width = defaultSettingsGridWidth;
        scrollVertical.Visible = false;
        scrollVertical.Maximum = 1;
        scrollVertical.LargeChange = 1;
      }
    }
  }
}
