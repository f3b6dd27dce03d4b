using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using XFrame.Util;
using XFrame.Win;
using XFrame.Win.Controls;
using XFrame.Win.Forms;
using Xunit;
using ToolBar = XFrame.Win.Controls.ToolBar;

namespace Tests
{
    public class XFrameTests
    {
        private static readonly DateTime D1 = new DateTime(2024, 3, 1), D2 = new DateTime(2024, 3, 9);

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
            File.WriteAllText(Path.Combine(folder, "Menu.config"), "<menus><!-- c --><menu name='甲'>" +
                "<item id='item' name='记录' assembly='Tests' class='Tests.XItemForm' parameter='p1' /></menu>" +
                "<menu name='乙'><item id='arr' name='计算' assembly='Tests' class='Tests.XArrangeForm' mode='NewMain' /></menu></menus>");
            return Ui.Invoke(() =>
            {
                App app = new App();
                App.SetCurrent(app);
                FrmMain main = new FrmMain(app);
                main.Show();
                return main;
            });
        }

        /// <summary>
        /// Double-clicks the entry as the user does: through the tree's NodeMouseDoubleClick event.
        /// </summary>
        private static void DoubleClick(FrmMain main, int group, int node)
        {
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
                Assert.True(bar.ToolBarGroups[0].Expand);
                typeof(ToolItem).GetMethod("OnMouseClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(bar.ToolBarGroups[1], new object[] { new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0) });
                Assert.True(bar.ToolBarGroups[1].Expand && !bar.ToolBarGroups[0].Expand);

                DoubleClick(main, 0, 0);
                XItemForm child = Assert.IsType<XItemForm>(Assert.Single(main.MdiChildren));
                Assert.Equal(new[] { "item", "记录", "p1" }, new[] { child.Name, child.Text, child.Parameter });
                DoubleClick(main, 0, 0);
                Assert.Same(child, Assert.Single(main.MdiChildren));

                ToolStripItem hide = ((ToolStripMenuItem)main.MainMenuStrip.Items["tsmiView"]).DropDownItems["tsmiLefthand"];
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
                Form form = Assert.IsType<XArrangeForm>(Application.OpenForms["arr"]);
                Assert.False(main.Visible);
                Assert.Empty(main.MdiChildren);
                form.Close();
                Assert.True(main.Visible);
                main.Close();
            });
        }

        [Fact]
        public void ItemFormReadsAndSubmitsThroughIOProvider()
        {
            XItemForm form = Ui.Invoke(() =>
            {
                XItemForm f = new XItemForm();
                f.Record = new XRecord { Name = "甲", Active = "1", From = D1, To = D2 };
                f.Show();
                return f;
            });
            Ui.Invoke(() =>
            {
                Assert.Equal("甲", form.Box.Text);
                Assert.True(form.Check.Checked);
                Assert.Equal(new[] { D1, D2 }, new[] { form.Period.MinDate, form.Period.MaxDate });

                form.Box.Text = "乙";
                form.Check.Checked = false;
                form.Period.MinDate = D2;
                form.Press("tsbSave");
                Assert.Equal("乙", form.Record.Name);
                Assert.Equal("0", form.Record.Active);
                Assert.Equal(D2, form.Record.From);
                form.Close();
            });
        }

        [Fact]
        public void CommaNamesTakeOnlyTheValuesPresentAndCheckBoxesOnlyTheirOwnValues()
        {
            Ui.Invoke(() =>
            {
                XItemForm form = new XItemForm();
                form.Period.MaxDate = D2;
                form.Check.Checked = true;
                form.Iop.SetValues(form.Fields, new Dictionary<string, object> { { "From", D1 }, { "Active", "x" } });
                Assert.Equal(D1, form.Period.MinDate);
                Assert.Equal(Define.MIN_DATETIME, form.Period.MaxDate);
                Assert.True(form.Check.Checked);

                form.Iop.SetValues(form.Fields, new Dictionary<string, object> { { "Active", "x,0" } });
                Dictionary<string, object> values = form.Iop.GetValues(form.Fields);
                Assert.Equal("0", values["Active"]);
                Assert.Equal(D1, values["From"]);
                Assert.False(values.ContainsKey("To"));
                form.Dispose();
            });
        }

        [Fact]
        public void ArrangeFormRunsStopsAndStartsAgain()
        {
            XArrangeForm form = Ui.Invoke(() =>
            {
                XArrangeForm f = new XArrangeForm();
                f.Show();
                return f;
            });
            for (int run = 0; run < 2; run++)
            {
                Ui.Invoke(() => form.Item("tsbStart").PerformClick());
                Assert.True(Ui.WaitFor(() => Ui.Invoke(() => form.Messages.Contains("step 3"))));
                Assert.True(Ui.Invoke(() => form.Item("tsbCancel").Available && !form.Item("tsbStart").Available));
                Ui.Invoke(() => form.Item("tsbCancel").PerformClick());
                Assert.True(Ui.WaitFor(() => Ui.Invoke(() => form.Messages.Contains("已停止"))));
                Assert.True(Ui.Invoke(() => form.Item("tsbStart").Available));
            }
            Ui.Invoke(() => form.Close());
        }
    }
}
