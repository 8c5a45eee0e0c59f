/*
 * Runs the program's start window. On construction it reads a password from a text file, creating
 * the file with a default if it is absent, and builds its two buttons in code. On load it centres
 * itself and asks the updater whether a newer version exists. Enter hands the password and hint to
 * Form2 and hides this window. Settings opens Form3 modally, forwards product additions to that
 * Form2 if one exists, and saves a confirmed new password back to the file.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading.Tasks;

namespace AccountReconciliationApp
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Kept in memory and rewritten to the password file whenever Settings confirms a change.
        /// </summary>
        private string password; // 初始密码
        /// <summary>
        /// Assigned only in SettingsButton_Click, so it is null until a confirmed settings change
        /// supplies a non-empty hint in this run.
        /// </summary>
        private string passwordHint; // 密码提示
        private Form2 mainForm; // 主窗口引用

        // 更新器引用
        private WindowsFormsApp2进行最后测试密码隐藏.AutoUpdater _autoUpdater;
        private const string CurrentVersion = "1.0.1"; // 定义当前程序版本号
        private string passwordFilePath = "password.txt"; // 密码文件路径
        public Form1()
        {
            // 尝试读取密码文件
            if (File.Exists(passwordFilePath))
            {
                // Takes the whole file content as the password; the relative path resolves against
                // the current working directory.
                password = File.ReadAllText(passwordFilePath);
            }
            else
            {
                password = "123456"; // 如果文件不存在，使用默认密码
                // Writing the default now means the next launch reads the same value from the
                // file.
                File.WriteAllText(passwordFilePath, password); // 创建新文件
            }
            InitializeComponent();
            // Replaces the designer's client size with a 300x300 outer window size.
            this.Size = new System.Drawing.Size(300, 300); // 设置窗口大小为300x300像素
            this.Icon = new System.Drawing.Icon("TB.ico");
            this.Text = "交班对账"; // 设置窗口标题
            // 创建按钮
            Button startButton = new Button();
            startButton.Text = "进入程序";
            startButton.Location = new System.Drawing.Point(50, 50);
            startButton.Size = new System.Drawing.Size(200, 50);
            startButton.Click += new EventHandler(EnterButton_Click);

            // 创建设置按钮
            Button settingsButton = new Button();
            settingsButton.Text = "设置";
            settingsButton.Location = new System.Drawing.Point(50, 150);
            settingsButton.Size = new System.Drawing.Size(200, 50);
            settingsButton.Click += new EventHandler(SettingsButton_Click);

            // 将按钮添加到窗口
            this.Controls.Add(startButton);
            this.Controls.Add(settingsButton);
        }

        private void EnterButton_Click(object sender, EventArgs e)
        {
            // 创建并传递当前密码和提示给 Form2
            mainForm = new Form2(password, passwordHint);
            // Assigned to mainForm so the Settings handler can reach this instance later.
            mainForm.Show();
            // Hidden rather than closed, so this window and its mainForm reference stay alive.
            this.Hide();
        }

        private void SettingsButton_Click(object sender, EventArgs e)
        {
            Form3 settingsForm = new Form3();
            settingsForm.CurrentPassword = password;
            settingsForm.PasswordHint = passwordHint;
            // 添加产品增加事件处理
            settingsForm.OnProductAdded += (s, productInfo) => 
            {
                // 检查主窗口是否已创建
                if (mainForm != null)
                {
                    // Runs only if Enter was clicked earlier in this run; otherwise this handler
                    // drops the product.
                    mainForm.AddProduct(productInfo.Item1, productInfo.Item2);
                }
            };
            // Blocks until Form3 closes, so IsConfirmed and NewPassword are read after the user
            // finishes.
            settingsForm.ShowDialog();

            if (settingsForm.IsConfirmed)
            {
                password = settingsForm.NewPassword;
                // A null or empty new hint leaves the previous hint in place.
                if (!string.IsNullOrEmpty(settingsForm.NewPasswordHint))
                {
                    passwordHint = settingsForm.NewPasswordHint;
                }
                MessageBox.Show("密码修改成功！");
                // 保存新密码到文件
                File.WriteAllText(passwordFilePath, password);
            }
            settingsForm.Dispose(); // 用 ShowDialog 显示的窗口关闭后不会自动释放
        }

        private async void Form1_Load(object sender, EventArgs e)
        {
            // 获取屏幕的工作区域
            Rectangle screen = Screen.PrimaryScreen.WorkingArea;

            // 计算窗口的左上角位置
            int left = (screen.Width - this.Width) / 2;
            // Integer division, e.g. a 1920x1040 work area and a 300x300 window give (810, 370).
            int top = (screen.Height - this.Height) / 2;

            // 设置窗口的位置
            this.Location = new Point(left, top);
            
            // 传入当前版本号初始化AutoUpdater
            _autoUpdater = new WindowsFormsApp2进行最后测试密码隐藏.AutoUpdater(CurrentVersion);
            // Awaited so the window stays responsive while the update check runs.
            await CheckForUpdatesAsync();
        }

        private async Task CheckForUpdatesAsync()
        {
            // Any exception from the check or the download is shown as a message box, so it does
            // not escape the async void Load handler.
            try
            {
                bool updateAvailable = await _autoUpdater.CheckForUpdatesAsync();
                if (updateAvailable)
                {
                    var result = MessageBox.Show("发现新版本，是否立即更新？", "更新提示", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                    // 如果用户点击"是"，则开始下载并安装更新
                    if (result == DialogResult.Yes)
                    {
                        await _autoUpdater.DownloadAndInstallUpdateAsync();
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show($"检查更新时出错: {ex.Message}", "更新错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
