/*
 * Drives iTunesRecorderExtension through the process-wide iTunesAppClass player, whose events fire
 * at once on the calling thread, so each test can check what the extension raised right after each
 * call. The constructor writes a three-track playlist and points ITUNES_PLAYLIST at it before any
 * connection starts the player. Dispose quits the player, so the next test reads the playlist
 * afresh. Each test collects start, stop, track names and error messages in events, then checks
 * the tree of recorded files and the two log files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using iTunesLib;
using Xunit;

namespace TALTENIA.EasyRecordingLibrary.Tests
{
    public class iTunesRecorderExtensionTests : IDisposable
    {
        // A ':' in the output folder, as in a drive letter, stays.
        private readonly string output = Path.Combine(LogTests.TempFolder(), "C:");
        private readonly string logs = Path.Combine(LogTests.TempFolder(), "logs");
        private readonly List<string> events = new List<string>();

        public iTunesRecorderExtensionTests()
        {
            string playlist = Path.Combine(LogTests.TempFolder(), "playlist.txt");
            // The names are chosen for the file paths: '/' and ':' in an artist or album become
            // '-', and the third track's empty artist and album become Blank, as the Track paths
            // below expect.
            File.WriteAllText(playlist, "One\tArtist A\tAlbum: X\nTwo\tAC/DC\tAlbum: X\nThree\t\t\n");
            Environment.SetEnvironmentVariable("ITUNES_PLAYLIST", playlist);
        }

        /// <summary>
        /// Quits the player, so the next test starts a new one.
        /// </summary>
        public void Dispose()
        {
            // Quit raises OnQuittingEvent on every connection and clears the running player, so
            // the next new iTunesAppClass reads the playlist again.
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
            // Recorded files go under output, then artist, then album, named after the track with
            // the .mp3 extension that the default setup gives.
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

            // StartNow is expected to raise start and then the first track's name. Each NextTrack
            // while playing raises a play event on every connection, and two of them reach Three
            // without wrapping back to the first.
            Assert.True(extension.StartNow(extension.AvailableDevices[0]));
            iTunes.NextTrack();
            iTunes.NextTrack();

            Assert.Equal(new[] { "start", "One", "Two", "Three" }, this.events);
            Assert.True(extension.Recording);
            // Files of tracks already left are closed and hold silence; Three is still being
            // written, so only its existence is checked.
            Assert.True(new FileInfo(this.Track("Artist A", "Album- X", "One")).Length > 0);
            Assert.True(new FileInfo(this.Track("AC-DC", "Album- X", "Two")).Length > 0);
            Assert.True(File.Exists(this.Track("Blank", "Blank", "Three")));
            Assert.Contains("Application Started Recording", extension.TheLog.ReadLog());
            Assert.Contains("Track started. Track name: ", File.ReadAllText(Path.Combine(this.logs, "Core Recorder Log.txt")));
        }

        [Fact]
        public void StopNowThenAPlayEventClosesTheFileAndRaisesOnStopRecording()
        {
            iTunesRecorderExtension extension = this.Extension(true);
            var iTunes = new iTunesAppClass();
            string file = this.Track("Artist A", "Album- X", "One");
            extension.StartNow(extension.AvailableDevices[0]);
            Thread.Sleep(50);

            extension.StopNow();
            // StopNow alone leaves the file open and empty and Recording true; it is the Play
            // below that closes it.
            Assert.Equal(0, new FileInfo(file).Length);
            Assert.True(extension.Recording);
            iTunes.Play();

            Assert.True(new FileInfo(file).Length > 0);
            Assert.False(extension.Recording);
            Assert.Equal(new[] { "start", "One", "stop" }, this.events);
            Assert.Contains("Application Stopped Recording", extension.TheLog.ReadLog());
        }

        [Fact]
        public void StartWaitingStartsRecordingOnATimerTickInTheStartMinuteAndStopWaitingEndsTheWait()
        {
            iTunesRecorderExtension extension = this.Extension(true);
            // Near the end of a minute the test waits past it, so the start time and the timer's
            // tick fall in the same minute.
            if (DateTime.Now.Second >= 58) { Thread.Sleep(2500); }
            DateTime now = DateTime.Now;
            extension.StartWaiting(now, now.AddHours(1), extension.AvailableDevices[0]);
            Assert.True(extension.Waiting);
            // Up to 100 rounds of 20 ms; DoEvents runs this thread's queued messages, so the wait
            // timer's Tick can fire while the test waits.
            for (int i = 0; i < 100 && !this.events.Contains("start"); i++)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }

            Assert.Equal(new[] { "start", "One" }, this.events);
            Assert.True(File.Exists(this.Track("Artist A", "Album- X", "One")));
            extension.StopWaiting();
            Assert.False(extension.Waiting);
        }

        [Fact]
        public void QuitClosesTheFileAndITunesQuittingByItselfClosesItAndRaisesOnError()
        {
            string file = this.Track("Artist A", "Album- X", "One");
            iTunesRecorderExtension extension = this.Extension(true);
            extension.StartNow(extension.AvailableDevices[0]);
            Thread.Sleep(50);
            // Quitting the extension closes the current file but raises no stop event.
            extension.Quit();
            Assert.True(new FileInfo(file).Length > 0);
            Assert.Equal(new[] { "start", "One" }, this.events);

            this.events.Clear();
            extension = this.Extension(true);
            extension.StartNow(extension.AvailableDevices[0]);
            Thread.Sleep(50);
            // Here the player quits by itself: its quitting event reaches the extension, which
            // reports the closing through OnError and closes the file.
            new iTunesAppClass().Quit();
            Assert.True(new FileInfo(file).Length > 0);
            Assert.Equal(new[] { "start", "One", "error: iTunes has closed. Recording cannot continue. Please restart." }, this.events);
            Assert.Contains("iTunes closed.", File.ReadAllText(Path.Combine(this.logs, "Core Recorder Log.txt")));
        }

        [Fact]
        public void WithLoggingOffStartNowStillRecordsOneFileATrackAndNothingIsLogged()
        {
            iTunesRecorderExtension extension = this.Extension(false);
            var iTunes = new iTunesAppClass();
            Assert.True(extension.StartNow(extension.AvailableDevices[0]));
            iTunes.NextTrack();
            extension.StopNow();
            iTunes.Play();

            // StopNow followed by Play closes Two's file and raises stop, just as with logging on.
            Assert.Equal(new[] { "start", "One", "Two", "stop" }, this.events);
            Assert.True(File.Exists(this.Track("Artist A", "Album- X", "One")));
            Assert.True(File.Exists(this.Track("AC-DC", "Album- X", "Two")));
            Assert.Null(extension.TheLog);
            Assert.False(Directory.Exists(this.logs));
        }

        [Fact]
        public void RecorderAndLogErrorsReachOnErrorAndTheLogAndASecondStartNowIsRefused()
        {
            iTunesRecorderExtension extension = this.Extension(true);
            // A null device is refused; the message goes to OnError and, after "Message:", into
            // the extension's log.
            extension.Device = null;
            Assert.Equal("error: Invalid SoundCaptureDevice", this.events.Single());
            Assert.Contains("Message: Invalid SoundCaptureDevice", extension.TheLog.ReadLog());

            Assert.True(extension.StartNow(extension.AvailableDevices[0]));
            // While recording, a new output folder is ignored.
            extension.OutputFolder = "elsewhere";
            Assert.Equal(this.output, extension.OutputFolder);
            // A second StartNow returns false and reports why through OnError.
            Assert.False(extension.StartNow(extension.AvailableDevices[0]));
            Assert.Equal("error: Error starting immediately. Error was: Already started!", this.events.Last());

            // A log folder under a file can't be made.
            string file = Path.Combine(LogTests.TempFolder(), "a file");
            File.WriteAllText(file, "");
            extension.LogFolderPath = Path.Combine(file, "logs");
            Assert.StartsWith("error: Error creating log.", this.events.Last());

            // A failure inside a track change reaches OnError too.
            extension.OnTrackChange += name => { throw new InvalidOperationException("handler failed"); };
            // A new connection's NextTrack raises the play event on every connection, so the
            // extension's track change runs and the exception from the throwing handler is caught
            // and reported.
            new iTunesAppClass().NextTrack();
            Assert.Equal("error: Error changing track. Error was: handler failed", this.events.Last());
        }
    }
}
