using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Istrib.Sound;
using Istrib.Sound.Formats;

namespace TALTENIA.EasyRecordingLibrary
{
    /// <summary>
    /// Class for recording the desired audio.
    /// </summary>
    public class Recorder
    {
        /// <summary>
        /// Delegate for OnError event. Params same as a generic event.
        /// </summary>
        /// <param name="sender">The object that the error occured in.</param>
        /// <param name="e">The (generic) event arguments.</param>
        public delegate void ErrorDelegate(object sender, ErrorEventArgs e);

        #region MEMBER VARIABLES
        private static string DefaultOutputFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyMusic), "Test Recording");
        private Mp3SoundCapture mp3SoundCapture = new Mp3SoundCapture();
        private AudioFormat outputAudioFormat;
        private SoundCaptureDevice selectedSoundCaptureDevice;
        private PcmSoundFormat outputSoundFormat;
        private Mp3BitRate outputMp3BitRate;
        /// <summary>
        /// "Unset" marks a value that has not been assigned yet.
        /// </summary>
        private string outputFileName = "Unset";
        private string outputFolder = "Unset";
        private string outputFileExtension = "Unset";

        /// <summary>
        /// True if the sample should be normalized before output.
        /// </summary>
        public bool Normalise = false;

        /// <summary>
        /// True if the recording session uses async stop.
        /// </summary>
        public bool ASyncStop = true;

        /// <summary>
        /// Log class for the recorder.
        /// </summary>
        public Log TheLog = new Log();

        /// <summary>
        /// True if we are recording, false if we are not.
        /// </summary>
        private bool recording;
        /// <summary>
        /// True if we are logging.
        /// </summary>
        private bool UseLog = true;
        #endregion
        #region EVENTS
        /// <summary>
        /// Event fired when there is an error (general error handler).
        /// </summary>
        public event ErrorDelegate OnError;
        /// <summary>
        /// Event fired when recording starts.
        /// </summary>
        public event EventHandler Started;
        /// <summary>
        /// Event fired when recording stops.
        /// </summary>
        public event EventHandler Stopped;
        #endregion
        #region PROPERTIES
        /// <summary>
        /// Gets and Sets the audio output type (PCMWavNoHeader, WAVWithRiffHeader, MP3).
        /// </summary>
        public AudioFormat OutputAudioFormat
        {
            get
            {
                return this.outputAudioFormat;
            }
            set
            {
                this.outputAudioFormat = value;
            }
        }
        /// <summary>
        /// Gets and Sets the capture device we want to record with.
        /// </summary>
        public SoundCaptureDevice SelectedSoundCaptureDevice
        {
            get
            {
                return this.selectedSoundCaptureDevice;
            }
            set
            {
                // A device is accepted only if it appears in the current device list; otherwise an
                // error is raised and the old device is kept.
                List<SoundCaptureDevice> List = this.AvailableSoundCaptureDevices;
                if (List.Contains(value))
                {
                    this.selectedSoundCaptureDevice = value;
                }
                else { OnError(this, new ErrorEventArgs("Invalid SoundCaptureDevice")); }   
            }
        }
        /// <summary>
        /// Gets and Sets the Pcm Sound Format we want to record with (sample rate, bits per sample, channels)
        /// </summary>
        public PcmSoundFormat OutputSoundFormat
        {
            get
            {
                return this.outputSoundFormat;
            }
            set
            {
                // Only a standard PCM format is accepted; otherwise an error is raised and the old
                // format is kept.
                List<PcmSoundFormat> List = AvailableSoundFormats;
                if (List.Contains(value))
                {
                    this.outputSoundFormat = value;
                }
                else { OnError(this, new ErrorEventArgs("Invalid SoundFormat")); }
            }
        }
        /// <summary>
        /// Gets and Sets the MP3 bitrate we are going to encode at.
        /// </summary>
        public Mp3BitRate OutputMp3BitRate
        {
            get
            {
                return this.outputMp3BitRate;
            }
            set
            {
                // The allowed bitrates depend on OutputSoundFormat, so the format must be set
                // before the bitrate; with none set, every bitrate is invalid.
                List<Mp3BitRate> List = AvailableMp3BitRates;
                if (List != null && List.Contains(value))
                {
                    outputMp3BitRate = value;
                }
                else { OnError(this, new ErrorEventArgs("Invalid Mp3BitRate")); }
            }
        }
        /// <summary>
        /// Gets and Sets the file name to record to.
        /// </summary>
        public string OutputFileName
        {
            get
            {
                return this.outputFileName;
            }
            set
            {
                // Ignored while recording, so a file name can only change between captures.
                if (Recording == false)
                {
                    this.outputFileName = value;
                }
            }
        }
        /// <summary>
        /// Gets and Sets the folder we are outputting to.
        /// </summary>
        public string OutputFolder
        {
            get
            {
                return this.outputFolder;
            }
            set
            {
                if (Recording == false)
                {
                    this.outputFolder = value;
                }
            }
        }
        /// <summary>
        /// Gets and Sets the file extension for our output file.
        /// </summary>
        public string OutputFileExtension
        {
            get
            {
                return this.outputFileExtension;
            }
            set
            {
                if (Recording == false)
                {
                    this.outputFileExtension = value;
                }
            }
        }
        /// <summary>
        /// True if recording, false otherwise.
        /// </summary>
        public bool Recording
        {
            get{ return this.recording;}
            // Setting this starts or stops a capture rather than only storing the flag; the two
            // methods set the flag themselves.
            set{
            if (value)
            {
                this.StartRecording();
            }
            else { this.StopRecording(); }
            }
        }
        #endregion
        #region CONSTRUCTORS
        /// <summary>
        /// Constructor for Recorder with an option for logging. Sets up error handling events and starts base properties.
        /// </summary>
        /// <param name="DoUseLog">True if the application should use a log file.</param>
        public Recorder(bool DoUseLog)
        {
            this.UseLog = DoUseLog;
            // Log errors are forwarded to OnError only when logging is on.
            if (UseLog) { TheLog.OnError += TheLog_OnError; }
            // Default handlers are attached here, so each event has a subscriber before it is
            // raised.
            this.OnError += Recorder_OnError;
            this.Started += Recorder_Started;
            this.Stopped += Recorder_Stopped;
        }
        /// <summary>
        /// Triggered when recording is stopped. Placeholder.
        /// </summary>
        /// <param name="sender">The object that fired the event (recorder).</param>
        /// <param name="e">Generic event args.</param>
        private void Recorder_Stopped(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Triggered when recording is started. Placeholder.
        /// </summary>
        /// <param name="sender">The object that fired the event (recorder).</param>
        /// <param name="e">Generic event args.</param>
        private void Recorder_Started(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Triggered when an error occurs. Placeholder.
        /// </summary>
        /// <param name="sender">The object that fired the event (recorder).</param>
        /// <param name="e">Generic event args.</param>
        private void Recorder_OnError(object sender, ErrorEventArgs e)
        {

        }
        /// <summary>
        /// Triggered when an error occurs in the log. Sends error down the chain to Recorders error handling.
        /// </summary>
        /// <param name="sender">The object that fired the event (recorder).</param>
        /// <param name="e">Generic event args.</param>
        private void TheLog_OnError(object sender, ErrorEventArgs e)
        {
            OnError(sender, e);
        }
        #endregion
        #region METHODS
        #region LOAD AND DEFAULTS
        /// <summary>
        /// Loads the recorder and sets the selected device
        /// </summary>
        /// <param name="SelectedDevice">The capture device to record from.</param>
        /// <param name="LogFolderPath">The path to the folder to log in.</param>
        /// <returns>True if the recorder loaded properly.</returns>
        public bool Load(SoundCaptureDevice SelectedDevice, string LogFolderPath)
        {
            try
            {
                // An unlisted device raises an error and leaves the previous selection, yet Load
                // still continues.
                SelectedSoundCaptureDevice = SelectedDevice;
                if (UseLog)
                {
                    // This is a full path, but the log's FileName setter keeps only the last
                    // segment. The file therefore ends up as "Core Recorder Log.txt" inside
                    // LogFolderPath.
                    string LogFilename = Path.Combine(LogFolderPath, "Core Recorder Log.txt");
                    if (this.TheLog.CreateLog(LogFolderPath, LogFilename) == false)
                    {
                        OnError(this, new ErrorEventArgs("Failed to create recorder log!"));
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                if (UseLog)
                {
                    TheLog.WriteLog("Load Error during Load. The error was " + e.Message);
                }
                OnError(this, new ErrorEventArgs(e.Message));
                return false;
            }
        }
        /// <summary>
        /// Load the recorder settings with the predefined default (highest) values
        /// </summary>
        public void DefaultSetup()
        {
            // The default output folder, while none is set.
            if (this.OutputFolder == "Unset") { this.OutputFolder = DefaultOutputFolder; }
            try
            {
                // Defaults are applied only while no sound format is chosen, so later calls keep
                // earlier choices.
                if (this.OutputSoundFormat == null)
                {
                    this.OutputAudioFormat = AudioFormat.MP3;
                    this.OutputFileExtension = ".mp3";
                    if (this.OutputSoundFormat == null)
                    {
                        FormatComparer comparer = new FormatComparer();
                        List<PcmSoundFormat> FormatList = Mp3SoundFormat.AllSourceFormats.ToList();
                        FormatList.Sort(comparer);
                        // The list is sorted ascending by sample rate, so Last is the highest
                        // rate.
                        this.OutputSoundFormat = FormatList.Last();
                    }
                    BitRateComparer comparer2 = new BitRateComparer();
                    List<Mp3BitRate> Mp3List = this.OutputSoundFormat.GetCompatibleMp3BitRates().ToList();
                    Mp3List.Sort(comparer2);
                    // The highest bitrate compatible with the chosen format.
                    this.OutputMp3BitRate = Mp3List.Last();
                }
                else { /*do nothing*/ }
            }
            catch
            {
                // Repeats the full default setup unconditionally after any failure above.
                this.OutputAudioFormat = AudioFormat.MP3;
                this.OutputFileExtension = ".mp3";
                FormatComparer comparer = new FormatComparer();
                List<PcmSoundFormat> FormatList = Mp3SoundFormat.AllSourceFormats.ToList();
                FormatList.Sort(comparer);
                this.OutputSoundFormat = FormatList.Last();
                BitRateComparer comparer2 = new BitRateComparer();
                List<Mp3BitRate> Mp3List = this.OutputSoundFormat.GetCompatibleMp3BitRates().ToList();
                Mp3List.Sort(comparer2);
                this.OutputMp3BitRate = Mp3List.Last();
            }
        }
        #endregion
        #region CHOICE PROPERTIES
        /// <summary>
        /// Gets a list of all capture devices installed/configured on the machine.
        /// </summary>
        public List<SoundCaptureDevice> AvailableSoundCaptureDevices
        {
            get
            {
                try
                {
                    return SoundCaptureDevice.AllAvailable.ToList();
                }
                catch
                {
                    return null;
                }
            }
        }
        /// <summary>
        /// Gets a list of all the available file formats for the audio file.
        /// </summary>
        public List<AudioFormat> AvailableAudioFormats
        {
            get
            {
                var AudioList = new List<AudioFormat>();
                AudioList.Add(AudioFormat.MP3);
                AudioList.Add(AudioFormat.PCMWavNoHeader);
                AudioList.Add(AudioFormat.WAVWithRiffHeader);
                return AudioList;
            }
        }
        /// <summary>
        /// Gets a list of all the available PCM sound formats (sample rate, bits per sample, audio channels).
        /// </summary>
        public List<PcmSoundFormat> AvailableSoundFormats
        {
            get
            {

                FormatComparer comparer = new FormatComparer();
                List<PcmSoundFormat> sampleList = PcmSoundFormat.StandardFormats.ToList();
                sampleList.Sort(comparer);
                return sampleList;
            }
        }
        /// <summary>
        /// Gets a list of all the available MP3BitRates.
        /// </summary>
        public List<Mp3BitRate> AvailableMp3BitRates
        {
            get
            {
                if (this.OutputSoundFormat != null)
                {
                    BitRateComparer comparer = new BitRateComparer();
                    List<Mp3BitRate> Mp3List = this.OutputSoundFormat.GetCompatibleMp3BitRates().ToList();
                    Mp3List.Sort(comparer);
                    return Mp3List;
                }
                else { return null; }
            }
        }
        #endregion
        #region RECORD METHODS
        /// <summary>
        /// Starts the recording session based off the selected options and devices.
        /// </summary>
        public void StartRecording()
        {
            if (Recording == false)
            {
                try
                {
                    // Runs first, so a format, extension and bitrate exist before the capture is
                    // configured.
                    DefaultSetup();
                    mp3SoundCapture.CaptureDevice = SelectedSoundCaptureDevice;
                    mp3SoundCapture.NormalizeVolume = Normalise;
                    // WaitOnStop is the inverse of ASyncStop: true by default means a non-waiting
                    // stop.
                    mp3SoundCapture.WaitOnStop = !ASyncStop;
                    switch (this.OutputAudioFormat)
                    {
                        case AudioFormat.PCMWavNoHeader:
                            mp3SoundCapture.OutputType = Mp3SoundCapture.Outputs.RawPcm;
                            break;
                        case AudioFormat.WAVWithRiffHeader:
                            mp3SoundCapture.OutputType = Mp3SoundCapture.Outputs.Wav;
                            break;
                        case AudioFormat.MP3:
                            mp3SoundCapture.OutputType = Mp3SoundCapture.Outputs.Mp3;
                            // The bitrate is passed only for MP3 output.
                            mp3SoundCapture.Mp3BitRate = this.OutputMp3BitRate;
                            break;
                        default:
                            break;
                    }
                    mp3SoundCapture.WaveFormat = OutputSoundFormat;
                    mp3SoundCapture.Start(OutputFileName);
                    // The flag is set only after Start returns and Started has fired. A failure
                    // leaves it false.
                    Started(this, new EventArgs());
                    this.recording = true;
                }
                catch (Exception e)
                {
                    if (UseLog)
                    {
                        TheLog.WriteLog("Recording Error during StartRecording. The error was " + e.Message);
                    }
                    this.recording = false;
                    this.OnError(this, new ErrorEventArgs("In: StartRecording : " + e.Message));
                }
            }
        }
        /// <summary>
        /// Stops the recording session based off the selecte options and devices.
        /// </summary>
        public void StopRecording()
        {
            if (Recording == true)
            {
                try
                {
                    mp3SoundCapture.Stop();
                    Stopped(this, new EventArgs());
                    // A failed stop also resets the flag, so the next StartRecording is not
                    // blocked.
                    this.recording = false;
                }
                catch (Exception e)
                {
                    if (UseLog)
                    {
                        TheLog.WriteLog("Recording Error during StopRecording. The error was " + e.Message);
                    }
                    this.recording = false;
                    this.OnError(this, new ErrorEventArgs("In: StopRecording : " + e.Message));
                }
            }
        }
        #endregion
        #endregion
    }

    /// <summary>
    /// Comparer class for Mp3 Bitrates( sort from Lowest to Highest (first to last))
    /// </summary>
    class BitRateComparer : IComparer<Mp3BitRate>
    {
        public int Compare(Mp3BitRate x, Mp3BitRate y)
        {
            // Ascending order, so Last after sorting is the highest bitrate.
            return x.CompareTo(y);
        }
    }
    /// <summary>
    /// Compare class for PCM SOunf Formats (sample rate) 
    /// note that since they are not always the same length, sorts differently than BitRateComparer
    /// </summary>
    class FormatComparer : IComparer<PcmSoundFormat>
    {
        public int Compare(PcmSoundFormat x, PcmSoundFormat y)
        {
            // Nulls sort first. Only the sample rate is compared, so formats with the same rate
            // but different bits or channels count as equal, and their order after List.Sort is
            // unspecified.
            if (x == null)
            {
                if(y == null)
                {
                    return 0;
                }
                else
                {
                    return -1;
                }
            }
            else if(y == null)
            {
                return 1;
            }
            else
            {
                return x.SampleRate.CompareTo(y.SampleRate);
            }
        }
    }
    /// <summary>
    /// Compare class for sound capture devices.
    /// </summary>
    class CaptureDeviceComparer : IComparer<SoundCaptureDevice>
    {
        public int Compare(SoundCaptureDevice x, SoundCaptureDevice y)
        {
            // Returns 0 only when description, driver GUID and module name all match, and -1
            // otherwise. This makes it usable for equality checks, not for ordering.
            bool match = true;
            match = match ? x.Description.CompareTo(y.Description) == 0 : false;
            match = match ? x.DriverGuid.CompareTo(y.DriverGuid) == 0 : false;
            match = match ? x.ModuleName.CompareTo(y.ModuleName) == 0 : false;
            if (!match) { return -1; }
            else { return 0; }
        }
    }

    /// <summary>
    /// The 3 types of audio formats avaialble (Ouputs in Mp3SoundCapture.Outputs)
    /// </summary>
    public enum AudioFormat
    {
        /// <summary>
        /// The numeric values are fixed. StartRecording maps each value to an Mp3SoundCapture
        /// output type.
        /// </summary>
        PCMWavNoHeader = 0,
        WAVWithRiffHeader = 1,
        MP3 = 2
    }
}
