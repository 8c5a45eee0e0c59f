using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AccountReconciliationApp;

namespace AccountReconciliationApp1
{
    // 支出列表：在交班界面商品表格右侧新建面板，放置“支出”标题和支出表格
    public class Class1
    {
        private const string DataGridViewName = "class1DataGridView";

        public static DataGridView CreateNewPanelWithTextBoxAndDataGridView(Panel parentPanel, Form2 form)
        {
            Panel newPanel = new Panel();
            newPanel.Location = new Point(800, 155); // 商品表格右侧、备注框下方、对账金额框左侧的空位
            newPanel.Size = new Size(242, 500);
            parentPanel.Controls.Add(newPanel);

            TextBox titleTextBox = new TextBox();
            titleTextBox.Text = "支出";
            titleTextBox.ReadOnly = true;
            titleTextBox.TextAlign = HorizontalAlignment.Center;
            titleTextBox.Font = new Font("宋体", 12, FontStyle.Bold);
            titleTextBox.Dock = DockStyle.Top;

            DataGridView newDataGridView = new DataGridView();
            newDataGridView.Name = DataGridViewName;
            newDataGridView.Dock = DockStyle.Fill;
            newDataGridView.Columns.Add("NewColumn1", "支出");
            newDataGridView.Columns.Add("NewColumn2", "金额");
            newDataGridView.RowHeadersWidth = 30;
            newDataGridView.Columns["NewColumn1"].Width = 100;
            newDataGridView.Columns["NewColumn2"].Width = 90;

            // 先加填充的表格，再加停靠顶部的标题
            newPanel.Controls.Add(newDataGridView);
            newPanel.Controls.Add(titleTextBox);
            return newDataGridView;
        }

        public static DataGridView GetDataGridView(Panel parentPanel)
        {
            return parentPanel.Controls.Find(DataGridViewName, true).OfType<DataGridView>().FirstOrDefault();
        }
    }
}
