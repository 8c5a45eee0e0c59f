using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;
using static AccountReconciliationApp.Tests.TestHelpers;

namespace AccountReconciliationApp.Tests
{
    public class QueryTests
    {
        [Fact]
        public void QuerySumsTakingsInRangeAndReportsSqlErrors()
        {
            string data = NewTempFolder();
            File.WriteAllText(Path.Combine(data, "b006.csv"),
                "dtInputTime,aAmt\n2026-12-01 08:00:00,10.50\n2026-12-01 12:00:00,20.25\n2026-12-02 09:00:00,100\n");
            Process server = StartPython($"\"{RepoPath("stubs/sqlserver/tds_server.py")}\" 0 \"{data}\"", data, out string listening);
            string dbServer = "127.0.0.1," + listening.Split(':').Last();
            Tuple<decimal?[], string[]> running, stopped;
            try
            {
                running = (Tuple<decimal?[], string[]>)RunIsolated(Query, null, "DbServer", dbServer);
            }
            finally
            {
                server.Kill();
                server.WaitForExit();
            }
            stopped = (Tuple<decimal?[], string[]>)RunIsolated(Query, null, "DbServer", dbServer);

            Assert.Equal(new decimal?[] { 30.75m, 0m }, running.Item1);
            Assert.Empty(running.Item2);
            Assert.Equal(new decimal?[] { null, null }, stopped.Item1);
            Assert.Equal(Enumerable.Repeat("查询数据库时出现 SQL 错误，请稍后重试或联系管理员。", 2), stopped.Item2);
        }

        // 一天之内的两笔，和一段没有数据的日子
        private static void Query()
        {
            var form2 = new Form2("123456", null);
            var amounts = new List<decimal?>();
            Func<DateTime, DateTime, decimal?> query = (start, end) => Wait(() => (Task<decimal?>)Call(form2, "QueryDatabaseAsync", start, end));
            var messages = Answering(() =>
            {
                amounts.Add(query(new DateTime(2026, 12, 1), new DateTime(2026, 12, 1, 23, 59, 59)));
                amounts.Add(query(new DateTime(2025, 1, 1), new DateTime(2025, 1, 2)));
            });
            AppDomain.CurrentDomain.SetData("result", Tuple.Create(amounts.ToArray(), messages.ToArray()));
        }
    }
}
