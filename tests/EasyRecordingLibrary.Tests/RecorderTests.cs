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
            Assert.Equal(format.SampleRate, System.BitConverter.ToInt32(bytes, 24));
            Assert.True(bytes.Length > 44);
            Assert.Equal(bytes.Length - 44, System.BitConverter.ToInt32(bytes, 40));
            Assert.Equal(new[] { "Started", "Stopped" }, events);
            Assert.False(recorder.Recording);
        }
    }
}
