using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace WindowsFormsApp2进行最后测试密码隐藏
{
    // 自动更新：更新文件第一行是最新版本号，第二行是安装程序地址
    public class AutoUpdater
    {
        private readonly string currentVersion;
        private string installerUrl;

        public AutoUpdater(string currentVersion)
        {
            this.currentVersion = currentVersion;
        }

        public async Task<bool> CheckForUpdatesAsync()
        {
            string updateUrl = ConfigurationManager.AppSettings["UpdateUrl"];
            using (WebClient client = new WebClient())
            {
                string[] lines = (await client.DownloadStringTaskAsync(updateUrl))
                    .Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                installerUrl = lines[1].Trim();
                return new Version(lines[0].Trim()) > new Version(currentVersion);
            }
        }

        public async Task DownloadAndInstallUpdateAsync()
        {
            // 下载安装程序到临时文件夹，启动后退出本程序
            string installerPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(new Uri(installerUrl).LocalPath));
            using (WebClient client = new WebClient())
            {
                await client.DownloadFileTaskAsync(installerUrl, installerPath);
            }
            Process.Start(installerPath);
            Application.Exit();
        }
    }
}
