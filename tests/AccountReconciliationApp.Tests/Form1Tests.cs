using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static AccountReconciliationApp.Tests.TestHelpers;

namespace AccountReconciliationApp.Tests
{
    public class Form1Tests
    {
        public Form1Tests()
        {
            File.Delete("password.txt");
        }

        [Fact]
        public void EnterOpensMainWindowWithDefaultProducts()
        {
            var form1 = new Form1();
            Assert.Equal("123456", File.ReadAllText("password.txt"));
            Assert.Equal(new[] { "进入程序", "设置" }, form1.Controls.OfType<Button>().Select(b => b.Text));

            Click(form1, "EnterButton_Click");

            Form2 form2 = Field<Form2>(form1, "mainForm");
            DataGridView grid = Field<DataGridView>(form2, "dataGridView");
            var products = grid.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow && (string)r.Cells[0].Value != "合计").ToList();
            Assert.Equal(24, products.Count);
            Assert.Equal("瑞丽江", products[0].Cells["Column0"].Value);
            Assert.Equal("3元", products[0].Cells["Column5"].Value);
            Assert.Equal("15元", products.Single(r => (string)r.Cells[0].Value == "劲酒").Cells["Column5"].Value);
            using (var plain = new Form2()) // 无参构造得到同样的主窗口
            {
                Assert.Equal(grid.Rows.Count, Field<DataGridView>(plain, "dataGridView").Rows.Count);
            }
            form2.Dispose();
        }

        [Fact]
        public void SettingsAddsProductRefusesWrongPasswordAndSavesNewOne()
        {
            var form1 = new Form1();
            Click(form1, "EnterButton_Click");
            Form2 form2 = Field<Form2>(form1, "mainForm");
            bool stayedOpen = false;

            var messages = Answering(() => Click(form1, "SettingsButton_Click"), dialog =>
            {
                var form3 = (Form3)dialog;
                Field<TextBox>(form3, "productNameTextBox").Text = "矿泉水";
                Field<TextBox>(form3, "productPriceTextBox").Text = "1.5";
                form3.Controls.OfType<Button>().Single(b => b.Text == "新增商品").PerformClick();

                Field<TextBox>(form3, "currentPasswordTextBox").Text = "000000";
                Field<TextBox>(form3, "newPasswordTextBox").Text = "654321";
                Button confirm = form3.Controls.OfType<Button>().Single(b => b.Text == "确定");
                confirm.PerformClick();
                stayedOpen = form3.Visible && !form3.IsConfirmed;

                Field<TextBox>(form3, "currentPasswordTextBox").Text = "123456";
                confirm.PerformClick();
            });

            Assert.True(stayedOpen);
            Assert.Equal(new[] { "当前密码错误！", "密码修改成功！" }, messages);
            Assert.Equal("654321", File.ReadAllText("password.txt"));
            DataGridView grid = Field<DataGridView>(form2, "dataGridView");
            DataGridViewRow added = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[0].Value == "矿泉水");
            Assert.Equal("1.5元", added.Cells["Column5"].Value);
            form2.Dispose();
        }
    }
}
