// STAND-IN for the sound formats of the sound-capture and MP3-encoding library, which no registry
// serves: the standard PCM formats and the MPEG layer III bitrates that fit each sample rate.
using System;
using System.Linq;

namespace Istrib.Sound.Formats
{
    /// <summary>
    /// An MP3 bitrate; the value is the rate in kbps.
    /// </summary>
    public enum Mp3BitRate
    {
        Kbps8 = 8, Kbps16 = 16, Kbps24 = 24, Kbps32 = 32, Kbps40 = 40, Kbps48 = 48, Kbps56 = 56,
        Kbps64 = 64, Kbps80 = 80, Kbps96 = 96, Kbps112 = 112, Kbps128 = 128, Kbps144 = 144,
        Kbps160 = 160, Kbps192 = 192, Kbps224 = 224, Kbps256 = 256, Kbps320 = 320
    }

    /// <summary>
    /// A PCM format: sample rate, bits per sample and channels.
    /// </summary>
    public class PcmSoundFormat
    {
        /// <summary>
        /// The layer III bitrates (kbps) of MPEG-1 (32000 Hz and up) and of MPEG-2 (below), in
        /// the order of their header index; below 16000 Hz only the first eight of MPEG-2 count.
        /// </summary>
        private static readonly int[] Mpeg1Rates = { 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
        private static readonly int[] Mpeg2Rates = { 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
        /// <summary>
        /// One instance a format, so that formats from two calls are equal.
        /// </summary>
        private static readonly PcmSoundFormat[] Standard =
            (from bits in new short[] { 8, 16 }
             from channels in new short[] { 1, 2 }
             from rate in new[] { 8000, 11025, 16000, 22050, 32000, 44100, 48000 }
             select new PcmSoundFormat(rate, bits, channels)).ToArray();

        private PcmSoundFormat(int sampleRate, short bitsPerSample, short channels)
        {
            this.SampleRate = sampleRate;
            this.BitsPerSample = bitsPerSample;
            this.Channels = channels;
        }

        /// <summary>
        /// Gets the standard formats.
        /// </summary>
        public static PcmSoundFormat[] StandardFormats
        {
            get { return (PcmSoundFormat[])Standard.Clone(); }
        }
        /// <summary>
        /// Gets the samples a second.
        /// </summary>
        public int SampleRate { get; private set; }
        internal short BitsPerSample { get; private set; }
        internal short Channels { get; private set; }
        internal int BlockAlign
        {
            get { return this.BitsPerSample / 8 * this.Channels; }
        }

        /// <summary>
        /// Gets the MP3 bitrates that an encoder can use for this format.
        /// </summary>
        public Mp3BitRate[] GetCompatibleMp3BitRates()
        {
            return this.LayerThreeRates().Select(kbps => (Mp3BitRate)kbps).ToArray();
        }
        /// <summary>
        /// The layer III bitrate table (kbps) of this sample rate, in header index order.
        /// </summary>
        internal int[] LayerThreeRates()
        {
            if (this.SampleRate >= 32000) { return Mpeg1Rates; }
            if (this.SampleRate >= 16000) { return Mpeg2Rates; }
            return Mpeg2Rates.Take(8).ToArray();
        }
    }

    /// <summary>
    /// The formats the MP3 encoder takes.
    /// </summary>
    public static class Mp3SoundFormat
    {
        /// <summary>
        /// Gets the 16-bit standard formats.
        /// </summary>
        public static PcmSoundFormat[] AllSourceFormats
        {
            get { return PcmSoundFormat.StandardFormats.Where(f => f.BitsPerSample == 16).ToArray(); }
        }
    }
}
