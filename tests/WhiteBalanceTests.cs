/*
 * Checks three things: that a neutral white balance clears an entry's temperatures, that the EV
 * spacing strings in the PhotosListView resources parse to strictly increasing steps, and how the
 * two custom grid columns paint a thumbnail and format EV values. The grid test binds a DataTable,
 * shows it on a form and reads pixels through SkinnedControlTests.Draw.
 */
using System;
using System.Data;
using System.Drawing;
using System.Resources;
using System.Windows.Forms;
using Quarevel.Imaging.Processing.Settings;
using Quarevel.Utils;
using Xunit;
using ZaltaNix;

public class WhiteBalanceTests
{
    [Fact]
    public void OnlyATemperatureWhiteBalanceKeepsATemperature()
    {
        WhiteBalanceInfos infos = new WhiteBalanceInfos();
        infos.Add(-2f);
        // The panel passes a choice's own number (-1 for neutral) as the temperature.
        infos.ApplyWhiteBalance(EWhiteBalance.Neutral, -1, true, true, true);
        // Both the temperature and the adjusted temperature end at 0, not at the -1 that was
        // passed in.
        Assert.Equal(0, infos[0].Temperature);
        Assert.Equal(0, infos[0].AdjustedTemperature);
    }

    [Fact]
    public void SpacingEntriesAreIncreasingEVSteps()
    {
        // The resources are read from the assembly that defines the EV column.
        ResourceManager resources = new ResourceManager("ZaltaNix.PhotosListView", typeof(DataGridViewEVFieldColumn).Assembly);
        // The first spacing entry parses to a third of an EV, compared to three decimal places.
        Assert.Equal(1f / 3f, MiscUtils.DetermineValueEV(resources.GetString("cbxSpacing.Items1")), 3);
        // In a mixed fraction the sign applies to the whole value, so "-1 1/2 EV" becomes -1.5.
        Assert.Equal(-1.5f, MiscUtils.DetermineValueEV("-1 1/2 EV"), 3);
        float last = 0;
        // Starting from 0, all 16 entries must be positive and strictly increasing.
        for (int i = 1; i <= 16; i++)
        {
            float step = MiscUtils.DetermineValueEV(resources.GetString("cbxSpacing.Items" + i));
            Assert.True(step > last, resources.GetString("cbxSpacing.Items" + i));
            last = step;
        }
    }

    [Fact]
    public void GridColumnsShowThumbnailsAndRoundedEVs()
    {
        DataTable table = new DataTable();
        table.Columns.Add("Image", typeof(Bitmap));
        table.Columns.Add("EV", typeof(EVField));
        Bitmap thumbnail = new Bitmap(60, 40);
        using (Graphics g = Graphics.FromImage(thumbnail))
            g.Clear(Color.Red);
        table.Rows.Add(thumbnail, new EVField(1.45f));
        // The second row has no thumbnail.
        table.Rows.Add(DBNull.Value, new EVField(-0.3f));

        DataGridViewPreviewImageColumn images = new DataGridViewPreviewImageColumn(50, 10) { CenterVertically = true, DataPropertyName = "Image", Width = 100 };
        DataGridViewEVFieldColumn evs = new DataGridViewEVFieldColumn { DataPropertyName = "EV" };
        DataGridView grid = new DataGridView { Dock = DockStyle.Fill, AutoGenerateColumns = false, RowHeadersVisible = false, AllowUserToAddRows = false };
        grid.Columns.Add(images);
        grid.Columns.Add(evs);
        grid.DataSource = table;
        using (Form form = new Form())
        {
            form.Controls.Add(grid);
            form.Show();
            Application.DoEvents();
            // Rows at the column's minimum height give the 60 px cell the check below assumes.
            grid.Rows[0].Height = grid.Rows[1].Height = images.MinimumHeight;
            // Clearing the selection keeps the selection colour out of the pixels that are read.
            grid.ClearSelection();

            // The 60x40 thumbnail is scaled to 75x50 and centred in the 100x60 cell.
            Rectangle cell = grid.GetCellDisplayRectangle(0, 0, false);
            using (Bitmap shot = SkinnedControlTests.Draw(grid))
            {
                // Scaling 60x40 by 1.25 gives 75x50, placed from (100 - 75) / 2 = 12.5 across and
                // (60 - 50) / 2 = 5 down. So (14, 7) is red, and (10, 3) lies outside the image.
                Assert.Equal(Color.Red.ToArgb(), shot.GetPixel(cell.Left + 14, cell.Top + 7).ToArgb());
                Assert.NotEqual(Color.Red.ToArgb(), shot.GetPixel(cell.Left + 10, cell.Top + 3).ToArgb());
            }

            // Values are shown signed with two decimals: 1.45 becomes +1.50 and -0.3 becomes
            // -0.33.
            Assert.Equal("+1.50", grid.Rows[0].Cells[1].FormattedValue);
            Assert.Equal("-0.33", grid.Rows[1].Cells[1].FormattedValue);
        }
    }
}
