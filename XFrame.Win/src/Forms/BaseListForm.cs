/*
 * Builds a list window from designer setup: a toolbar that derived forms can reach, and a private
 * panel that fills the space below it. Clicking the close button closes the form, and that is the
 * only click handler this class attaches, so the add, copy and filter buttons get none here.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using XFrame.Util;
using XFrame.Win.Util;
using XFrame.Win.Controls;

namespace XFrame.Win.Forms {
    /// <summary>
    /// List window with a top toolbar (add, copy, filter, close) and a panel that fills the rest
    /// for the list content.
    /// </summary>
    public class BaseListForm : BaseForm {

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ToolStripButton tsbSearch;
        private System.Windows.Forms.ToolStripSeparator tssStatus;
        private System.Windows.Forms.ToolStripButton tsbClose;
        private System.Windows.Forms.ToolStripButton tsbAdd;
        private System.Windows.Forms.Panel pnlMainContainer;
        protected System.Windows.Forms.ToolStrip tsTools;
        private System.Windows.Forms.ToolStripButton tsbCopy;

        public BaseListForm()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The fill panel is added before the toolbar. Docking then gives the toolbar the top strip
        /// first, and the panel takes what remains.
        /// </summary>
        private void InitializeComponent()
        {
            XFrame.Win.Controls.IOProperty ioProperty1 = new XFrame.Win.Controls.IOProperty();
            XFrame.Win.Controls.IOProperty ioProperty2 = new XFrame.Win.Controls.IOProperty();
            this.tsTools = new System.Windows.Forms.ToolStrip();
            this.tsbAdd = new System.Windows.Forms.ToolStripButton();
            this.tsbCopy = new System.Windows.Forms.ToolStripButton();
            this.tssStatus = new System.Windows.Forms.ToolStripSeparator();
            this.tsbSearch = new System.Windows.Forms.ToolStripButton();
            this.tsbClose = new System.Windows.Forms.ToolStripButton();
            this.pnlMainContainer = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this._ep)).BeginInit();
            this.tsTools.SuspendLayout();
            this.SuspendLayout();
            // 
            // tsTools
            // 
            this._iop.SetIOProperty(this.tsTools, ioProperty1);
            this.tsTools.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbAdd,
            this.tsbCopy,
            this.tssStatus,
            this.tsbSearch,
            this.tsbClose});
            this.tsTools.Location = new System.Drawing.Point(0, 0);
            this.tsTools.Name = "tsTools";
            this.tsTools.Size = new System.Drawing.Size(885, 25);
            this.tsTools.TabIndex = 2;
            this.tsTools.Text = "工具栏";
            // 
            // tsbAdd
            // 
            this.tsbAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbAdd.Name = "tsbAdd";
            this.tsbAdd.Size = new System.Drawing.Size(36, 22);
            this.tsbAdd.Text = "新增";
            // 
            // tsbCopy
            // 
            this.tsbCopy.Image = global::XFrame.Win.Properties.Resources.copy;
            this.tsbCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCopy.Name = "tsbCopy";
            this.tsbCopy.Size = new System.Drawing.Size(52, 22);
            this.tsbCopy.Text = "复制";
            // 
            // tssStatus
            // 
            this.tssStatus.Name = "tssStatus";
            this.tssStatus.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbSearch
            // 
            this.tsbSearch.Image = XFrame.Win.Properties.Resources.search;
            this.tsbSearch.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSearch.Name = "tsbSearch";
            this.tsbSearch.Size = new System.Drawing.Size(52, 22);
            this.tsbSearch.Text = "过滤";
            // 
            // tsbClose
            // 
            this.tsbClose.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbClose.Image = XFrame.Win.Properties.Resources.exit;
            this.tsbClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClose.Name = "tsbClose";
            this.tsbClose.Size = new System.Drawing.Size(52, 22);
            this.tsbClose.Text = "关闭";
            this.tsbClose.Click += new System.EventHandler(this.tsbClose_Click);
            // 
            // pnlMainContainer
            // 
            this.pnlMainContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this._iop.SetIOProperty(this.pnlMainContainer, ioProperty2);
            this.pnlMainContainer.Location = new System.Drawing.Point(0, 25);
            this.pnlMainContainer.Name = "pnlMainContainer";
            this.pnlMainContainer.Size = new System.Drawing.Size(885, 303);
            this.pnlMainContainer.TabIndex = 3;
            // 
            // BaseListForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(885, 328);
            this.Controls.Add(this.pnlMainContainer);
            this.Controls.Add(this.tsTools);
            this.Name = "BaseListForm";
            this.Text = "BaseListForm";
            ((System.ComponentModel.ISupportInitialize)(this._ep)).EndInit();
            this.tsTools.ResumeLayout(false);
            this.tsTools.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Close raises the form's FormClosing event, where a handler can cancel the close, before
        /// the form goes away.
        /// </summary>
        private void tsbClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }
    }
}
