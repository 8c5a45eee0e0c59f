using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using WindowsFormsApp2进行最后测试密码隐藏;
using Xunit;
using static AccountReconciliationApp.Tests.TestHelpers;

namespace AccountReconciliationApp.Tests
{
    public class AutoUpdaterTests
    {
        [Fact]
        public void ComparesVersionsThenDownloadsAndStartsInstaller()
        {
            string site = NewTempFolder();
            string installer = "installer-" + Guid.NewGuid().ToString("N") + ".exe";
            File.Copy("AccountReconciliationApp.exe", Path.Combine(site, installer));
            Process server = StartPython("-m http.server 0 --bind 127.0.0.1", site, out string serving);
            string url = Regex.Match(serving, @"http://[^/]+/").Value;
            File.WriteAllText(Path.Combine(site, "update.txt"), "1.0.10\n" + url + installer);
            string installed = Path.Combine(Path.GetTempPath(), installer);
            try
            {
                Assert.Equal(false, RunIsolated(Update, "1.0.10", "UpdateUrl", url + "update.txt"));
                Assert.False(File.Exists(installed));

                Assert.Equal(true, RunIsolated(Update, "1.0.9", "UpdateUrl", url + "update.txt"));
                Assert.Equal(File.ReadAllBytes(Path.Combine(site, installer)), File.ReadAllBytes(installed));
                Assert.Equal(0, Run("pgrep", "-f " + installer)); // 安装程序已启动
            }
            finally
            {
                Run("pkill", "-f " + installer);
                server.Kill();
                File.Delete(installed);
            }
        }

        // 有新版本时下载、启动安装程序并退出（只退出这个应用程序域）
        private static void Update()
        {
            var updater = new AutoUpdater((string)AppDomain.CurrentDomain.GetData("data"));
            bool available = Wait(() => updater.CheckForUpdatesAsync());
            if (available)
            {
                Wait(async () => { await updater.DownloadAndInstallUpdateAsync(); return true; });
            }
            AppDomain.CurrentDomain.SetData("result", available);
        }

        private static int Run(string command, string arguments)
        {
            var process = Process.Start(new ProcessStartInfo(command, arguments) { UseShellExecute = false, RedirectStandardOutput = true });
            process.WaitForExit();
            return process.ExitCode;
        }
    }
}
