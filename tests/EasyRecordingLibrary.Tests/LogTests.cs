using System;
using System.IO;
using Xunit;

// The iTunes stand-in is one player for the whole process, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TALTENIA.EasyRecordingLibrary.Tests
{
    public class LogTests
    {
        /// <summary>
        /// A new empty folder under the temporary folder.
        /// </summary>
        public static string TempFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "erl-" + Guid.NewGuid())).FullName;
        }

        [Fact]
        public void LogIsCreatedWrittenReadAndClearedAndKeepsItsTextWhenCreatedAgain()
        {
            string folder = Path.Combine(TempFolder(), "logs");
            var log = new Log();
            Assert.False(log.WriteLog("before the log exists"));

            Assert.True(log.CreateLog(folder, Path.Combine("elsewhere", "app.txt")));
            Assert.True(File.Exists(Path.Combine(folder, "app.txt")));
            Assert.Equal("", File.ReadAllText(log.FullPath));

            Assert.True(log.WriteLog("first entry"));
            string text = log.ReadLog();
            Assert.StartsWith("\r\n\r\n" + DateTime.Today.ToLongDateString() + " ", text);
            Assert.EndsWith(" :: first entry", text);

            Assert.True(log.CreateLog(folder, "app.txt"));
            Assert.Equal(text, log.ReadLog());

            Assert.True(log.ClearLog());
            Assert.True(File.Exists(Path.Combine(folder, "app.txt")));
            Assert.Equal("", log.ReadLog());
        }
    }
}
