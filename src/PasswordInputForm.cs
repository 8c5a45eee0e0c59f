using System;
using System.Drawing;
using System.Windows.Forms;

namespace AccountReconciliationApp
{
    // 密码输入窗口：只负责输入，比较由调用方完成
    public class PasswordInputForm : Form
    {
        private TextBox passwordTextBox;

        public string Password
        {
            get { return passwordTextBox.Text; }
        }

        public PasswordInputForm()
        {
            this.Text = "请输入密码";
            this.Size = new Size(300, 150);
            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;

            passwordTextBox = new TextBox();
            passwordTextBox.Location = new Point(40, 20);
            passwordTextBox.Size = new Size(200, 20);
            passwordTextBox.PasswordChar = '*';
            this.Controls.Add(passwordTextBox);

            Button okButton = new Button();
            okButton.Text = "确定";
            okButton.Location = new Point(40, 60);
            okButton.DialogResult = DialogResult.OK;
            this.Controls.Add(okButton);

            Button cancelButton = new Button();
            cancelButton.Text = "取消";
            cancelButton.Location = new Point(165, 60);
            cancelButton.DialogResult = DialogResult.Cancel;
            this.Controls.Add(cancelButton);

            this.AcceptButton = okButton;
            this.CancelButton = cancelButton;
        }
    }
}
