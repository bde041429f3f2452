using System;
using System.Windows.Forms;
using System.Drawing;

using Quarevel.Misc;
using Quarevel.Utils;
using System.Drawing.Drawing2D;

namespace ZaltaNix
{
    #region MainMenuRendererLight
    /// <summary>
    /// Colours menu text for the light theme and leaves backgrounds to the professional renderer.
    /// </summary>
    public class MainMenuRendererLight : ToolStripProfessionalRenderer
    {
        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            if (!e.Item.Enabled)
            {
                // Enabled is switched on only while the base renderer draws, so the text comes out
                // in ForeColor rather than the base disabled styling. It is switched back off
                // afterwards so the item stays disabled.
                e.Item.Enabled = true;
                e.Item.ForeColor = QuarevelConstants.ColorForeDarkDisabled;
                base.OnRenderItemText(e);
                e.Item.Enabled = false;
            }
            else
            {
                // Light text is kept only for unselected top-level items under the dark skin.
                // Drop-down and selected items sit on light backgrounds.
                e.Item.ForeColor = e.Item.IsOnDropDown || RegistryAccess.UseLightUISkin || e.Item.Selected ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight;
                base.OnRenderItemText(e);
            }
        }

        private void RenderMainItem(ToolStripItemRenderEventArgs e)
        {
        }
    }
    #endregion MainMenuRendererLight

    #region MainMenuRendererDark
    public class MainMenuRendererDark : KMenuStripRenderer
    {
        protected override void OnRenderItemText(ToolStripItemTextRenderEventArgs e)
        {
            if (!e.Item.Enabled)
            {
                e.Item.Enabled = true;
                e.Item.ForeColor = QuarevelConstants.ColorForeDarkDisabled;
                base.OnRenderItemText(e);
                e.Item.Enabled = false;
            }
            else
            {
                e.Item.ForeColor = e.Item.IsOnDropDown || RegistryAccess.UseLightUISkin || e.Item.Selected ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight;

                // Top-level items are drawn here, centred across the full item width. Every '&' is
                // removed so no mnemonic marker appears.
                if (!e.Item.IsOnDropDown)
                {
                    Graphics g = e.Graphics;
                    SizeF size = g.MeasureString(e.Text, e.TextFont);
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Center;
                    format.FormatFlags = StringFormatFlags.NoWrap;
                    Rectangle itemRect = new Rectangle(0, 0, e.Item.Width, e.Item.Height);
                    // Vertical centring, for example item height 24 and text height 15 gives a top
                    // offset of 4.
                    Rectangle stringDrawingRect = new Rectangle(itemRect.X, itemRect.Y + (int)(itemRect.Height - size.Height) / 2, itemRect.Width, itemRect.Height);
                    Color color = RegistryAccess.UseLightUISkin ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight3;
                    if (!e.Item.Enabled)
                        color = Color.Gray;
                    g.DrawString(e.Text.Replace("&", ""), e.TextFont, new SolidBrush(color), stringDrawingRect, format);
                }
                else
                    base.OnRenderItemText(e);
            }
        }

        protected override void OnRenderArrow(ToolStripArrowRenderEventArgs e)
        {
            e.ArrowColor = Color.White;
            base.OnRenderArrow(e);
        }

        /// <summary>
        /// Left empty so top-level items get no skinned button image under this renderer.
        /// </summary>
        protected override void RenderMainItem(ToolStripItemRenderEventArgs e)
        {
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            base.OnRenderMenuItemBackground(e);

            if (!e.Item.Visible)
                return;

            SliceImages();

            // Unlike the base class, selected top-level items also get the highlight here.
            if (e.Item.Selected)
            {
                RenderSelectedItem(e);
            }
            else if (!e.Item.IsOnDropDown)
            {
                RenderMainItem(e);
            }
            else
            {
                if (e.Item.Enabled)
                    e.Item.ForeColor = RegistryAccess.UseLightUISkin ? QuarevelConstants.ColorForeDark : QuarevelConstants.ColorForeLight3;
            }
        }
    }
    #endregion MainMenuRendererDark
}
