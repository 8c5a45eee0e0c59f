using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using AccountReconciliationApp1;
using Xunit;
using static AccountReconciliationApp.Tests.TestHelpers;

namespace AccountReconciliationApp.Tests
{
    public class Form2Tests : IDisposable
    {
        private readonly Form2 form2;
        private readonly DataGridView grid;

        public Form2Tests()
        {
            File.WriteAllText("password.txt", "123456");
            form2 = new Form2("123456", null); // 与 Form1 进入程序时一样创建
            form2.Show();
            form2.DataSavePath = NewTempFolder() + Path.DirectorySeparatorChar;
            grid = Field<DataGridView>(form2, "dataGridView");
        }

        public void Dispose()
        {
            form2.Dispose();
        }

        private DataGridViewRow Product(string name)
        {
            return grid.Rows.Cast<DataGridViewRow>().First(r => (string)r.Cells[0].Value == name);
        }

        // 劲酒：库存 10，剩余 4，单价 15元
        private void EditStock()
        {
            DataGridViewRow row = Product("劲酒");
            row.Cells["Column1"].Value = "10";
            row.Cells["Column3"].Value = "4";
            Call(form2, "DataGridView_CellEndEdit", grid, new DataGridViewCellEventArgs(3, row.Index));
        }

        private TextBox Remark => Field<Panel>(form2, "dataEntryPanel").Controls.OfType<TextBox>().Single(t => t.Name == "txtRemark");

        [Fact]
        public void EditingStockRecomputesSoldSettlementAndTotals()
        {
            EditStock();

            Assert.Equal("6", Product("劲酒").Cells["Column4"].Value);
            Assert.Equal("90元", Product("劲酒").Cells["Column6"].Value);
            Assert.Equal("90.0元", Product("合计").Cells["Column6"].Value); // 其他行 0×2.5 带来一位小数
            Assert.Equal("合计: 90.0元", Field<Label>(form2, "totalLabel").Text);
            Assert.Equal(90m, form2.GetSettlementAmountFromTotalRow());
            Assert.Equal(90m, form2.GetTotalAmountFromDataGridView());
        }

        [Fact]
        public void AddedProductGoesAboveTotalRow()
        {
            EditStock();

            form2.AddProduct("Cola", "3.5");

            var names = grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => (string)r.Cells[0].Value).ToList();
            Assert.Equal(new[] { "Cola", "合计" }, names.Skip(names.Count - 2));
        }

        [Fact]
        public void RightClickDeleteRemovesRow()
        {
            Rectangle cell = grid.GetCellDisplayRectangle(0, 0, false);
            Call(grid, "OnMouseDown", new MouseEventArgs(MouseButtons.Right, 1, cell.X + 5, cell.Y + 5, 0)); // 经过表格自己的鼠标处理
            Application.DoEvents();

            var messages = Answering(() => Field<ContextMenuStrip>(form2, "contextMenuStrip").Items[0].PerformClick());

            Assert.Equal(new[] { "确定要删除选中的行吗？", "删除成功！" }, messages);
            Assert.DoesNotContain(grid.Rows.Cast<DataGridViewRow>(), r => (string)r.Cells[0].Value == "瑞丽江");
        }

        [Fact]
        public void SavedSheetIsUploadedAndComesBackWhole()
        {
            EditStock();
            form2.amountTextBox1.Text = "888.5";
            form2.consumptionTextBox.Text = "20";
            Remark.Text = "交班备注";

            var messages = Answering(() => Click(form2, "SaveButton_Click"));

            Assert.Equal(new[] { "数据保存成功！", "文件上传到OSS成功！" }, messages);
            string file = Directory.GetFiles(form2.DataSavePath, "*.csv").Single();
            Assert.Equal(File.ReadAllText(file), File.ReadAllText(Path.Combine("oss", "example-bucket", Path.GetFileName(file))));
            Assert.All(File.ReadAllLines(file), line => Assert.Equal(15, line.Split(',').Length));
            Assert.EndsWith("Settlement Amount: 90.0", form2.ReadDataFromFile(file));

            form2.amountTextBox1.Text = form2.consumptionTextBox.Text = Remark.Text = "";
            Product("劲酒").Cells["Column1"].Value = null;
            messages = Answering(() => Field<ComboBox>(form2, "savedTablesComboBox").SelectedIndex = 0);

            Assert.Empty(messages);
            Assert.Equal("888.5", form2.amountTextBox1.Text);
            Assert.Equal("20", form2.consumptionTextBox.Text);
            Assert.Equal("交班备注", Remark.Text);
            Assert.Equal("10", Product("劲酒").Cells["Column1"].Value);
            Assert.Equal("90.0元", Field<TextBox>(form2, "amountTextBox4").Text);
            DataGridView expenses = Class1.GetDataGridView(Field<Panel>(form2, "dataEntryPanel"));
            Assert.DoesNotContain(expenses.Rows.Cast<DataGridViewRow>(), r => "888.5".Equals(r.Cells[0].Value) || "20".Equals(r.Cells[1].Value));
        }

        [Fact]
        public void UpdateDataSyncsLocalAndCloudBothWays()
        {
            string bucket = Path.Combine("oss", "example-bucket");
            if (Directory.Exists("oss")) Directory.Delete("oss", true);
            Directory.CreateDirectory(bucket);
            File.WriteAllText(Path.Combine(bucket, "云端.csv"), "名称\n云端");
            string[] firstPage = Enumerable.Range(0, 100).Select(i => i.ToString("D3")).ToArray(); // 云端.csv 排在第二页
            foreach (string name in firstPage) File.WriteAllText(Path.Combine(bucket, name + ".csv"), "");
            File.WriteAllText(Path.Combine(form2.DataSavePath, "本地.csv"), "名称\n本地");

            var messages = Answering(() => Click(form2, "UpdateDataButton_Click"));

            Assert.Equal(new[] { "本地文件 本地.csv 上传到OSS成功！", "数据更新完成！" }, messages);
            Assert.Equal("名称\n本地", File.ReadAllText(Path.Combine(bucket, "本地.csv")));
            Assert.Equal("名称\n云端", File.ReadAllText(Path.Combine(form2.DataSavePath, "云端.csv")));
            Assert.Equal(firstPage.Concat(new[] { "本地", "云端" }).OrderBy(s => s), Field<ComboBox>(form2, "savedTablesComboBox").Items.Cast<string>().OrderBy(s => s));
        }

        [Fact]
        public void CalculateSumsExpenseListIntoReconciliation()
        {
            Panel dataEntryPanel = Field<Panel>(form2, "dataEntryPanel");
            DataGridView expenses = Class1.GetDataGridView(dataEntryPanel);
            Control expensePanel = expenses.Parent;
            Assert.DoesNotContain(dataEntryPanel.Controls.Cast<Control>(), c => c != expensePanel && c.Bounds.IntersectsWith(expensePanel.Bounds));
            expenses.Rows.Add("水电", "50元");
            expenses.Rows.Add("杂费", "25");
            form2.amountTextBox1.Text = "1000";
            form2.amountTextBox2.Text = "100";
            Field<TextBox>(form2, "amountTextBox4").Text = "90元";
            form2.amountTextBox8.Text = "10";
            form2.amountTextBox10.Text = "5";
            form2.consumptionTextBox.Text = "20";

            Click(form2, "CalculateButton_Click");

            Assert.Equal("75", form2.amountTextBox6.Text);
            Assert.Equal("915", form2.amountTextBox7.Text);
            Assert.Equal("880", form2.amountTextBox11.Text);
        }

        [Fact]
        public void PasswordDialogGuardsReconciliationAndDelete()
        {
            Func<string, Action<Form>> enter = password => dialog =>
            {
                dialog.Controls.OfType<TextBox>().Single().Text = password;
                ((Button)dialog.AcceptButton).PerformClick();
            };
            Panel cover = Field<Panel>(form2, "reconciliationPanel");
            var messages = Answering(() => Click(form2, "ReconciliationButton_Click"), dialog => ((Button)dialog.CancelButton).PerformClick());
            Assert.Equal(new[] { "密码错误，请重新输入。" }, messages);
            Assert.True(cover.Visible);
            messages = Answering(() => Click(form2, "ReconciliationButton_Click"), enter("000000"));
            Assert.Equal(new[] { "密码错误，请重新输入。" }, messages);
            Assert.True(cover.Visible);
            Answering(() => Click(form2, "ReconciliationButton_Click"), enter("123456"));
            Assert.False(cover.Visible);

            Call(form2, "SaveMultipleDataGridViewsToFile");
            Call(form2, "UpdateSavedTablesComboBox");
            Answering(() => Field<ComboBox>(form2, "savedTablesComboBox").SelectedIndex = 0);
            string file = Directory.GetFiles(form2.DataSavePath).Single();
            foreach (string password in new[] { "000000", "123456" })
            {
                messages = Answering(() => Click(form2, "DeleteButton_Click"), enter(password));
                Assert.Equal(password == "123456" ? "删除成功！" : "密码错误，删除失败！", messages.Single());
                Assert.Equal(password != "123456", File.Exists(file));
            }
        }

        [Fact]
        public void ClosingMainWindowEndsProgramOnce()
        {
            Assert.Equal(true, RunIsolated(CloseMainWindow));
        }

        private static void CloseMainWindow()
        {
            var start = new Form();
            start.Show();
            var main = new Form2("123456", null);
            main.Show();
            main.Close();
            Application.DoEvents();
            AppDomain.CurrentDomain.SetData("result", main.IsDisposed && start.IsDisposed);
        }
    }
}
