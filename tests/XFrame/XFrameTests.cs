/*
 * Tests XFrame's window framework and its example forms. These cover a main window whose side-bar
 * groups and entries come from Config/Menu.config, and entries that open as MDI children or as a
 * separate window that hides the main one. They also cover a login gate for forms that require
 * one, and IOProvider copying values between named controls and dictionaries. ShowMain writes the
 * menu file and builds a FrmMain with a fresh current App. DoubleClick opens entries through the
 * tree's own event, so the framework's handler runs. Form work goes through Ui.Invoke, except for
 * message boxes, which Ui.CloseMessageBox handles from another thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json;
using XFrame.Example;
using XFrame.Util;
using XFrame.Win;
using XFrame.Win.Controls;
using XFrame.Win.Forms;
using XFrame.Win.IO4UI;
using Xunit;
using ToolBar = XFrame.Win.Controls.ToolBar;

namespace Tests
{
    public class XFrameTests
    {
        /// <summary>
        /// Two different days used as period values; D2 is the later one.
        /// </summary>
        private static readonly DateTime D1 = new DateTime(2024, 3, 1), D2 = new DateTime(2024, 3, 9);

        /// <summary>
        /// Searches depth-first in child order, matching a child before searching its descendants,
        /// and returns the first control of the type found. Returns null when there is none.
        /// </summary>
        private static T Find<T>(Control parent) where T : Control
        {
            foreach (Control child in parent.Controls)
            {
                T found = child as T ?? Find<T>(child);
                if (found != null) return found;
            }
            return null;
        }

        private static FrmMain ShowMain()
        {
            string folder = Path.Combine(EnvironmentUtil.FolderPath4App, "Config");
            Directory.CreateDirectory(folder);
            // Two menus are written: 甲 with an entry carrying parameter p1 and an entry opening
            // this assembly's MustLoginForm, and 乙 with one entry in NewMain mode. Because the
            // test expects exactly two groups, the XML comment must produce no group.
            File.WriteAllText(Path.Combine(folder, "Menu.config"), "<menus><!-- c --><menu name='甲'>" +
                "<item id='item' name='记录' assembly='XFrame.Example' class='XFrame.Example.FrmRecord' parameter='p1' />" +
                "<item id='gate' name='须登录' assembly='Tests' class='Tests.MustLoginForm' /></menu>" +
                "<menu name='乙'><item id='arr' name='计数' assembly='XFrame.Example' class='XFrame.Example.FrmCount' mode='NewMain' /></menu></menus>");
            return Ui.Invoke(() =>
            {
                // No App is current yet: FrmMain(app) makes its own current.
                App.SetCurrent(null);
                FrmMain main = new FrmMain(new App());
                main.Show();
                return main;
            });
        }

        /// <summary>
        /// Double-clicks the entry as the user does: through the tree's NodeMouseDoubleClick event.
        /// </summary>
        private static void DoubleClick(FrmMain main, int group, int node)
        {
            // Each group's first control is its tree, and node indexes follow the entries' order
            // in Menu.config.
            TreeView tree = (TreeView)Find<ToolBar>(main).ToolBarGroups[group].Controls[0];
            typeof(TreeView).GetMethod("OnNodeMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tree, new object[] { new TreeNodeMouseClickEventArgs(tree.Nodes[node], MouseButtons.Left, 2, 0, 0) });
        }

        [Fact]
        public void MainBuildsGroupsFromMenuConfigAndOpensAnMdiChildOnce()
        {
            FrmMain main = ShowMain();
            Ui.Invoke(() =>
            {
                ToolBar bar = Find<ToolBar>(main);
                Assert.Equal(new[] { "甲", "乙" }, bar.ToolBarGroups.Select(g => g.Text));
                // Only the first group starts expanded. Clicking the second expands it and
                // collapses the first.
                Assert.True(bar.ToolBarGroups[0].Expand);
                typeof(ToolItem).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(bar.ToolBarGroups[1], new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
                Assert.True(bar.ToolBarGroups[1].Expand && !bar.ToolBarGroups[0].Expand);

                DoubleClick(main, 0, 0);
                FrmRecord child = Assert.IsType<FrmRecord>(Assert.Single(main.MdiChildren));
                // The child takes its Name from the entry's id, its Text from name and its
                // Parameter from parameter.
                Assert.Equal(new[] { "item", "记录", "p1" }, new[] { child.Name, child.Text, child.Parameter });
                // A second double-click brings back the same child instead of opening another.
                DoubleClick(main, 0, 0);
                Assert.Same(child, Assert.Single(main.MdiChildren));

                ToolStripItem hide = ((ToolStripMenuItem)main.MainMenuStrip.Items["tsmiView"]).DropDownItems["tsmiLefthand"];
                // Hiding the left bar hides the tool bar's parent and changes the item's text to
                // the show action.
                hide.PerformClick();
                Assert.False(bar.Parent.Visible);
                Assert.Equal("显示左侧栏", hide.Text);
                main.Close();
            });
        }

        [Fact]
        public void NewMainEntryHidesTheMainWindowUntilItCloses()
        {
            FrmMain main = ShowMain();
            Ui.Invoke(() =>
            {
                DoubleClick(main, 1, 0);
                // The NewMain entry opens FrmCount as a top-level form named by its id, not as an
                // MDI child. The main window stays hidden until that form closes.
                Form form = Assert.IsType<FrmCount>(Application.OpenForms["arr"]);
                Assert.False(main.Visible);
                Assert.Empty(main.MdiChildren);
                form.Close();
                Assert.True(main.Visible);
                main.Close();
            });
        }

        [Fact]
        public void FormThatMustLoginIsRefusedOrAsksForTheLoginFirst()
        {
            FrmMain main = ShowMain();
            App app = App.Current<App>();
            // With no LoginForm set, a must-login entry only shows this message. This call runs
            // outside Ui.Invoke because CloseMessageBox performs the click from its own thread
            // while it polls for the box.
            Assert.Equal("您需要登录系统才能操作此功能", Ui.CloseMessageBox(() => DoubleClick(main, 0, 1)));
            Ui.Invoke(() =>
            {
                Assert.Empty(main.MdiChildren);
                // A login form that answers Cancel keeps the entry closed, while one that answers
                // OK lets it open.
                app.LoginForm = new LoginForm { Answer = DialogResult.Cancel };
                DoubleClick(main, 0, 1);
                Assert.Empty(main.MdiChildren);
                app.LoginForm = new LoginForm { Answer = DialogResult.OK };
                DoubleClick(main, 0, 1);
                Assert.IsType<MustLoginForm>(Assert.Single(main.MdiChildren)).Close();
                // Logged in, the form opens without asking: this login form would refuse.
                app.IsLogined = true;
                app.LoginForm = new LoginForm { Answer = DialogResult.Cancel };
                DoubleClick(main, 0, 1);
                Assert.IsType<MustLoginForm>(Assert.Single(main.MdiChildren));
                main.Close();
            });
        }

        /// <summary>
        /// FrmRecord reads the example's record into its fields and 保存 writes them back.
        /// </summary>
        [Fact]
        public void ItemFormReadsAndSubmitsThroughIOProvider()
        {
            FrmRecord form = Ui.Invoke(() =>
            {
                FrmRecord f = new FrmRecord();
                f.Show();
                return f;
            });
            Ui.Invoke(() =>
            {
                // Loading FrmRecord fills its fields: the name 示例, the active box checked, and a
                // period from seven days ago to today.
                Assert.Equal("示例", Find<TextBox>(form).Text);
                Assert.True(Find<CheckBox>(form).Checked);
                Assert.Equal(new[] { DateTime.Today.AddDays(-7), DateTime.Today }, new[] { Find<DatePeriod>(form).MinDate, Find<DatePeriod>(form).MaxDate });

                Find<TextBox>(form).Text = "乙";
                Find<CheckBox>(form).Checked = false;
                Find<DatePeriod>(form).MinDate = D2;
                Find<ToolStrip>(form).Items["tsbSave"].PerformClick();
                // 保存 shows the record it wrote in a sibling control of the text box, as "已保存："
                // followed by JSON.
                string saved = Find<TextBox>(form).Parent.Controls.Cast<Control>().Select(c => c.Text).First(t => t.StartsWith("已保存："));
                XFrame.Example.Record record = JsonConvert.DeserializeObject<XFrame.Example.Record>(saved.Substring("已保存：".Length));
                // The unchecked box is written as "0", and the period's start becomes the record's
                // From.
                Assert.Equal(new[] { "乙", "0" }, new[] { record.Name, record.Active });
                Assert.Equal(D2, record.From);
                form.Close();
            });
        }

        [Fact]
        public void CommaNamesTakeOnlyTheValuesPresentAndCheckBoxesOnlyTheirOwnValues()
        {
            Ui.Invoke(() =>
            {
                FrmRecord form = new FrmRecord();
                // The form's IOProvider is BaseForm's private _iop. The bound fields share the
                // text box's parent.
                IOProvider iop = (IOProvider)typeof(BaseForm).GetField("_iop", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                Control fields = Find<TextBox>(form).Parent;
                Find<DatePeriod>(form).MaxDate = D2;
                Find<CheckBox>(form).Checked = true;
                // From sets MinDate. To is absent, so MaxDate becomes Define.MIN_DATETIME. "x" is
                // not one of the box's values, so it stays checked.
                iop.SetValues(fields, new Dictionary<string, object> { { "From", D1 }, { "Active", "x" } });
                Assert.Equal(D1, Find<DatePeriod>(form).MinDate);
                Assert.Equal(Define.MIN_DATETIME, Find<DatePeriod>(form).MaxDate);
                Assert.True(Find<CheckBox>(form).Checked);

                // In "x,0" the box finds "0", unchecks itself and reads back as "0". A period
                // whose end is MIN_DATETIME yields no To key.
                iop.SetValues(fields, new Dictionary<string, object> { { "Active", "x,0" } });
                Dictionary<string, object> values = iop.GetValues(fields);
                Assert.Equal("0", values["Active"]);
                Assert.Equal(D1, values["From"]);
                Assert.False(values.ContainsKey("To"));
                IO4DatePeriod.Instance.Lock(Find<DatePeriod>(form), true);
                Assert.False(Find<DatePeriod>(form).Enabled);
                form.Dispose();

                // With no container there is no ErrorProvider: the later control of a name is dropped.
                IOProvider bare = new IOProvider();
                Panel panel = new Panel();
                TextBox first = new TextBox { Text = "a" }, second = new TextBox { Text = "b" };
                panel.Controls.AddRange(new Control[] { first, second });
                bare.SetIOProperty(first, new IOProperty("Name", ""));
                bare.SetIOProperty(second, new IOProperty("Name", ""));
                Assert.Equal("a", bare.GetValues(panel)["Name"]);
            });
        }

        [Fact]
        public void ArrangeFormRunsStopsAndStartsAgain()
        {
            FrmCount form = Ui.Invoke(() =>
            {
                FrmCount f = new FrmCount();
                f.Show();
                return f;
            });
            Func<string, ToolStripItem> item = name => Find<ToolStrip>(form).Items[name];
            // The second pass shows that the form can start again after being stopped.
            for (int run = 0; run < 2; run++)
            {
                Ui.Invoke(() => item("tsbStart").PerformClick());
                // WaitFor polls from the test thread and marshals each check to the UI thread,
                // which stays free to run and show the progress.
                Assert.True(Ui.WaitFor(() => Ui.Invoke(() => Find<RichTextBox>(form).Text.Contains("第 2 步"))));
                // While the form runs, only tsbCancel is available; once it has stopped, tsbStart
                // is available again.
                Assert.True(Ui.Invoke(() => item("tsbCancel").Available && !item("tsbStart").Available));
                Ui.Invoke(() => item("tsbCancel").PerformClick());
                Assert.True(Ui.WaitFor(() => Ui.Invoke(() => Find<RichTextBox>(form).Text.Contains("已停止"))));
                Assert.True(Ui.Invoke(() => item("tsbStart").Available));
            }
            Ui.Invoke(() => form.Close());
        }
    }

    public class MustLoginForm : BaseForm
    {
        /// <summary>
        /// Returning true makes the framework check the login before it opens this form.
        /// </summary>
        public override bool IsMustLogin
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Answers as soon as it is shown.
    /// </summary>
    public class LoginForm : Form
    {
        /// <summary>
        /// The result the form gives as soon as it is shown.
        /// </summary>
        public DialogResult Answer;

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            // Setting DialogResult on a modally shown form closes it, so the login dialog returns
            // Answer at once.
            DialogResult = Answer;
        }
    }
}
