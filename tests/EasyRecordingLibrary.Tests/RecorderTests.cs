/*
 * Exercises Recorder with the sound-capture classes of the Istrib.Sound namespace, whose one
 * device hears silence and writes it as raw PCM, a RIFF WAV file or MPEG layer III frames. Each
 * test builds its own Recorder and checks the files written, the Started, Stopped and OnError
 * events, and how the selection properties refuse values outside their lists. The 100 ms sleeps
 * give the capture's stopwatch enough time that the silence written is not empty.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Istrib.Sound.Formats;
using Xunit;

namespace TALTENIA.EasyRecordingLibrary.Tests
{
    public class RecorderTests
    {
        [Fact]
        public void CaptureToWavWritesRiffHeaderAndFiresStartedAndStopped()
        {
            string file = Path.Combine(LogTests.TempFolder(), "take.wav");
            var recorder = new Recorder(false);
            var events = new List<string>();
            recorder.Started += (sender, e) => events.Add("Started");
            recorder.Stopped += (sender, e) => events.Add("Stopped");
            Assert.True(recorder.Load(recorder.AvailableSoundCaptureDevices[0], null));
            // The second test asserts these formats come in rising sample rate, so Last() picks
            // the highest rate.
            PcmSoundFormat format = recorder.AvailableSoundFormats.Last();
            recorder.OutputSoundFormat = format;
            recorder.OutputAudioFormat = AudioFormat.WAVWithRiffHeader;
            recorder.OutputFileName = file;

            recorder.StartRecording();
            Thread.Sleep(100);
            recorder.StopRecording();

            byte[] bytes = File.ReadAllBytes(file);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(bytes, 0, 4));
            Assert.Equal("WAVE", Encoding.ASCII.GetString(bytes, 8, 4));
            // The RIFF header puts the sample rate at byte 24 (after RIFF, size, WAVEfmt, the
            // chunk size 16, format tag and channels) and the data length at byte 40, right after
            // "data"; the header is 44 bytes in all.
            Assert.Equal(format.SampleRate, System.BitConverter.ToInt32(bytes, 24));
            // More than 44 bytes shows that the 100 ms sleep produced at least one sample block.
            Assert.True(bytes.Length > 44);
            Assert.Equal(bytes.Length - 44, System.BitConverter.ToInt32(bytes, 40));
            Assert.Equal(new[] { "Started", "Stopped" }, events);
            Assert.False(recorder.Recording);
        }

        [Fact]
        public void ChoicesAreListedAndAValueNotListedRaisesOnErrorAndKeepsTheOldValue()
        {
            var recorder = new Recorder(false);
            var errors = new List<string>();
            recorder.OnError += (sender, e) => errors.Add(e.Message);
            Assert.Equal(new List<AudioFormat> { AudioFormat.MP3, AudioFormat.PCMWavNoHeader, AudioFormat.WAVWithRiffHeader }, recorder.AvailableAudioFormats);
            List<PcmSoundFormat> formats = recorder.AvailableSoundFormats;
            Assert.Equal(formats.Select(f => f.SampleRate).OrderBy(r => r), formats.Select(f => f.SampleRate));
            // With no output sound format chosen there is no bitrate list yet.
            Assert.Null(recorder.AvailableMp3BitRates);

            var device = recorder.AvailableSoundCaptureDevices.Single();
            recorder.SelectedSoundCaptureDevice = device;
            // Null is not among the listed devices, so it raises OnError and the device set first
            // stays.
            recorder.SelectedSoundCaptureDevice = null;
            Assert.Same(device, recorder.SelectedSoundCaptureDevice);

            PcmSoundFormat low = formats.First();
            recorder.OutputSoundFormat = low;
            recorder.OutputSoundFormat = null;
            Assert.Same(low, recorder.OutputSoundFormat);

            // For the lowest format, 8000 Hz, the list is the first eight MPEG-2 rates, 8 to 64
            // kbps, so Kbps320 below is refused and 8 kbps stays.
            List<Mp3BitRate> bitRates = recorder.AvailableMp3BitRates;
            Assert.Equal(bitRates.OrderBy(b => b), bitRates);
            recorder.OutputMp3BitRate = bitRates.First();
            recorder.OutputMp3BitRate = Mp3BitRate.Kbps320;
            Assert.Equal(bitRates.First(), recorder.OutputMp3BitRate);

            // Each refused value adds one message, in the order the setters ran.
            Assert.Equal(new[] { "Invalid SoundCaptureDevice", "Invalid SoundFormat", "Invalid Mp3BitRate" }, errors);
        }

        [Fact]
        public void DefaultSetupPicksTheHighestMp3SettingsAndTheDefaultFolderButKeepsAChosenFormat()
        {
            var recorder = new Recorder(false);
            recorder.DefaultSetup();
            Assert.Equal(AudioFormat.MP3, recorder.OutputAudioFormat);
            Assert.Equal(".mp3", recorder.OutputFileExtension);
            // 48000 Hz is the highest standard rate, and Kbps320, the top of the MPEG-1 list, fits
            // it.
            Assert.Equal(48000, recorder.OutputSoundFormat.SampleRate);
            Assert.Contains(recorder.OutputSoundFormat, Mp3SoundFormat.AllSourceFormats);
            Assert.Equal(Mp3BitRate.Kbps320, recorder.OutputMp3BitRate);
            Assert.Equal(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyMusic), "Test Recording"), recorder.OutputFolder);

            var chosen = new Recorder(false);
            PcmSoundFormat low = chosen.AvailableSoundFormats.First();
            chosen.OutputSoundFormat = low;
            chosen.OutputFolder = "elsewhere";
            chosen.DefaultSetup();
            Assert.Same(low, chosen.OutputSoundFormat);
            // With a format already chosen, DefaultSetup leaves the format and the file extension
            // as they were, and the extension reads as Unset here.
            Assert.Equal("Unset", chosen.OutputFileExtension);
            Assert.Equal("elsewhere", chosen.OutputFolder);
        }

        [Fact]
        public void LoadWithLoggingMakesTheCoreLogAndAFailedCaptureIsReportedAndLogged()
        {
            string folder = LogTests.TempFolder();
            var recorder = new Recorder(true);
            var errors = new List<string>();
            recorder.OnError += (sender, e) => errors.Add(e.Message);
            var device = recorder.AvailableSoundCaptureDevices.Single();

            Assert.True(recorder.Load(device, folder));
            Assert.Same(device, recorder.SelectedSoundCaptureDevice);
            string log = Path.Combine(folder, "Core Recorder Log.txt");
            // Load with logging on creates the core log in the given folder, still empty.
            Assert.Equal("", File.ReadAllText(log));

            // The missing subfolder makes creating the capture file fail, so recording never
            // begins and the failure goes both to OnError and into the core log.
            recorder.OutputFileName = Path.Combine(folder, "missing", "take.mp3");
            recorder.StartRecording();
            Assert.False(recorder.Recording);
            Assert.StartsWith("In: StartRecording : ", errors.Single());
            Assert.Contains("Recording Error during StartRecording", File.ReadAllText(log));
        }

        [Fact]
        public void SettingRecordingStartsAndStopsTheCaptureInMp3AndRawPcm()
        {
            string folder = LogTests.TempFolder();
            var recorder = new Recorder(false);
            recorder.Load(recorder.AvailableSoundCaptureDevices.Single(), null);

            recorder.OutputFileName = Path.Combine(folder, "take.mp3");
            recorder.Recording = true;
            Assert.True(recorder.Recording);
            Thread.Sleep(100);
            recorder.Recording = false;
            Assert.False(recorder.Recording);
            // The header follows from BuildMp3Frame: 0xE0 | version 3 << 3 | layer bits 0x03 gives
            // 0xFB; 320 kbps is index 13 of the MPEG-1 list, plus 1 is 14, shifted by 4 gives
            // 0xE0, and rate index 1 for 48000 shifted by 2 adds 0x04, giving 0xE4.
            byte[] mp3 = File.ReadAllBytes(recorder.OutputFileName);
            // MPEG-1 layer III frames of 960 bytes: 320 kbps at 48000 Hz.
            Assert.Equal(new byte[] { 0xFF, 0xFB, 0xE4 }, mp3.Take(3));
            Assert.True(mp3.Length > 0 && mp3.Length % 960 == 0);

            recorder.OutputAudioFormat = AudioFormat.PCMWavNoHeader;
            recorder.OutputFileName = Path.Combine(folder, "take.pcm");
            recorder.Recording = true;
            Thread.Sleep(100);
            recorder.Recording = false;
            byte[] pcm = File.ReadAllBytes(recorder.OutputFileName);
            // All zeros means a 16-bit format, since 8-bit silence is written as 128.
            Assert.True(pcm.Length > 0 && pcm.All(b => b == 0));
        }
    }
}
