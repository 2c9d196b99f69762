/*
 * Checks the logging library: file loggers with patterns, levels, buffering, archiving and
 * per-level paths, the event filters and their combination, the tree data formatter, clearing
 * context properties, and the XML event formatter. File tests write into a temporary folder made
 * per test instance and deleted on Dispose. Events for the filter tests take a copy of the shared
 * current context after its system name is set, so each keeps its own name.
 */
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using BrileTor.SystemFramework.Logging;
using BrileTor.SystemFramework.Logging.DataFormatters;
using BrileTor.SystemFramework.Logging.EventFormatters;
using BrileTor.SystemFramework.Logging.Filters;
using BrileTor.SystemFramework.Logging.Loggers;
using Xunit;

namespace BrileTor.Tests.SystemFramework
{
    public class LoggingTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "brileTorLog" + Guid.NewGuid().ToString("N"));

        public LoggingTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        [Fact]
        public void ProgramLoggerWritesOnlyEventsAtItsLevelByThePattern()
        {
            string path = Path.Combine(dir, "PhotoBrowser.log");
            // In the pattern, {ln:1w} gives the first letter of the level name, checked below as
            // [E], and the line ends with a space and a carriage return.
            Logger logger = Logger.CreateFileLogger(path, "{ts}{z}  [{ln:1w}]  {msg} \r");
            logger.IsBufferingEnabled = true;
            logger.BufferSize = 1000;
            logger.Level = Level.Exception;
            logger.Open();
            // Once the logger is open, changing the buffer size throws.
            Assert.Throws<ApplicationException>(() => logger.BufferSize = 10);
            logger.Log(Level.Debug, "details of the failure");
            logger.Log(Level.Exception, "Search_Failed - Error");
            // With buffering on, nothing reaches the disk until Close, so the file does not exist
            // yet.
            Assert.False(File.Exists(path));
            logger.Close();

            string text = File.ReadAllText(path);
            // The debug message is below the Exception level, so it is never written.
            Assert.DoesNotContain("details", text);
            Assert.Matches(new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}\S*  \[E\]  Search_Failed - Error \r"), text);
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        [InlineData(false, false)]
        public void FilePastTheMaximumSizeIsMovedToTheArchive(bool buffered, bool closing)
        {
            string path = Path.Combine(dir, "big.log");
            string archive = Path.Combine(dir, "archive");
            FileLogger logger = new FileLogger(path);
            if (!buffered) {
                logger.IsBufferingEnabled = false;
                logger.IsFileClosingEnabled = closing;
            }
            logger.IsArchivingEnabled = true;
            logger.ArchiveDirectoryPath = archive;
            // A 5120-byte limit that the 6000-character message pushes the file past.
            logger.MaximumFileSize = 5120;
            logger.Open();
            logger.Log(Level.Info, "small");
            // Directory.GetFiles throws on a missing folder, so this also shows the archive folder
            // exists by this point, still empty after the small message.
            Assert.Empty(Directory.GetFiles(archive));
            logger.Log(Level.Info, new string('x', 6000));
            logger.Close();

            string[] archived = Directory.GetFiles(archive);
            Assert.Single(archived);
            // The archived file keeps the log's name, followed by a suffix, and ends in .txt.
            Assert.StartsWith("big.log.", Path.GetFileName(archived[0]));
            Assert.EndsWith(".txt", archived[0]);
            Assert.Contains("small", File.ReadAllText(archived[0]));
            // A logger that keeps its file open starts a new, empty one after the archive.
            Assert.False(File.Exists(path) && File.ReadAllText(path).Length > 0);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PathPatternWritesOneFilePerLevel(bool buffered)
        {
            // {ln} in the path expands to the level name, giving Info/events.log and
            // Warning/events.log.
            FileLogger logger = new FileLogger(Path.Combine(dir, "{ln}", "events.log"));
            logger.IsBufferingEnabled = buffered;
            logger.Open();
            logger.Log(Level.Info, "first info");
            logger.Log(Level.Warning, "a warning");
            logger.Log(Level.Info, "second info");
            logger.Close();
            logger.Open();
            logger.Log(Level.Info, "after reopening");
            logger.Close();

            string info = File.ReadAllText(Path.Combine(dir, "Info", "events.log"));
            string warning = File.ReadAllText(Path.Combine(dir, "Warning", "events.log"));
            Assert.Contains("first info", info);
            Assert.Contains("second info", info);
            // The message written after reopening sits beside the earlier ones, so reopening
            // appends instead of replacing the file.
            Assert.Contains("after reopening", info);
            Assert.DoesNotContain("warning", info);
            Assert.Contains("a warning", warning);
        }

        private static Event CreateEvent(Level level, string message, string code, string systemName)
        {
            // Sets the name on the shared current context, then takes a copy so the event keeps
            // that name when the next call changes it.
            Context.CurrentContext.SystemName = systemName;
            Event e = new Event(level, message, null, null, code);
            e.Context = Context.CurrentContext.Copy();
            return e;
        }

        [Fact]
        public void FiltersAcceptInclusivelyAndExclusively()
        {
            Event info = CreateEvent(Level.Info, "disk full on C", "E42", "host1");
            Event debug = CreateEvent(Level.Debug, "all fine", null, "host2");

            // A range from Info to Exception takes Info but rejects Debug; the two-argument form
            // with false rejects exactly Info and takes the rest.
            Filter level = new LevelFilter(Level.Info, Level.Exception);
            Assert.True(level.Accepts(info));
            Assert.False(level.Accepts(debug));
            Filter notLevel = new LevelFilter(Level.Info, false);
            Assert.False(notLevel.Accepts(info));
            Assert.True(notLevel.Accepts(debug));

            Filter code = new CodeFilter(new string[] { "E42", "E43" });
            Assert.True(code.Accepts(info));
            Assert.False(code.Accepts(debug));
            // The exclusive code filter takes an event whose code is null.
            Assert.True(new CodeFilter("E42", false).Accepts(debug));

            Filter system = new SystemNameFilter("host1");
            Assert.True(system.Accepts(info));
            Assert.False(system.Accepts(debug));
            // An event without a context is rejected by the system-name filter.
            Assert.False(system.Accepts(new Event(Level.Info, "no context", null, null, null)));
            Assert.True(new SystemNameFilter("host1", false).Accepts(debug));

            Filter regex = new RegularExpressionFilter("full on [A-Z]$");
            Assert.True(regex.Accepts(info));
            Assert.False(regex.Accepts(debug));
            // An event with no message does not match.
            Assert.False(regex.Accepts(new Event(Level.Info, null, null, null, null)));
            RegularExpressionFilter caseless = new RegularExpressionFilter("DISK", RegexOptions.IgnoreCase);
            // Replacing the pattern keeps the IgnoreCase option, so "FULL ON" still matches "disk
            // full on C".
            caseless.RegularExpression = "FULL ON";
            Assert.True(caseless.Accepts(info));

            CompositeFilter all = new CompositeFilter(level, regex);
            Assert.True(all.Accepts(info));
            Assert.False(all.Accepts(debug));
            // The debug event fails the code filter but passes host2, and the composite rejects
            // it, so by default every filter must accept; with IsInclusive set to false one is
            // enough, while an event passing neither is still rejected.
            CompositeFilter any = new CompositeFilter(new Filter[] { code, new SystemNameFilter("host2") });
            Assert.False(any.Accepts(debug));
            any.IsInclusive = false;
            Assert.True(any.Accepts(debug));
            Assert.False(any.Accepts(CreateEvent(Level.Info, "other", "E1", "host3")));
        }

        [Fact]
        public void TreeFormatterDrawsNestedListsAndMaps()
        {
            Hashtable map = new Hashtable();
            map["b"] = 2;
            map["a"] = new ArrayList(new object[] { "x", 1.5 });
            // A list holding a string and a map, whose key a holds a nested list.
            object data = new object[] { "top", map };

            string text = new TreeDataFormatter().Format(data).Replace("\r\n", "\n");

            // Lists are drawn as <L> and maps as <M>, with key-value pairs as ("key", value); "|"
            // marks an item with more to follow and "+" the last one, with "+-" before nested
            // lists. Key a comes before b although b was added first.
            Assert.Equal("<L>\n | \"top\"\n +-<M>\n    | (\"a\", <L>)\n    |        | \"x\"\n    |        + 1.5\n    + (\"b\", 2)", text);

            text = new TreeDataFormatter().Format(new object[] { new object[] { "x", "y" } }).Replace("\r\n", "\n");
            Assert.Equal("<L>\n +-<L>\n    | \"x\"\n    + \"y\"", text);
        }

        [Fact]
        public void ContextPropertiesAreClearedWhateverTheirNumber()
        {
            Context context = Context.CurrentContext;
            // Sixty properties, cleared in one call, must all be gone from both the count and the
            // name list.
            for (int i = 0; i < 60; i++)
                context.SetProperty("p" + i, "v");
            context.ClearProperties();

            Assert.Equal(0, context.PropertyCount);
            Assert.Empty(context.PropertyNames);
        }

        [Fact]
        public void XmlEventFormatterWritesParsableXml()
        {
            // The message holds <, & and quotes, which must be escaped for the output to parse and
            // must come back unchanged as text.
            Event e = new Event(Level.Warning, "a < b & \"c\"", null, "cat", "C7");
            e.Context = Context.CurrentContext.Copy();

            XmlDocument doc = new XmlDocument();
            doc.LoadXml(new XMLEventFormatter().Format(e));

            XmlElement root = doc.DocumentElement;
            Assert.Equal("Warning", root.GetAttribute("level"));
            Assert.Equal("C7", root.GetAttribute("code"));
            Assert.Equal("a < b & \"c\"", root.SelectSingleNode("message").InnerText);
            Assert.NotNull(root.SelectSingleNode("context/@systemName"));
        }
    }
}
