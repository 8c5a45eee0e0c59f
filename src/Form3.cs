using System;
using System.Drawing;
using System.Windows.Forms;

namespace AccountReconciliationApp
{
    // 设置窗口：修改密码和密码提示，新增商品
    public class Form3 : Form
    {
        public string CurrentPassword { get; set; } // 当前密码
        public string PasswordHint { get; set; } // 密码提示
        public bool IsConfirmed { get; private set; }
        public string NewPassword { get; private set; }
        public string NewPasswordHint { get; private set; }

        // 新增商品事件，参数为（商品名称，单价）
        public event EventHandler<Tuple<string, string>> OnProductAdded;

        private TextBox currentPasswordTextBox;
        private Label hintLabel;
        private TextBox newPasswordTextBox;
        private TextBox newHintTextBox;
        private TextBox productNameTextBox;
        private TextBox productPriceTextBox;

        public Form3()
        {
            this.Text = "设置";
            this.Size = new Size(340, 320);
            this.StartPosition = FormStartPosition.CenterParent;

            currentPasswordTextBox = AddTextBox("当前密码：", 20, '*');
            hintLabel = new Label();
            hintLabel.Location = new Point(100, 45);
            hintLabel.Size = new Size(200, 20);
            this.Controls.Add(hintLabel);
            newPasswordTextBox = AddTextBox("新密码：", 70, '*');
            newHintTextBox = AddTextBox("新密码提示：", 100, '\0');

            AddButton("确定", 130, ConfirmButton_Click);

            productNameTextBox = AddTextBox("商品名称：", 180, '\0');
            productPriceTextBox = AddTextBox("单价：", 210, '\0');

            AddButton("新增商品", 240, AddProductButton_Click);

            this.Load += (s, e) => hintLabel.Text = "提示：" + PasswordHint;
        }

        private TextBox AddTextBox(string caption, int top, char passwordChar)
        {
            Label label = new Label();
            label.Text = caption;
            label.Location = new Point(10, top + 3);
            label.Size = new Size(90, 20);
            this.Controls.Add(label);

            TextBox textBox = new TextBox();
            textBox.Location = new Point(100, top);
            textBox.Size = new Size(200, 20);
            textBox.PasswordChar = passwordChar;
            this.Controls.Add(textBox);
            return textBox;
        }

        private void AddButton(string text, int top, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.Location = new Point(100, top);
            button.Click += click;
            this.Controls.Add(button);
        }

        private void ConfirmButton_Click(object sender, EventArgs e)
        {
            if (currentPasswordTextBox.Text != CurrentPassword)
            {
                MessageBox.Show("当前密码错误！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (string.IsNullOrEmpty(newPasswordTextBox.Text))
            {
                MessageBox.Show("新密码不能为空！", "错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            NewPassword = newPasswordTextBox.Text;
            NewPasswordHint = newHintTextBox.Text;
            IsConfirmed = true;
            this.Close();
        }

        private void AddProductButton_Click(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(productNameTextBox.Text) && !string.IsNullOrEmpty(productPriceTextBox.Text))
            {
                OnProductAdded?.Invoke(this, Tuple.Create(productNameTextBox.Text, productPriceTextBox.Text));
            }
        }
    }
}
