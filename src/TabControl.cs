/*
 * A tab control that can hide its tab strip so the pages fill the whole control. Turning HideTabs
 * on forces Multiline on, and DisplayRectangle then gives every pixel to the page. With tabs
 * shown, it reserves room for the strip based on ItemSize, RowCount, Appearance and Alignment.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace PELDEBEX.Deploy.ClientDownload
{
    [ToolboxBitmap(typeof(System.Windows.Forms.TabControl))]
    public class TabControl: System.Windows.Forms.TabControl
    {
        private bool m_HideTabs = false;

        [DefaultValue(false)]
        [RefreshProperties(RefreshProperties.All)]
        public bool HideTabs
        {
            get
            {
                return m_HideTabs;
            }

            set
            {
                if (m_HideTabs == value)
                    return;
                m_HideTabs = value;
                if (value)
                    Multiline = true;
                // UpdateStyles makes the control reapply its styles so the change takes effect.
                UpdateStyles();
            }
        }

        [RefreshProperties(RefreshProperties.All)]
        public new bool Multiline
        {
            get
            {
                // While tabs are hidden this reports true, and the setter ignores false.
                if (HideTabs)
                    return true;
                else
                    return base.Multiline;
            }

            set
            {
                if (HideTabs)
                    base.Multiline = true;
                else
                    base.Multiline = value;
            }
        }

        public override Rectangle DisplayRectangle
        {
            get
            {
                if (HideTabs)
                    return new Rectangle(0, 0, Width, Height);
                else {
                    int tabStripHeight;
                    // Strip thickness is the tab height for top or bottom tabs and the tab width
                    // for side tabs.
                    if (Alignment == TabAlignment.Top || Alignment == TabAlignment.Bottom)
                        tabStripHeight = ItemSize.Height;
                    else
                        tabStripHeight = ItemSize.Width;

                    // Example: ItemSize.Height 20 with two rows and Normal appearance gives 5 + 40
                    // = 45; button appearance gives (3 + 20) × 2 = 46.
                    if (Appearance == TabAppearance.Normal)
                        tabStripHeight = 5 + tabStripHeight * RowCount;
                    else
                        tabStripHeight = (3 + tabStripHeight) * RowCount;

                    switch (Alignment)
                    {
                        case TabAlignment.Bottom:
                            return new Rectangle(4, 4, Width - 8, Height - tabStripHeight - 4);
                        case TabAlignment.Left:
                            return new Rectangle(tabStripHeight, 4, Width - tabStripHeight - 4, Height - 8);
                        case TabAlignment.Right:
                            return new Rectangle(4, 4, Width - tabStripHeight - 4, Height - 8);
                    }
                    // Top alignment: the page starts below the strip, with a 4-pixel border on the
                    // left, right and bottom.
                    return new Rectangle(4, tabStripHeight, Width - 8, Height - tabStripHeight - 4);
                }
            }
        }
    }
}
