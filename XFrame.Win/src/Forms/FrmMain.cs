/*
 * Builds the application's main MDI window: a top menu strip, and a left tool bar whose groups and
 * tree menus come from Config/Menu.config under the application folder. Double-clicking a tree
 * node passes its SysMenu to ShowAction. ShowAction either reuses an open child with the same
 * name, or loads the menu's assembly and class by reflection and shows the new form. Colors are
 * read from the current App, so an App must be current before InitializeForm runs. Activating the
 * window or a child re-highlights the matching tree node.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.Xml;
using XFrame.Data;
using XFrame.Util;
using XFrame.Win.Util;

namespace XFrame.Win.Forms
{
    /// <summary>
    /// 业务系统的主窗体
    /// </summary>
    public class FrmMain : BaseForm
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Starts as a detached placeholder, so the 2-pixel size nudges in ShowAction have a target
        /// even if no MdiClient is found. Otherwise InitializeMdiClient replaces it with the form's
        /// MdiClient.
        /// </summary>
        private Control _mdiClient = new Control();

        /// <summary>
        /// 默认构造方式
        /// </summary>
        public FrmMain()
        {
            InitializeComponent();
            // InitializeForm reads App.Current<App>() for colors, so a current App must already exist.
            this.InitializeForm();
        }

        /// <summary>
        /// 应用程序的构造方式
        /// </summary>
        /// <param name="app"></param>
        public FrmMain(App app)
        {
            // The App becomes current before InitializeForm reads its colors.
            App.SetCurrent(app);
            InitializeComponent();
            this.InitializeForm();
            // Registered only after initialization has completed, so the App never sees a
            // half-built main form.
            app.MainForm = this;
        }

        #region Dispose
        /// <summary> 
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.pnlMainTop = new System.Windows.Forms.Panel();
            this.msFormMenu = new System.Windows.Forms.MenuStrip();
            this.tsmiView = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSettingFile = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiLogFile = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiLefthand = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiSpace = new System.Windows.Forms.ToolStripMenuItem();
            this.tsmiHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.pnlMainLeft = new System.Windows.Forms.Panel();
            this.tbMenu = new XFrame.Win.Controls.ToolBar();
            ((System.ComponentModel.ISupportInitialize)(this._ep)).BeginInit();
            this.pnlMainTop.SuspendLayout();
            this.msFormMenu.SuspendLayout();
            this.pnlMainLeft.SuspendLayout();
            this.SuspendLayout();
            // 
            // pnlMainTop
            // 
            this.pnlMainTop.BackColor = System.Drawing.SystemColors.Window;
            this.pnlMainTop.Controls.Add(this.msFormMenu);
            this.pnlMainTop.Dock = System.Windows.Forms.DockStyle.Top;
            this._iop.SetIOProperty(this.pnlMainTop, new XFrame.Win.Controls.IOProperty());
            this.pnlMainTop.Location = new System.Drawing.Point(0, 0);
            this.pnlMainTop.Name = "pnlMainTop";
            this.pnlMainTop.Size = new System.Drawing.Size(987, 51);
            this.pnlMainTop.TabIndex = 0;
            // 
            // msFormMenu
            // 
            this.msFormMenu.BackColor = System.Drawing.SystemColors.Control;
            this.msFormMenu.GripStyle = System.Windows.Forms.ToolStripGripStyle.Visible;
            this._iop.SetIOProperty(this.msFormMenu, new XFrame.Win.Controls.IOProperty());
            this.msFormMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiView,
            this.tsmiSpace,
            this.tsmiHelp});
            this.msFormMenu.Location = new System.Drawing.Point(0, 0);
            this.msFormMenu.Name = "msFormMenu";
            this.msFormMenu.Size = new System.Drawing.Size(987, 25);
            this.msFormMenu.TabIndex = 0;
            this.msFormMenu.Text = "工具栏";
            // 
            // tsmiView
            // 
            this.tsmiView.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsmiSettingFile,
            this.tsmiLogFile,
            this.tsmiLefthand});
            this.tsmiView.Name = "tsmiView";
            this.tsmiView.Size = new System.Drawing.Size(60, 21);
            this.tsmiView.Text = "查看(&V)";
            // 
            // tsmiSettingFile
            // 
            this.tsmiSettingFile.Name = "tsmiSettingFile";
            this.tsmiSettingFile.Size = new System.Drawing.Size(152, 22);
            this.tsmiSettingFile.Text = "配置文件";
            // 
            // tsmiLogFile
            // 
            this.tsmiLogFile.Name = "tsmiLogFile";
            this.tsmiLogFile.Size = new System.Drawing.Size(152, 22);
            this.tsmiLogFile.Text = "日志文件";
            // 
            // tsmiLefthand
            // 
            this.tsmiLefthand.Name = "tsmiLefthand";
            this.tsmiLefthand.Size = new System.Drawing.Size(152, 22);
            this.tsmiLefthand.Text = "隐藏左侧栏";
            // 
            // tsmiSpace
            // 
            this.tsmiSpace.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tsmiSpace.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.tsmiSpace.Name = "tsmiSpace";
            this.tsmiSpace.Size = new System.Drawing.Size(12, 21);
            // 
            // tsmiHelp
            // 
            this.tsmiHelp.Name = "tsmiHelp";
            this.tsmiHelp.Size = new System.Drawing.Size(59, 21);
            this.tsmiHelp.Text = "帮助(&P)";
            // 
            // pnlMainLeft
            // 
            this.pnlMainLeft.Controls.Add(this.tbMenu);
            this.pnlMainLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this._iop.SetIOProperty(this.pnlMainLeft, new XFrame.Win.Controls.IOProperty());
            this.pnlMainLeft.Location = new System.Drawing.Point(0, 51);
            this.pnlMainLeft.Name = "pnlMainLeft";
            this.pnlMainLeft.Padding = new System.Windows.Forms.Padding(0, 0, 10, 0);
            this.pnlMainLeft.Size = new System.Drawing.Size(180, 432);
            this.pnlMainLeft.TabIndex = 1;
            // 
            // tbMenu
            // 
            this.tbMenu.ColorScheme = XFrame.Win.Controls.ColorScheme.Custom;
            this.tbMenu.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbMenu.GradientBackground = System.Drawing.Color.Empty;
            this._iop.SetIOProperty(this.tbMenu, new XFrame.Win.Controls.IOProperty());
            this.tbMenu.Location = new System.Drawing.Point(0, 0);
            this.tbMenu.Name = "tbMenu";
            this.tbMenu.Size = new System.Drawing.Size(170, 432);
            this.tbMenu.TabIndex = 0;
            this.tbMenu.Text = "菜单";
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(987, 483);
            this.Controls.Add(this.pnlMainLeft);
            this.Controls.Add(this.pnlMainTop);
            this.IsMdiContainer = true;
            this.MainMenuStrip = this.msFormMenu;
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "主窗体";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Activated += new System.EventHandler(this.FrmMain_Activated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMain_FormClosing);
            this.MdiChildActivate += new System.EventHandler(this.FrmMain_MdiChildActivate);
            ((System.ComponentModel.ISupportInitialize)(this._ep)).EndInit();
            this.pnlMainTop.ResumeLayout(false);
            this.pnlMainTop.PerformLayout();
            this.msFormMenu.ResumeLayout(false);
            this.msFormMenu.PerformLayout();
            this.pnlMainLeft.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
        protected Panel pnlMainTop;
        private Panel pnlMainLeft;
        private Controls.ToolBar tbMenu;
        private MenuStrip msFormMenu;
        private ToolStripMenuItem tsmiView;
        private ToolStripMenuItem tsmiSettingFile;
        private ToolStripMenuItem tsmiLogFile;
        private ToolStripMenuItem tsmiSpace;
        private ToolStripMenuItem tsmiHelp;
        private ToolStripMenuItem tsmiLefthand;

    protected bool InitializeForm()
        {
            #region MdiClient
            // Order matters: colors first, then the MDI client, then the tree menus from config,
            // and last the click handlers on the menu strip. The result of InitializeMenu is
            // ignored, so this method always returns true.
            this.BackColor = App.Current<App>().FromBackColor;
            this.msFormMenu.BackColor = App.Current<App>().FromBackColor;
            this.InitializeMdiClient();
            #endregion
            #region 菜单
            this.InitializeMenu();
            #endregion
            this.InitializeToolStrip();
            return true;
        }

        protected bool InitializeMdiClient()
        {
            // Every control placed directly on the form gets the App background color. The
            // MdiClient exists because InitializeComponent set IsMdiContainer; it is also
            // remembered and has its border removed through Win32Api.
            foreach (Control ctlChild in this.Controls)
            {
                ctlChild.BackColor = App.Current<App>().FromBackColor;
                if (ctlChild is MdiClient)
                {
                    this._mdiClient = ctlChild;
                    ctlChild.BackColor = App.Current<App>().FromBackColor;
                    Win32Api.ChangeMdiBorder(ctlChild as MdiClient, BorderStyle.None);
                }
            }
            return true;
        }

        protected void InitializeToolStrip()
        {
            // Every top-level item gets toolStripItem_Click, and so does every nested drop-down
            // item through the recursive overload. Calling this twice would attach the handler
            // twice.
            foreach (ToolStripItem item in this.msFormMenu.Items)
            {
                item.Click += new EventHandler(this.toolStripItem_Click);
                this.InitializeToolStrip(item);
            }
        }

        protected void InitializeToolStrip(ToolStripItem parent)
        {
            // Items that are not drop-down items have no children, so the recursion stops there.
            ToolStripDropDownItem dropDownItem = parent as ToolStripDropDownItem;
            if (_v.IsNotNull(dropDownItem))
            {
                foreach (ToolStripItem child in dropDownItem.DropDownItems)
                {
                    child.Click += new EventHandler(this.toolStripItem_Click);
                    this.InitializeToolStrip(child);
                }
            }
        }

        protected bool InitializeMenu()
        {
            // Clearing first means a reload rebuilds the groups instead of adding duplicates.
            this.tbMenu.ToolBarGroups.Clear();
            string path = FileUtil.CombinePath(EnvironmentUtil.FolderPath4App, "Config/Menu.config");
            string xml = FileUtil.ReadFile(path);
            // An empty or unreadable config returns false before the placeholder group below is
            // added, so the bar stays empty.
            if (_v.IsEmpty(xml))
            {
                return false;
            }
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the config are not
            // fetched.
            doc.XmlResolver = null;
            doc.LoadXml(xml);
            foreach (XmlNode xmlNode in doc.DocumentElement.ChildNodes)
            {
                if (xmlNode.Name == "#comment") continue;

                // Only "menu" children of the root element become groups. Each group holds one
                // TreeView, which is filled recursively from that element's children.
                if (xmlNode.Name == "menu")
                {
                    Controls.ToolItem item = new Controls.ToolItem(this.GetAttributes(xmlNode, "name"));
                    TreeView treeView = this.CreateMenu();
                    item.Controls.Add(treeView);
                    this.tbMenu.ToolBarGroups.Add(item);
                    this.CreateMenu(treeView.Nodes, xmlNode.ChildNodes);
                }
            }
            // For example, two menu elements give two groups and only the first one is expanded.
            // With none, a single "no permission" group is shown instead.
            if (this.tbMenu.ToolBarGroups.Count > 0)
            {
                this.tbMenu.ToolBarGroups[0].Expand = true;
            }
            else
            {
                Controls.ToolItem item = new Controls.ToolItem("用户没有权限");
                this.tbMenu.ToolBarGroups.Add(item);
                item.Expand = true;
            }
            return true;
        }

        #region Util
        /// <returns></returns>
        private TreeView CreateMenu()
        {
            TreeView treeView = new TreeView();
            treeView.ShowLines = false;
            treeView.Dock = DockStyle.Fill;
            treeView.ItemHeight = 22;
            treeView.FullRowSelect = true;
            treeView.NodeMouseDoubleClick += new TreeNodeMouseClickEventHandler(this.trItem_NodeMouseDoubleClick);
            return treeView;
        }

        /// <summary>
        /// Every non-comment XML child becomes a tree node whose Tag is the SysMenu built from it.
        /// Nesting in the XML is mirrored in the tree.
        /// </summary>
        private void CreateMenu(TreeNodeCollection treeNodes, XmlNodeList xmlNodes)
        {
            foreach (XmlNode xmlNode in xmlNodes)
            {
                if (xmlNode.Name == "#comment") continue;

                SysMenu obj = new SysMenu(xmlNode);

                TreeNode node = new TreeNode(obj.Name);
                node.Tag = obj;
                treeNodes.Add(node);
                this.CreateMenu(node.Nodes, xmlNode.ChildNodes);
            }
        }

        /// <summary>
        /// 显示特定区域
        /// </summary>
        /// <param name="menu"></param>
        private void ShowAction(SysMenu menu)
        {
            // A menu entry with an empty name opens nothing.
            if (_v.IsEmpty(menu.Name))
            {
                return;
            }

            foreach (Form form in this.MdiChildren)
            {
                // An open child whose Name equals the menu ID is reused, so a menu item opens at
                // most one MDI child. The MDI client is shrunk by 2 pixels and restored around
                // Show, which puts the client through a resize while the child is maximized.
                if (_v.IsNotNull(form) && form.Name == menu.ID)
                {
                    this._mdiClient.Height -= 2;
                    form.WindowState = FormWindowState.Maximized;
                    form.Show();
                    this._mdiClient.Height += 2;
                    return;
                }
            }
            // 不相同的话就打开新窗体
            object result = null;
            // A failure to load or instantiate is only logged. A null result, or an object that is
            // not a Form, returns quietly.
            try
            {
                Assembly assembly = Assembly.Load(menu.Assembly);
                result = assembly.CreateInstance(menu.Class);
            }
            catch (Exception ex)
            {
                JLogger.Current.Error(string.Format("实例化菜单【{0}】异常！", menu.Name), ex);
            }
            if (_v.IsNull(result))
            {
                return;
            }
            if (!ClassUtil.CheckInherit(result.GetType(), typeof(Form)))
            {
                return;
            }

            Form newForm = result as Form;
            if (_v.IsNull(newForm))
            {
                return;
            }

            // A BaseForm receives the menu's Parameter. If it requires login, the menu needs an
            // App with a LoginForm, and a user who is not yet logged in must close that dialog
            // with OK.
            if (newForm is BaseForm)
            {
                ((BaseForm)newForm).Parameter = menu.Parameter;
                if (((BaseForm)newForm).IsMustLogin)
                {
                    if (App.Current<App>() == null || App.Current<App>().LoginForm == null)
                    {
                        MessageBox.Show("您需要登录系统才能操作此功能", "请登录信息", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }
                    if (!App.Current<App>().IsLogined && App.Current<App>().LoginForm.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                }
            }
            // Setting Name to the menu ID is what lets the reuse loop above find this form later.
            newForm.Name = menu.ID;
            newForm.Text = menu.Name;
            newForm.BackColor = App.Current<App>().FromBackColor;
            // Mode selects how the form is shown. "Dialog" shows it modally, centered on this
            // window, and disposes it afterwards. "NewMain" hides this window until the new form
            // closes. Any other value makes it a maximized MDI child without a control box.
            if (menu.Mode == "Dialog")
            {
                newForm.StartPosition = FormStartPosition.CenterParent;
                newForm.ShowDialog();
                newForm.Dispose();
            }
            else if (menu.Mode == "NewMain")
            {
                Hide();
                newForm.FormClosed += (sender, e) =>
                {
                    // The main window is reshown only while it still exists and is hidden.
                    if (!IsDisposed && !Visible)
                    {
                        base.Show();
                    }
                };
                newForm.Show();
            }
            else
            {
                // 重新调整子窗体的位置
                _mdiClient.Width -= 2;
                newForm.MdiParent = this;
                newForm.WindowState = FormWindowState.Maximized;
                newForm.MinimizeBox = false;
                newForm.MaximizeBox = false;
                newForm.ControlBox = false;
                newForm.Show();
                _mdiClient.Width += 2;
            }
        }

        /// <param name="form"></param>
        private void SetMenuSelected(Form form)
        {
            //重新激活窗体状态
            if (_v.IsNotNull(form))
            {
                form.WindowState = FormWindowState.Maximized;
                form.Show();
            }
            //背景色
            TreeView tr;
            // Only groups whose first control is a TreeView are scanned.
            foreach (Controls.ToolItem item in this.tbMenu.ToolBarGroups)
            {
                tr = item.Controls[0] as TreeView;
                if (_v.IsNotNull(tr))
                {
                    SetMenuSelected(tr.Nodes, form);
                }
            }
        }

        /// <param name="nodes"></param>
        /// <param name="form"></param>
        private bool SetMenuSelected(TreeNodeCollection nodes, Form form)
        {
            bool selected = false;
            SysMenu menu;
            foreach (TreeNode node in nodes)
            {
                // Every node is reset first, so a null form clears all highlights. A match needs
                // both the class full name and the title. Nested nodes are visited the same way.
                node.BackColor = SystemColors.Window;
                menu = node.Tag as SysMenu;
                if (_v.IsNotNull(form) && _v.IsNotNull(menu) && menu.Class.Equals(form.GetType().FullName) && menu.Name.Equals(form.Text))
                {
                    node.BackColor = Color.FromArgb(255, 228, 186);
                    selected = true;
                }
                // The recursive call comes first in the OR, so child nodes are always visited even
                // after a match has been found.
                selected = SetMenuSelected(node.Nodes, form) || selected;
            }
            return selected;
        }

        /// <param name="folder"></param>
        private void OpenFolder(string folder)
        {
            // The folder is resolved under the application folder. A file the user picks in the
            // dialog is opened with notepad.
            string path = FileUtil.CombinePath(EnvironmentUtil.FolderPath4App, folder);
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.InitialDirectory = path;
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    AppUtil.Execute("notepad.exe", dialog.FileName);
                }
            }
        }

        /// <param name="fileName"></param>
        private void OpenFile(string fileName)
        {
            if (_v.IsEmpty(fileName))
            {
                return;
            }
            // The file opens with its associated program, but only if it exists under the
            // application folder; otherwise nothing happens.
            string appPathFileName = FileUtil.CombinePath(EnvironmentUtil.FolderPath4App, fileName);
            if (FileUtil.ExistsFile(appPathFileName))
            {
                Process.Start(appPathFileName);
            }
        }

        /// <param name="file"></param>
        /// <returns></returns>
        private string GetEntryAssembleyEmbeddedResource(string file)
        {
            Assembly assemble = Assembly.GetEntryAssembly();
            AssemblyName assemblyName = new AssemblyName(assemble.FullName);
            // The resource name is the entry assembly's simple name, a dot, and the file. For
            // example, assembly "App1" and file "help.txt" give "App1.help.txt".
            string path = string.Format("{0}.{1}", assemblyName.Name, file);
            return ResourceUtil.ReadFile(assemble, path);
        }

        /// <param name="attrName"></param>
        /// <param name="node"></param>
        /// <returns></returns>
        private string GetAttributes(XmlNode node, string attrName)
        {
            // A missing attribute yields an empty string instead of a null reference.
            if (_v.IsEmpty(node.Attributes[attrName]))
            {
                return "";
            }
            return node.Attributes[attrName].Value;
        }
        #endregion

        #region Event
        private void FrmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When a tray icon exists and the user is closing the window, choosing Yes cancels the
            // close and only hides the window. Any other close that did not come from
            // Application.Exit first closes every MDI child.
            if (App.Current<App>().NotifyIcon != null && e.CloseReason == CloseReason.UserClosing && MessageBox.Show("最小化到系统托盘", "最小化", MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                e.Cancel = true;
                this.Hide();
            }
            else if (e.CloseReason != CloseReason.ApplicationExitCall)
            {
                // 防止事件未达到时已退出。
                foreach (Form child in this.MdiChildren)
                {
                    child.Close();
                }
                System.Threading.Thread.Sleep(10);
            }
        }

        private void FrmMain_Activated(object sender, EventArgs e)
        {
            this.SetMenuSelected(this.ActiveMdiChild);
        }

        private void FrmMain_MdiChildActivate(object sender, EventArgs e)
        {
            this.SetMenuSelected(this.ActiveMdiChild);
        }

        private void trItem_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            // Only nodes tagged with a SysMenu open anything.
            this.Cursor = Cursors.WaitCursor;
            TreeNode trNode = e.Node;
            SysMenu menu = trNode.Tag as SysMenu;
            if (_v.IsNull(menu))
            {
                return;
            }
            this.ShowAction(menu);
            this.Cursor = Cursors.Default;
        }

        private void toolStripItem_Click(object sender, EventArgs e)
        {
            ToolStripItem item = sender as ToolStripItem;
            if (_v.IsNull(item))
            {
                return;
            }
            // Dispatch is by item Name. The top-level View and spacer items match no case, so
            // clicking them does nothing here.
            switch (item.Name)
            {
                case "tsmiSettingFile":
                    this.OpenFolder("config");
                    break;
                case "tsmiLogFile":
                    this.OpenFolder("logs");
                    break;
                case "tsmiHelp":
                    this.OpenFile("help.chm");
                    break;
                case "tsmiLefthand":
                    // Toggles the left panel and relabels the item to show the next action.
                    this.pnlMainLeft.Visible = !this.pnlMainLeft.Visible;
                    if (this.pnlMainLeft.Visible)
                    {
                        item.Text = "隐藏左侧栏";
                    }
                    else
                    {
                        item.Text = "显示左侧栏";
                    }
                    break;
            }
        }
        #endregion
    }
}
