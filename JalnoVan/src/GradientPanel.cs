/*
 * Draws a panel with a left-to-right colour gradient behind a title label at the top left and a
 * small X button at the top right. The colour constructor chains to the parameterless one, so both
 * child controls exist before the colours are stored. A button click is re-raised as
 * CloseButtonClicked, and each resize moves the button back to the right edge.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace JalnoVan
{
    public class GradientPanel : Panel
    {
        private Color startColor { get; set; }
        private Color endColor { get; set; }
        private Button closeButton;
        private Label titleLabel;
        public event EventHandler CloseButtonClicked;
        public string Title
        {
            get { return titleLabel.Text; }
            set { titleLabel.Text = value; }
        }
        /// <summary>
        /// Runs the parameterless constructor first; when that one is used alone, both gradient
        /// colours keep their default value.
        /// </summary>
        public GradientPanel(Color _startColor, Color _endColor)
            : this()
        {
            startColor = _startColor;
            endColor = _endColor;
        }
        public GradientPanel()
        {
            DoubleBuffered = true;
            InitializeTitleLabel();
            InitializeCloseButton();
        }
        private void InitializeTitleLabel()
        {
            titleLabel = new Label()
            {
                Text = "我的标题栏",
                AutoSize = true,
                Location = new System.Drawing.Point(5, 10),
                ForeColor = System.Drawing.Color.White,
                Anchor = AnchorStyles.Top | AnchorStyles.Left
            };
            this.Controls.Add(titleLabel);
        }
        private void InitializeCloseButton()
        {
            closeButton = new Button()
            {
                Text = "X",
                Font = new System.Drawing.Font(Font.FontFamily, 8, System.Drawing.FontStyle.Bold),
                BackColor = System.Drawing.Color.FromArgb(119, 119, 119),
                ForeColor = System.Drawing.Color.White,
                FlatStyle = FlatStyle.Flat,
                Size = new System.Drawing.Size(20, 20),
                Location = new System.Drawing.Point(this.Width - 25, 5),
                Anchor = AnchorStyles.Top | AnchorStyles.Right
            };
            // Re-raises the click with the panel as sender; with no subscriber nothing happens.
            closeButton.Click += (sender, e) => CloseButtonClicked?.Invoke(this, EventArgs.Empty);
            this.Controls.Add(closeButton);
        }
        protected override void OnResize(EventArgs eventargs)
        {
            base.OnResize(eventargs);
            // Keeps a 5 pixel right margin: at width 200 the 20 pixel button moves to x = 200 - 20
            // - 5 = 175, y = 5.
            closeButton.Location = new System.Drawing.Point(this.Width - closeButton.Width - 5, 5);
        }
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            // Fills the whole client area after the base painting, shading from startColor at the
            // left edge to endColor at the right.
            using (LinearGradientBrush brush = new LinearGradientBrush(this.ClientRectangle, startColor, endColor, LinearGradientMode.Horizontal))
            {
                e.Graphics.FillRectangle(brush, this.ClientRectangle);
            }
        }
    }
}
