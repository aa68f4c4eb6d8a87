/*
 * Tests a trace listener that routes each message by a leading bracketed tag to one of several log
 * files. The files are configured as semicolon-separated [TAG]path pairs, and [DEFAULT], or else
 * the first file, takes untagged messages and messages with unknown tags. The files are read only
 * after the using block has disposed the listener. The last test swaps in a writer with a slow
 * Flush to check that a write never reaches the writer while a flush is running.
 */
using System;
using System.IO;
using System.Threading;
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
            // Routed messages lose their tag and follow a prefix that ends in a bracket and two
            // spaces; a message with an unconfigured tag keeps its tag and lands in the default
            // file.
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
            // Only an [SQL] file is configured, yet the plain message is written to it.
            using (var listener = new MultiFileTraceListener("[SQL]" + sql))
            {
                listener.WriteLine("plain message");
            }

            Assert.Contains("plain message", File.ReadAllText(sql));
        }

        /// <summary>A writer whose flush takes a while and that notes a write during it.</summary>
        private sealed class SlowFlushWriter : StringWriter
        {
            /// <summary>
            /// Set as soon as Flush starts, so the test can wait until a flush is under way.
            /// </summary>
            public readonly ManualResetEventSlim Flushing = new ManualResetEventSlim();
            /// <summary>
            /// Volatile because the flush and the write may run on different threads.
            /// </summary>
            public volatile bool InFlush, WrittenDuringFlush;

            public override void Flush()
            {
                InFlush = true;
                Flushing.Set();
                // The pause keeps InFlush true long enough for a write from another thread to
                // overlap, unless the listener holds that write back.
                Thread.Sleep(500);
                InFlush = false;
            }

            public override void Write(string value)
            {
                WrittenDuringFlush |= InFlush;
                base.Write(value);
            }
        }

        [Fact]
        public void TimedFlushAndWritesDoNotOverlap()
        {
            var writer = new SlowFlushWriter();
            // The path is only a fresh temp name; replacing Writer sends the output to the fake
            // writer.
            using (var listener = new MultiFileTraceListener(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log")) { Writer = writer })
            {
                listener.Flush();
                // Waits up to five seconds for the writer's Flush to begin, so the following
                // WriteLine comes after the flush has started.
                Assert.True(writer.Flushing.Wait(5000));
                listener.WriteLine("during the flush");
            }
            // The write must reach the writer only once InFlush is cleared, and it must still be
            // written.
            Assert.False(writer.WrittenDuringFlush);
            Assert.Contains("during the flush", writer.ToString());
        }
    }
}
