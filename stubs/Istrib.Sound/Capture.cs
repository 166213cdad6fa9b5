// STAND-IN for the sound card and the MP3 encoder of the sound-capture library, which no registry
// serves. Its one device hears silence: Stop writes the silence heard since Start as raw PCM, as a
// WAV file with a RIFF header, or as MPEG layer III frames of silence.
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Istrib.Sound.Formats;

namespace Istrib.Sound
{
    /// <summary>
    /// A sound capture device.
    /// </summary>
    public class SoundCaptureDevice
    {
        private static readonly SoundCaptureDevice[] All =
        {
            new SoundCaptureDevice { Description = "Stand-in capture device (silence)", DriverGuid = new Guid("5d0e8a43-7c1b-4f62-9e1a-3b8c2d4f6a71"), ModuleName = "standin" }
        };

        private SoundCaptureDevice()
        { }

        /// <summary>
        /// Gets the devices of this machine.
        /// </summary>
        public static SoundCaptureDevice[] AllAvailable
        {
            get { return (SoundCaptureDevice[])All.Clone(); }
        }
        /// <summary>
        /// Gets the device's description.
        /// </summary>
        public string Description { get; private set; }
        /// <summary>
        /// Gets the device's driver GUID.
        /// </summary>
        public Guid DriverGuid { get; private set; }
        /// <summary>
        /// Gets the device's module name.
        /// </summary>
        public string ModuleName { get; private set; }
    }

    /// <summary>
    /// Captures from a device into a file.
    /// </summary>
    public class Mp3SoundCapture
    {
        /// <summary>
        /// The kinds of output file.
        /// </summary>
        public enum Outputs
        {
            RawPcm,
            Wav,
            Mp3
        }

        private FileStream output;
        private Stopwatch heard;
        private byte[] mp3Frame;
        private int samplesPerFrame;

        /// <summary>
        /// Gets and sets the device to capture from.
        /// </summary>
        public SoundCaptureDevice CaptureDevice { get; set; }
        /// <summary>
        /// Gets and sets whether the volume is normalised (silence stays silence).
        /// </summary>
        public bool NormalizeVolume { get; set; }
        /// <summary>
        /// Gets and sets whether Stop waits for the file (it always writes before it returns).
        /// </summary>
        public bool WaitOnStop { get; set; }
        /// <summary>
        /// Gets and sets the kind of output file.
        /// </summary>
        public Outputs OutputType { get; set; }
        /// <summary>
        /// Gets and sets the MP3 bitrate.
        /// </summary>
        public Mp3BitRate Mp3BitRate { get; set; }
        /// <summary>
        /// Gets and sets the PCM format captured.
        /// </summary>
        public PcmSoundFormat WaveFormat { get; set; }

        /// <summary>
        /// Starts capturing into a new file.
        /// </summary>
        /// <param name="fileName">The file to write.</param>
        public void Start(string fileName)
        {
            if (this.CaptureDevice == null) { throw new InvalidOperationException("No capture device is set."); }
            if (this.WaveFormat == null) { throw new InvalidOperationException("No wave format is set."); }
            if (this.output != null) { throw new InvalidOperationException("Capture is running already."); }
            if (this.OutputType == Outputs.Mp3) { this.BuildMp3Frame(); }
            this.output = new FileStream(fileName, FileMode.Create, FileAccess.Write);
            this.heard = Stopwatch.StartNew();
        }
        /// <summary>
        /// Stops capturing: writes what was heard and closes the file.
        /// </summary>
        public void Stop()
        {
            if (this.output == null) { throw new InvalidOperationException("Capture is not running."); }
            long samples = (long)(this.heard.Elapsed.TotalSeconds * this.WaveFormat.SampleRate);
            try
            {
                if (this.OutputType == Outputs.Mp3)
                {
                    this.WriteMp3(samples);
                }
                else
                {
                    long length = samples * this.WaveFormat.BlockAlign;
                    if (this.OutputType == Outputs.Wav) { this.WriteRiffHeader(length); }
                    // Silence is 0 in 16-bit PCM and the midpoint 128 in 8-bit PCM.
                    this.WriteBytes(length, (byte)(this.WaveFormat.BitsPerSample == 8 ? 128 : 0));
                }
            }
            finally
            {
                this.output.Dispose();
                this.output = null;
            }
        }

        /// <summary>
        /// Writes the 44-byte RIFF header of a PCM WAV file.
        /// </summary>
        private void WriteRiffHeader(long length)
        {
            PcmSoundFormat format = this.WaveFormat;
            var writer = new BinaryWriter(this.output, Encoding.ASCII, true);
            writer.Write(Encoding.ASCII.GetBytes("RIFF"));
            writer.Write((uint)(36 + length));
            writer.Write(Encoding.ASCII.GetBytes("WAVEfmt "));
            writer.Write(16);
            writer.Write((short)1);
            writer.Write(format.Channels);
            writer.Write(format.SampleRate);
            writer.Write(format.SampleRate * format.BlockAlign);
            writer.Write((short)format.BlockAlign);
            writer.Write(format.BitsPerSample);
            writer.Write(Encoding.ASCII.GetBytes("data"));
            writer.Write((uint)length);
            writer.Flush();
        }
        /// <summary>
        /// Writes the layer III frames of silence that cover the samples heard.
        /// </summary>
        private void WriteMp3(long samples)
        {
            for (long n = (samples + this.samplesPerFrame - 1) / this.samplesPerFrame; n > 0; n--)
            {
                this.output.Write(this.mp3Frame, 0, this.mp3Frame.Length);
            }
        }
        /// <summary>
        /// Builds the frame of silence: a 4-byte header (MPEG version, layer III without CRC,
        /// bitrate and sample rate index, mono or stereo) and a zero body.
        /// </summary>
        private void BuildMp3Frame()
        {
            int rate = this.WaveFormat.SampleRate;
            int bitRateIndex = Array.IndexOf(this.WaveFormat.LayerThreeRates(), (int)this.Mp3BitRate) + 1;
            if (bitRateIndex == 0) { throw new ArgumentException("The MP3 bitrate does not fit the sample rate."); }
            // MPEG-1, MPEG-2 and MPEG-2.5 each halve the sample rates of the one before; an MPEG-1
            // frame holds 1152 samples, the others 576.
            int divisor = rate >= 32000 ? 1 : rate >= 16000 ? 2 : 4;
            int version = divisor == 1 ? 3 : divisor == 2 ? 2 : 0;
            int rateIndex = Array.IndexOf(new[] { 44100, 48000, 32000 }, rate * divisor);
            this.samplesPerFrame = divisor == 1 ? 1152 : 576;
            // The frame lasts samplesPerFrame samples at the bitrate: samplesPerFrame / 8 bytes a kbps.
            this.mp3Frame = new byte[this.samplesPerFrame / 8 * (int)this.Mp3BitRate * 1000 / rate];
            this.mp3Frame[0] = 0xFF;
            this.mp3Frame[1] = (byte)(0xE0 | version << 3 | 0x01 << 1 | 0x01);
            this.mp3Frame[2] = (byte)(bitRateIndex << 4 | rateIndex << 2);
            this.mp3Frame[3] = (byte)(this.WaveFormat.Channels == 1 ? 0xC0 : 0x00);
        }
        /// <summary>
        /// Writes a run of one byte value.
        /// </summary>
        private void WriteBytes(long count, byte value)
        {
            var buffer = new byte[65536];
            for (int i = 0; i < buffer.Length; i++) { buffer[i] = value; }
            for (; count > 0; count -= buffer.Length)
            {
                this.output.Write(buffer, 0, (int)Math.Min(count, buffer.Length));
            }
        }
    }
}
