/*
 * Drives a calculation from a toolbar. The start button clears the message box, asks
 * OnStartArrange for approval, swaps the start and stop buttons, hooks Arranged and calls Start on
 * the object that CurrentArrange returns. Each Arranged event is passed to the form's thread,
 * where its messages are appended; once the state has left Start, the buttons go back to idle.
 * Stopping, by button or by closing the form, only writes Stop into the shared State. The form
 * does not wait for the run to end, apart from a short pause when closing.
 */
using System;
using System.Collections.Generic;
using XFrame.Data;
using System.Windows.Forms;
using XFrame.Win.Controls;
using XFrame.Win.Arrange;
using XFrame.Util;
using System.Threading;

namespace XFrame.Win.Forms{
	/// <summary>
	/// Window that runs the ArrangeBase returned by CurrentArrange and appends its messages to the
	/// message box. Start and Stop swap visibility while a run is active.
	/// </summary>
	public class BaseArrangeForm : BaseForm {

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.RichTextBox rtbMessage;
        private System.Windows.Forms.ToolStripButton tsbStart;
        private System.Windows.Forms.ToolStripSeparator tssStatus;
        private System.Windows.Forms.ToolStripButton tsbClose;
        protected System.Windows.Forms.Panel pnlMainContainer;
        protected System.Windows.Forms.Panel pnlExpressiones;
        protected System.Windows.Forms.ToolStrip tsTools;
        private System.Windows.Forms.ToolStripButton tsbCancel;

        public BaseArrangeForm()
        {
            InitializeComponent();

            // Must follow InitializeComponent, because it wires the items that already exist.
            // Items added later get no click handler unless this is called again, and calling it
            // twice wires them twice.
            this.InitializeToolStrip();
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
        /// The same IOProperty instance is registered for both the toolbar and the message box, so
        /// a change made through one of them is seen by the other. The stop button starts hidden.
        /// Only FormClosing is hooked here; toolbar clicks are wired afterwards by
        /// InitializeToolStrip.
        /// </summary>
        private void InitializeComponent()
        {
            XFrame.Win.Controls.IOProperty ioProperty1 = new XFrame.Win.Controls.IOProperty();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseArrangeForm));
            XFrame.Win.Controls.IOProperty ioProperty2 = new XFrame.Win.Controls.IOProperty();
            XFrame.Win.Controls.IOProperty ioProperty3 = new XFrame.Win.Controls.IOProperty();
            this.tsTools = new System.Windows.Forms.ToolStrip();
            this.tsbStart = new System.Windows.Forms.ToolStripButton();
            this.tsbCancel = new System.Windows.Forms.ToolStripButton();
            this.tssStatus = new System.Windows.Forms.ToolStripSeparator();
            this.tsbClose = new System.Windows.Forms.ToolStripButton();
            this.pnlMainContainer = new System.Windows.Forms.Panel();
            this.rtbMessage = new System.Windows.Forms.RichTextBox();
            this.pnlExpressiones = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this._ep)).BeginInit();
            this.tsTools.SuspendLayout();
            this.pnlMainContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // tsTools
            // 
            this._iop.SetIOProperty(this.tsTools, ioProperty1);
            this.tsTools.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbStart,
            this.tsbCancel,
            this.tssStatus,
            this.tsbClose});
            this.tsTools.Location = new System.Drawing.Point(0, 0);
            this.tsTools.Name = "tsTools";
            this.tsTools.Size = new System.Drawing.Size(880, 25);
            this.tsTools.TabIndex = 3;
            this.tsTools.Text = "工具栏";
            // 
            // tsbStart
            // 
            this.tsbStart.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbStart.Name = "tsbStart";
            this.tsbStart.Size = new System.Drawing.Size(36, 22);
            this.tsbStart.Text = "运行";
            this.tsbStart.ToolTipText = "运行";
            // 
            // tsbCancel
            // 
            this.tsbCancel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tsbCancel.Image = ((System.Drawing.Image)(resources.GetObject("tsbCancel.Image")));
            this.tsbCancel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbCancel.Name = "tsbCancel";
            this.tsbCancel.Size = new System.Drawing.Size(36, 22);
            this.tsbCancel.Text = "停止";
            this.tsbCancel.ToolTipText = "停止";
            this.tsbCancel.Visible = false;
            // 
            // tssStatus
            // 
            this.tssStatus.Name = "tssStatus";
            this.tssStatus.Size = new System.Drawing.Size(6, 25);
            // 
            // tsbClose
            // 
            this.tsbClose.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsbClose.Image = XFrame.Win.Properties.Resources.exit;
            this.tsbClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClose.Name = "tsbClose";
            this.tsbClose.Size = new System.Drawing.Size(52, 22);
            this.tsbClose.Text = "关闭";
            // 
            // pnlMainContainer
            // 
            this.pnlMainContainer.Controls.Add(this.rtbMessage);
            this.pnlMainContainer.Controls.Add(this.pnlExpressiones);
            this.pnlMainContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this._iop.SetIOProperty(this.pnlMainContainer, ioProperty2);
            this.pnlMainContainer.Location = new System.Drawing.Point(0, 25);
            this.pnlMainContainer.Name = "pnlMainContainer";
            this.pnlMainContainer.Size = new System.Drawing.Size(880, 394);
            this.pnlMainContainer.TabIndex = 4;
            // 
            // rtbMessage
            // 
            this.rtbMessage.Dock = System.Windows.Forms.DockStyle.Fill;
            this._iop.SetIOProperty(this.rtbMessage, ioProperty1);
            this.rtbMessage.Location = new System.Drawing.Point(0, 48);
            this.rtbMessage.Name = "rtbMessage";
            this.rtbMessage.Size = new System.Drawing.Size(880, 346);
            this.rtbMessage.TabIndex = 1;
            this.rtbMessage.Text = "";
            // 
            // pnlExpressiones
            // 
            this.pnlExpressiones.Dock = System.Windows.Forms.DockStyle.Top;
            this._iop.SetIOProperty(this.pnlExpressiones, ioProperty3);
            this.pnlExpressiones.Location = new System.Drawing.Point(0, 0);
            this.pnlExpressiones.Name = "pnlExpressiones";
            this.pnlExpressiones.Size = new System.Drawing.Size(880, 48);
            this.pnlExpressiones.TabIndex = 2;
            // 
            // BaseArrangeForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(880, 419);
            this.Controls.Add(this.pnlMainContainer);
            this.Controls.Add(this.tsTools);
            this.Name = "BaseArrangeForm";
            this.Text = "计算基体";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.BaseArrangeForm_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this._ep)).EndInit();
            this.tsTools.ResumeLayout(false);
            this.tsTools.PerformLayout();
            this.pnlMainContainer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Derived forms return the calculation to run. With null, Start does nothing.
        /// </summary>
        protected virtual ArrangeBase CurrentArrange {
            // The getter is read several times per start and stop, so an override should return
            // the same instance on each call. Otherwise the state check, the handler and Start can
            // reach different objects.
            get { return null; }
        }

        protected void InitializeToolStrip() {
            foreach (ToolStripItem item in this.tsTools.Items) {
                item.Click += new EventHandler(toolStripItem_Click);

                InitializeToolStrip(item);
            }
        }

        /// <summary>
        /// Recurses into drop-down items, so menu entries at any depth reach the same handler.
        /// </summary>
        protected void InitializeToolStrip(ToolStripItem parent) {
            ToolStripDropDownItem toolStripItem = parent as ToolStripDropDownItem;
            if (_v.IsNotNull(toolStripItem)) {
                foreach (ToolStripItem item in toolStripItem.DropDownItems) {
                    item.Click += new EventHandler(toolStripItem_Click);

                    InitializeToolStrip(item);
                }
            }
        }

        private void ClearMessages() {
            this.rtbMessage.Clear();
        }

        /// <summary>
        /// Runs on the form's thread. Each message becomes one line ending in CRLF, appended after
        /// the existing text.
        /// </summary>
        private void ShowMessages(ArrangeBase arrange, JMessages messages) {
            foreach (JMessage item in messages) {
                this.rtbMessage.AppendText(item.ToString() + "\r\n");
            }

            // Moves the caret to the end and scrolls there, so the newest message stays visible.
            this.rtbMessage.Select(this.rtbMessage.TextLength, 0);
            this.rtbMessage.ScrollToCaret();

            // Once the arrange has left the Start state, the buttons are reset to their idle
            // state.
            if (arrange.State != ArrangeState.Start) {
                // The state is already not Start here, so StopArrange writes no state and only
                // resets the buttons.
                this.StopArrange();
            }
        }

        private void arrange_Arranged(object sender, ArrangeEventArgs e) {
            try {
                // Invoke runs ShowMessages on the thread that owns the form, wherever Arranged was
                // raised.
                ArrangeUIInvoke auiInvoke = new ArrangeUIInvoke(ShowMessages);
                // Invoke blocks the raising thread until ShowMessages finishes. Any exception from
                // Invoke or from ShowMessages is discarded by the empty catch.
                this.Invoke(auiInvoke, new object[] { sender, e.Messages });
            } catch { }
        }

        private void StartArrange() {
            // Clearing happens before any check, so a click with no arrange, or with one not in
            // state None, still empties the message box.
            ClearMessages();

            // Only an arrange in state None is started. OnStartArrange returning false cancels the
            // start.
            if (_v.IsNotNull(CurrentArrange) && CurrentArrange.State == ArrangeState.None) {
                if (OnStartArrange()) {
                    this.tsbCancel.Visible = true;
                    this.tsbStart.Visible = false;

                    // Assigned, not added, so this form replaces any earlier handler.
                    CurrentArrange.Arranged = new ArrangeEventHandle(arrange_Arranged);

                    CurrentArrange.Start();
                }
            }
        }

        /// <summary>
        /// Only sets the Stop flag. The arrange itself is left to notice it. The buttons reset even
        /// when nothing was running.
        /// </summary>
        private void StopArrange() {
            if (_v.IsNotNull(CurrentArrange) && CurrentArrange.State == ArrangeState.Start) {
                CurrentArrange.State = ArrangeState.Stop;
            }

            this.tsbCancel.Visible = false;
            this.tsbStart.Visible = true;
        }

        /// <summary>
        /// Override point for derived forms. It runs after the messages are cleared and before the
        /// buttons change, and returning false leaves the buttons and the arrange untouched.
        /// </summary>
        protected virtual bool OnStartArrange() {
            return true;
        }

        private void BaseArrangeForm_Load(object sender, EventArgs e) {

        }

        private void BaseArrangeForm_FormClosing(object sender, FormClosingEventArgs e) {
            // The sleep runs on the UI thread, so Arranged updates sent through Invoke wait until
            // it ends. The close itself is never cancelled here.
            if (CurrentArrange != null && CurrentArrange.State == ArrangeState.Start) {
                CurrentArrange.State = ArrangeState.Stop;

                // Gives the running arrange half a second after the Stop flag is set before the
                // form closes.
                Thread.Sleep(500);
            }
        }

        private void toolStripItem_Click(object sender, EventArgs e) {
            ToolStripItem item = sender as ToolStripItem;
            if (_v.IsNull(item)) {
                return;
            }

            // Dispatch is by item Name, so renaming a button in the designer silently unhooks its
            // action.
            switch (item.Name) {
                // The search, copy and font cases do nothing, and any name not listed falls
                // through the switch with no effect.
                case "tsbSearch":
                    break;
                case "tsbStart":
                    this.StartArrange();
                    break;
                case "tsbCancel":
                    this.StopArrange();
                    break;
                case "tsmiCopy":
                case "tsbCopy":
                    break;
                case "tsmiClear":
                case "tsbClear":
                    this.ClearMessages();
                    break;
                case "tsmiSetFont":
                case "tsbSetFont":
                    break;
                case "tsbClose":
                    this.Close();
                    break;
            }
        }      
	}

}
