/*
 * Routes each trace message to one of several log files, chosen by a bracketed key at the start of
 * the message, such as "[SQL]". The constructor parses the configuration string into per-key
 * tables holding a file name, a switch and a writer. It makes sure a DEFAULT entry exists and
 * starts a timer. EnsureWriter opens a key's file lazily, on the first message that passes that
 * key's switch. Flush only raises a flag that the timer acts on, and Close stops the timer and
 * closes every opened writer.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace Selriren.Base.Common.Helpers.Logger
{
    public class MultiFileTraceListener : TraceListener
    {
        private const string DefaultKey = "DEFAULT";

        /// <summary>
        /// The four collections are kept in step: every key in _keys has an entry in each
        /// dictionary, and its writer stays null until EnsureWriter opens the file.
        /// </summary>
        private readonly Dictionary<string, string> _fileNames = new Dictionary<string, string>();
        private readonly List<string> _keys = new List<string>();
        private readonly Dictionary<string, TraceSwitch> _switches = new Dictionary<string, TraceSwitch>();
        private readonly Dictionary<string, TextWriter> _writers = new Dictionary<string, TextWriter>();
        private readonly Timer _flushTimer;
        private bool _flushRequested;

        public MultiFileTraceListener(string files)
        {
            // Flushes every open writer on a 2-second period, starting after 1 second, but only
            // when Flush was requested since the last tick. The writers are used under the
            // listener's lock, as the writes on other threads are.
            _flushTimer = new Timer(ob =>
            {
                lock (this)
                {
                    if (!_flushRequested) return;
                    foreach (var key in _keys)
                    {
                        if (_writers[key] != null)
                        {
                            _writers[key].Flush();
                        }
                    }
                    _flushRequested = false;
                }
            });
            _flushTimer.Change(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2));

            foreach (var fileEntry in files.Split(';'))
            {
                // Each entry has the form "[key]path". Splitting "[sql] logs/sql.log" on the
                // brackets gives "", "sql" and " logs/sql.log", so the key is SQL and the path is
                // logs/sql.log. Entries of any other shape are skipped, and a repeated key makes
                // Add throw.
                var keyFileName = fileEntry.Split('[', ']');
                if (keyFileName.Length == 3)
                {
                    var key = keyFileName[1].Trim().ToUpper();
                    var filename = keyFileName[2].Trim();
                    _switches.Add(key, new TraceSwitch(key, string.Format("TraceSwitch for trace file with '[{0}]' key", key)));
                    _writers.Add(key, null);
                    _fileNames.Add(key, filename);
                    _keys.Add(key);
                }
            }
            // If no entry had the bracket form, a non-empty string is taken whole as the DEFAULT
            // file path, and an empty one is a configuration error.
            if (_fileNames.Count == 0)
            {
                if (!string.IsNullOrEmpty(files))
                {
                    _switches.Add(DefaultKey, new TraceSwitch(DefaultKey, string.Format("TraceSwitch for trace file with '[{0}]' key", DefaultKey)));
                    _writers.Add(DefaultKey, null);
                    _fileNames.Add(DefaultKey, files);
                    _keys.Add(DefaultKey);
                }
                else
                {
                    throw new ConfigurationErrorsException("Не заданы имена файлов лога.");
                }
            }
            // Without an explicit DEFAULT entry, the first configured key is renamed to DEFAULT
            // and keeps its file and switch. Messages tagged with the old key then fall back to
            // DEFAULT, so they still reach the same file, but they keep their prefix because it no
            // longer matches the key.
            if (!_keys.Contains(DefaultKey))
            {
                var key = _keys[0];
                var filename = _fileNames[key];
                var @switch = _switches[key];
                _switches.Remove(key);
                _writers.Remove(key);
                _fileNames.Remove(key);
                _keys.Remove(key);
                _switches.Add(DefaultKey, @switch);
                _writers.Add(DefaultKey, null);
                _fileNames.Add(DefaultKey, filename);
                _keys.Add(DefaultKey);
            }
            // Only the DEFAULT switch is forced to Info here. The other switches keep the level
            // their TraceSwitch starts with, and Write drops messages for any key whose switch is
            // below Info.
            _switches[DefaultKey].Level = TraceLevel.Info;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
        }

        public override void Close()
        {
            lock (this)
            {
                _flushTimer.Dispose();
                // Clearing the flag under the lock means a timer callback that is already queued
                // returns without touching the writers being closed.
                _flushRequested = false;
                foreach (var writer in _writers.Values)
                {
                    if (writer != null)
                    {
                        writer.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Gets the DEFAULT writer, opening its file on first access, or null when the file cannot
        /// be opened. The setter replaces the DEFAULT writer directly.
        /// </summary>
        public TextWriter Writer
        {
            get
            {
                if (!EnsureWriter(DefaultKey))
                    return null;
                return _writers[DefaultKey];
            }
            set { _writers[DefaultKey] = value; }
        }

        private static Encoding GetEncodingWithFallback(Encoding encoding)
        {
            // Clone it and set the error handler
            var fallbackEncoding = (Encoding)encoding.Clone();
            // Characters that cannot be encoded are replaced rather than making the write throw.
            fallbackEncoding.EncoderFallback = EncoderFallback.ReplacementFallback;
            fallbackEncoding.DecoderFallback = DecoderFallback.ReplacementFallback;
            return fallbackEncoding;
        }

        /// <summary>
        /// Returns true when the key's writer is open, opening it first if needed. The file is
        /// opened for appending as UTF-8 without a byte order mark, with a 4096-byte buffer. After
        /// an IOException the name gets a new GUID prefix, so a busy logs/app.log becomes
        /// logs/&lt;guid&gt;app.log. At most two attempts are made. Any other exception, or a
        /// second IOException, leaves the writer null and returns false, so the next message tries
        /// again.
        /// </summary>
        internal bool EnsureWriter(string key)
        {
            var success = true;
            if (_writers[key] == null)
            {
                success = false;

                // An empty path never opens a writer, so that key's messages are dropped.
                if (string.IsNullOrEmpty(_fileNames[key]))
                {
                    return false;
                }

                var utf8 = GetEncodingWithFallback(new UTF8Encoding(false));
                var fullPath = Path.GetFullPath(_fileNames[key]);
                var directory = Path.GetDirectoryName(fullPath);
                var fileName = Path.GetFileName(fullPath);

                for (var i = 0; i < 2; i++)
                {
                    try
                    {
                        _writers[key] = new StreamWriter(fullPath, true, utf8, 4096);
                        success = true;
                    }
                    catch (IOException)
                    {
                        // A file with that name already existed in the log directory (and was probably in use)
                        // So, try again with a different generated name
                        fileName = Guid.NewGuid() + fileName;
                        // For a root-only path the directory is null, and the retry uses the
                        // unchanged path.
                        if (directory != null)
                        {
                            fullPath = Path.Combine(directory, fileName);
                        }
                        continue; // try again
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                    catch (Exception)
                    {
                    }
                    // Reached after a success or a non-IO exception, and ends the loop.
                    break; // don't retry unless we were told to explicitly
                }
            }
            return success;
        }

        /// <summary>
        /// Flushing is deferred to the timer's next tick, so any number of Flush calls within one
        /// period cost a single flush.
        /// </summary>
        public override void Flush()
        {
            if (!_flushRequested)
            {
                _flushRequested = true;
            }
        }

        public override void Write(string message)
        {
            // The key is the text between the first '[' and ']', uppercased but not trimmed. So
            // "[sql]x" picks SQL, while "[ sql ]x" and unknown keys fall back to DEFAULT.
            var key = message.StartsWith("[") ? message.Split('[', ']')[1].ToUpper() : DefaultKey;
            if (!_keys.Contains(key)) key = DefaultKey;
            if (_switches[key].TraceInfo && EnsureWriter(key))
            {
                // The indent goes to the key's file; the base WriteIndent would send it to DEFAULT.
                if (NeedIndent) { NeedIndent = false; lock (this) _writers[key].Write(new string(' ', IndentLevel * IndentSize)); }

                // The prefix is removed only when it names the chosen key. "[sql]x" becomes "x" by
                // dropping key.Length + 2 = 5 characters, while a message routed to DEFAULT from
                // an unknown key keeps its prefix.
                if (message.ToUpper().StartsWith("[" + key + "]"))
                {
                    message = message.Remove(0, key.Length + 2);
                }

                lock (this) _writers[key].Write(message);
            }
        }

        public override void WriteLine(string message)
        {
            var key = message.StartsWith("[") ? message.Split('[', ']')[1].ToUpper() : DefaultKey;
            if (!_keys.Contains(key)) key = DefaultKey;
            if (_switches[key].TraceInfo && EnsureWriter(key))
            {
                // Same indent handling as in Write.
                if (NeedIndent) { NeedIndent = false; lock (this) _writers[key].Write(new string(' ', IndentLevel * IndentSize)); }

                if (message.ToUpper().StartsWith("[" + key + "]"))
                {
                    message = message.Remove(0, key.Length + 2);
                }

                // Each line is stamped with the local time as day.month.year hours:minutes:seconds
                // and with the managed thread id padded to three digits, so thread 7 prints as
                // 007.
                lock (this) _writers[key].WriteLine("[{0} ThreadId == {1:D3}]  {2}", DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"),
                    Thread.CurrentThread.ManagedThreadId, message);
                // Makes the next write, to any key, start with the indent.
                NeedIndent = true;
            }
        }
    }
}
