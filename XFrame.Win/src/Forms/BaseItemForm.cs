/*
 * Provides a base editing form: a toolbar with Save and Close buttons above a fill-docked panel
 * for the content. Loading the form calls OnRead and Save calls OnSubmit. Both methods are virtual
 * and return true here, so subclasses supply the actual reading and submitting. Neither handler
 * looks at the returned bool.
 */
using System;
using System.Windows.Forms;
using XFrame.Win.Controls;
using XFrame.Win.Properties;

namespace XFrame.Win.Forms
{
    public class BaseItemForm : BaseForm
    {
        private System.ComponentModel.IContainer components = null;

        public BaseItemForm()
        {
            InitializeComponent();
        }

        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region InitializeComponent
        private void InitializeComponent()
        {
            this.tsTools = new System.Windows.Forms.ToolStrip();
            this.tsbSave = new System.Windows.Forms.ToolStripButton();
            this.tssStatus = new System.Windows.Forms.ToolStripSeparator();
            this.tsbClose = new System.Windows.Forms.ToolStripButton();
            this.pnlMainContainer = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this._ep)).BeginInit();
            this.tsTools.SuspendLayout();
            this.SuspendLayout();
            // 
            // tsTools
            // 
            this._iop.SetIOProperty(this.tsTools, new XFrame.Win.Controls.IOProperty());
            this.tsTools.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.tsbSave, this.tssStatus, this.tsbClose });
            this.tsTools.Location = new System.Drawing.Point(0, 0);
            this.tsTools.Name = "tsTools";
            this.tsTools.Size = new System.Drawing.Size(885, 25);
            this.tsTools.TabIndex = 2;
            this.tsTools.Text = "工具栏";
            // 
            // tsbSave
            // 
            this.tsbSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSave.Name = "tsbSave";
            this.tsbSave.Size = new System.Drawing.Size(36, 22);
            this.tsbSave.Text = "保存";
            this.tsbSave.ToolTipText = "保存";
            this.tsbSave.Click += new System.EventHandler(this.tsbSave_Click);
            // 
            // tssStatus
            // 
            this.tssStatus.Name = "tssStatus";
            this.tssStatus.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbClose
            // 
            this.tsbClose.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbClose.Image = global::XFrame.Win.Properties.Resources.exit;
            this.tsbClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClose.Name = "tsbClose";
            this.tsbClose.Size = new System.Drawing.Size(52, 22);
            this.tsbClose.Text = "关闭";
            this.tsbClose.Click += new System.EventHandler(this.tsbClose_Click);
            // 
            // pnlMainContainer
            // 
            this.pnlMainContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this._iop.SetIOProperty(this.pnlMainContainer, new XFrame.Win.Controls.IOProperty());
            this.pnlMainContainer.Location = new System.Drawing.Point(0, 25);
            this.pnlMainContainer.Name = "pnlMainContainer";
            this.pnlMainContainer.Size = new System.Drawing.Size(885, 303);
            this.pnlMainContainer.TabIndex = 3;
            // 
            // BaseItemForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(885, 328);
            this.Controls.Add(this.pnlMainContainer);
            this.Controls.Add(this.tsTools);
            this.Name = "BaseItemForm";
            this.Text = "BaseItemForm";
            this.Load += new System.EventHandler(this.BaseItemForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this._ep)).EndInit();
            this.tsTools.ResumeLayout(false);
            this.tsTools.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Protected so subclasses can place their own edit controls inside it, below the toolbar.
        /// </summary>
        protected Panel pnlMainContainer;
        protected ToolStrip tsTools;
        private ToolStripSeparator tssStatus;
        private ToolStripButton tsbClose;
        private ToolStripButton tsbSave;

        #region OnRead and OnSubmit

        /// <summary>
        /// 展现数据
        /// </summary>
        protected virtual bool OnRead()
        {
            return true;
        }

        /// <summary>
        /// 提交数据
        /// </summary>
        protected virtual bool OnSubmit()
        {
            return true;
        }
        #endregion

        private void BaseItemForm_Load(object sender, EventArgs e)
        {
            this.OnRead();
        }

        private void tsbClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void tsbSave_Click(object sender, EventArgs e)
        {
            this.OnSubmit();
        }
    }
}
