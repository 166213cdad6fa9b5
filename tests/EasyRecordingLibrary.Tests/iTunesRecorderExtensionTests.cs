using System;
using System.Collections.Generic;
using System.IO;
using iTunesLib;
using Xunit;

namespace TALTENIA.EasyRecordingLibrary.Tests
{
    public class iTunesRecorderExtensionTests : IDisposable
    {
        private readonly string output = LogTests.TempFolder();
        private readonly string logs = Path.Combine(LogTests.TempFolder(), "logs");
        private readonly List<string> events = new List<string>();

        public iTunesRecorderExtensionTests()
        {
            string playlist = Path.Combine(LogTests.TempFolder(), "playlist.txt");
            File.WriteAllText(playlist, "One\tArtist A\tAlbum: X\nTwo\tArtist A\tAlbum: X\nThree\t\t\n");
            Environment.SetEnvironmentVariable("ITUNES_PLAYLIST", playlist);
        }

        /// <summary>
        /// Quits the player, so the next test starts a new one.
        /// </summary>
        public void Dispose()
        {
            new iTunesAppClass().Quit();
        }

        /// <summary>
        /// An extension writing into this test's folders, its events noted in events.
        /// </summary>
        private iTunesRecorderExtension Extension(bool useLog)
        {
            var extension = new iTunesRecorderExtension(useLog, this.logs);
            extension.OutputFolder = this.output;
            extension.OnStartRecording += () => this.events.Add("start");
            extension.OnStopRecording += () => this.events.Add("stop");
            extension.OnTrackChange += name => this.events.Add(name);
            extension.OnError += (sender, e) => this.events.Add("error: " + e.Message);
            return extension;
        }

        private string Track(string artist, string album, string name)
        {
            return Path.Combine(this.output, artist, album, name + ".mp3");
        }

        [Fact]
        public void ConstructionWithLoggingMakesTheLogInTheGivenFolder()
        {
            iTunesRecorderExtension extension = this.Extension(true);
            Assert.True(File.Exists(Path.Combine(this.logs, "iTunes Recorder Log.txt")));
            Assert.Equal(this.logs, extension.LogFolderPath);
            Assert.NotNull(extension.TheLog);
            Assert.Empty(this.events);
        }

        [Fact]
        public void StartNowRecordsOneFileATrackUnderArtistAndAlbum()
        {
            iTunesRecorderExtension extension = this.Extension(true);
            var iTunes = new iTunesAppClass();

            Assert.True(extension.StartNow(extension.AvailableDevices[0]));
            iTunes.NextTrack();
            iTunes.NextTrack();

            Assert.Equal(new[] { "start", "One", "Two", "Three" }, this.events);
            Assert.True(extension.Recording);
            Assert.True(new FileInfo(this.Track("Artist A", "Album- X", "One")).Length > 0);
            Assert.True(new FileInfo(this.Track("Artist A", "Album- X", "Two")).Length > 0);
            Assert.True(File.Exists(this.Track("Blank", "Blank", "Three")));
            Assert.Contains("Application Started Recording", extension.TheLog.ReadLog());
            Assert.Contains("Track started. Track name: ", File.ReadAllText(Path.Combine(this.logs, "Core Recorder Log.txt")));
        }
    }
}
