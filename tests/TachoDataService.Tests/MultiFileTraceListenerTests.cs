using System;
using System.IO;
using Selriren.Base.Common.Helpers.Logger;
using Xunit;

namespace TachoDataService.Tests
{
    public class MultiFileTraceListenerTests
    {
        [Fact]
        public void TaggedMessagesGoToTheirFileAndOthersToDefault()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            var main = Path.Combine(dir, "main.log");
            var sql = Path.Combine(dir, "sql.log");
            using (var listener = new MultiFileTraceListener("[DEFAULT]" + main + ";[SQL]" + sql))
            {
                listener.WriteLine("[SQL]select 1");
                listener.WriteLine("[UNKNOWN]tagged but not configured");
                listener.WriteLine("plain message");
            }

            var sqlText = File.ReadAllText(sql);
            var mainText = File.ReadAllText(main);
            Assert.Contains("]  select 1", sqlText);
            Assert.DoesNotContain("plain message", sqlText);
            Assert.Contains("[UNKNOWN]tagged but not configured", mainText);
            Assert.Contains("]  plain message", mainText);
            Assert.DoesNotContain("select 1", mainText);
        }

        [Fact]
        public void FirstFileBecomesDefaultWhenNoneIsNamed()
        {
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            var sql = Path.Combine(dir, "sql.log");
            using (var listener = new MultiFileTraceListener("[SQL]" + sql))
            {
                listener.WriteLine("plain message");
            }

            Assert.Contains("plain message", File.ReadAllText(sql));
        }
    }
}
