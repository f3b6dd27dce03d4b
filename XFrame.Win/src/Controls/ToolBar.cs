/*
 * Builds a side menu of stacked ToolItem panels, each drawn as a header over its content. Adding
 * an item through ToolBarGroups links it to the bar, copies the bar's ColorScheme and lays the bar
 * out again. A click on a header sets Expand, which collapses the other items through OnExpand and
 * ends in OnLayout. There every item gets the header height, and an expanded one also gets the
 * space the headers leave.
 */
using System.Collections.ObjectModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace XFrame.Win.Controls
{
    public enum ColorScheme
    {
        Default,
        Custom
    }

    /// <summary>
    /// The left menu bar: a stack of groups, each a header over its content. The expanded group
    /// takes the height that the other groups' headers leave.
    /// </summary>
    public class ToolBar : Control
    {
        private readonly ToolBarGroupCollection m_groups;

        public ToolBar()
        {
            m_groups = new ToolBarGroupCollection(this);
            // ColorScheme is copied into items only when they are added, so a later change here
            // does not reach items already in the bar.
            ColorScheme = ColorScheme.Default;
        }

        public Collection<ToolItem> ToolBarGroups
        {
            get { return m_groups; }
        }

        public ColorScheme ColorScheme { get; set; }

        public Color GradientBackground { get; set; }

        /// <summary>
        /// Collapses every other group when one expands.
        /// </summary>
        internal void OnExpand(ToolItem expanded)
        {
            foreach (ToolItem item in m_groups)
            {
                if (item != expanded)
                {
                    // SetExpand is used instead of Expand so collapsing does not call back into
                    // OnExpand or lay out once per item; the single PerformLayout below covers
                    // them all.
                    item.SetExpand(false);
                }
            }
            PerformLayout();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            int top = 0;
            int rest = ClientSize.Height;
            foreach (ToolItem item in m_groups)
            {
                // With a ClientSize.Height of 200 and three groups, rest is 200 - 3*26 = 122, so
                // the expanded group gets 26 + 122 = 148 and the others 26 each. When the headers
                // alone are taller than the bar, Max clamps rest to 0.
                rest -= ToolItem.HeaderHeight;
            }
            foreach (ToolItem item in m_groups)
            {
                int height = ToolItem.HeaderHeight + (item.Expand ? System.Math.Max(rest, 0) : 0);
                item.SetBounds(0, top, ClientSize.Width, height);
                top += height;
            }
        }

        private class ToolBarGroupCollection : Collection<ToolItem>
        {
            private readonly ToolBar m_owner;

            public ToolBarGroupCollection(ToolBar owner)
            {
                m_owner = owner;
            }

            protected override void InsertItem(int index, ToolItem item)
            {
                base.InsertItem(index, item);
                // Setting Owner lets the item's Expand setter reach the bar; an item never added
                // here keeps Owner null and only repaints itself.
                item.Owner = m_owner;
                item.ColorScheme = m_owner.ColorScheme;
                m_owner.Controls.Add(item);
                m_owner.PerformLayout();
            }

            protected override void ClearItems()
            {
                foreach (ToolItem item in this)
                {
                    // Items leave Controls before base.ClearItems empties the list, since after
                    // that this loop would have nothing to walk.
                    m_owner.Controls.Remove(item);
                }
                base.ClearItems();
                m_owner.PerformLayout();
            }
        }
    }

    /// <summary>
    /// One group of the ToolBar. Its header is painted, not a child control, so Controls holds only
    /// the content; a click on the header expands the group.
    /// </summary>
    public class ToolItem : Panel
    {
        internal const int HeaderHeight = 26;
        private bool m_expand;

        public ToolItem(string title)
        {
            Text = title;
            // The top padding keeps the painted header free, so docked content starts below it.
            Padding = new Padding(0, HeaderHeight, 0, 0);
            DoubleBuffered = true;
        }

        internal ToolBar Owner { get; set; }

        public ColorScheme ColorScheme { get; set; }

        public bool Expand
        {
            get { return m_expand; }
            set
            {
                SetExpand(value);
                if (value && Owner != null)
                {
                    Owner.OnExpand(this);
                }
                else if (Owner != null)
                {
                    Owner.PerformLayout();
                }
            }
        }

        internal void SetExpand(bool value)
        {
            m_expand = value;
            Invalidate();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            // Only a click inside the painted header strip expands the group.
            if (e.Y < HeaderHeight)
            {
                Expand = true;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle header = new Rectangle(0, 0, Width, HeaderHeight);
            // Custom starts the vertical gradient at a fixed RGB color and Default at
            // ControlLight; both fade down to Control.
            Color start = ColorScheme == ColorScheme.Custom ? Color.FromArgb(255, 228, 186) : SystemColors.ControlLight;
            using (LinearGradientBrush brush = new LinearGradientBrush(header, start, SystemColors.Control, LinearGradientMode.Vertical))
            {
                e.Graphics.FillRectangle(brush, header);
            }
            e.Graphics.DrawRectangle(SystemPens.ControlDark, 0, 0, Width - 1, HeaderHeight - 1);
            TextRenderer.DrawText(e.Graphics, (m_expand ? "▼ " : "▶ ") + Text, Font, new Rectangle(6, 0, Width - 6, HeaderHeight), ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
        }
    }
}
