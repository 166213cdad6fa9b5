using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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

        [Fact]
        public void AFailureReturnsFalseWithNoHandlerAndAFailedReadKeepsTheEntries()
        {
            string folder = TempFolder();
            // A log folder under a file can't be made.
            File.WriteAllText(Path.Combine(folder, "a file"), "");
            Assert.False(new Log().CreateLog(Path.Combine(folder, "a file", "logs"), "app.txt"));

            var log = new Log();
            var errors = new List<string>();
            log.OnError += (sender, e) => errors.Add(e.Message);
            log.CreateLog(folder, "app.txt");
            log.WriteLog("first entry");
            string text = log.ReadLog();
            // Another program holds the log open and lets no one read it.
            using (new FileStream(log.FullPath, FileMode.Open, FileAccess.Read, FileShare.Write))
            {
                Assert.False(log.WriteLog("second entry"));
            }
            Assert.Equal(text, log.ReadLog());
            Assert.StartsWith("ReadLog() : ", errors.Single());
        }
    }
}
