/*
 * Serves as a base form whose IOProvider and ErrorProvider share one components container, so the
 * IOProvider finds _ep and can flag duplicate names. It also exposes overridable IsMustLogin and
 * Parameter members.
 */
using System.Windows.Forms;
using XFrame.Util;
using XFrame.Win.Controls;

namespace XFrame.Win.Forms {
    public class BaseForm : Form {

        private System.ComponentModel.IContainer components = null;
        protected IOProvider _iop;
        protected ErrorProvider _ep;

        public BaseForm()
        {
            InitializeComponent();

            // This runs after InitializeComponent, so App.Icon, when set, replaces the icon loaded
            // from resources.
            if(App.Icon != null){
                this.Icon = App.Icon;
            }
        }

        protected override void Dispose(bool disposing) {

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseForm));
            this._iop = new IOProvider(this.components);
            this._ep = new ErrorProvider(this.components);
            ((System.ComponentModel.ISupportInitialize)(this._ep)).BeginInit();
            this.SuspendLayout();
            this._ep.ContainerControl = this;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 262);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "BaseForm";
            this.Text = "BaseForm";
            ((System.ComponentModel.ISupportInitialize)(this._ep)).EndInit();
            this.ResumeLayout(false);

        }

        public virtual bool IsMustLogin {
            get { return false; }
        }

        string m_parameter;
        public virtual string Parameter {
            get { return m_parameter; }
            set { m_parameter = value; }
        }

    }
}
