using System.Windows.Forms;
using System;
using System.IO;
using System.Collections.Generic;
using iTunesLib;
using Istrib.Sound;
using Istrib.Sound.Formats;

namespace TALTENIA.EasyRecordingLibrary
{
    /// <summary>
    /// Class providing extension recording functionality for iTunes
    /// </summary>
    public partial class iTunesRecorderExtension
    {
        #region FIELDS, PROPERTIES AND EVENTS
        #region MAIN FIELDS
        /// <summary>
        /// The log for this iTunes recorder.
        /// </summary>
        private Log theLog = new Log();
        /// <summary>
        /// The iTunes application recording the music.
        /// </summary>
        private iTunesAppClass TheApp = new iTunesAppClass();
        /// <summary>
        /// The recorder that is used to record the iTunes music.
        /// </summary>
        private Recorder TheRecorder;
        /// <summary>
        /// The timer that controls starting and stoping recording.
        /// </summary>
        private Timer WaitTimer = new Timer();
        /// <summary>
        /// True if the recorder should record.
        /// </summary>
        private bool ShouldRecord;
        /// <summary>
        /// True if there is currently a track being changed.
        /// </summary>
        private bool InTrackChange;
        /// <summary>
        /// True if the application has started recording (for current play event).
        /// </summary>
        private bool Started;
        /// <summary>
        /// True if a track has just been changed.
        /// </summary>
        private bool JustChanged;
        /// <summary>
        /// True if the application should be logging.
        /// </summary>
        private bool UseLog;
        /// <summary>
        /// The start time for recording.
        /// </summary>
        private DateTime StartTime;
        /// <summary>
        /// The stop time for recording.
        /// </summary>
        private DateTime StopTime;
        #endregion

        #region PROPERTIES
        /// <summary>
        /// Represents the folder where the log file for this recorder is stored.
        /// </summary>
        private string logFolderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic) + "\\Audio Recorder\\";
        /// <summary>
        /// Gets or sets the log for this iTunes recorder.
        /// </summary>
        public Log TheLog
        {
            get
            {
                // Returns null whenever logging is off, even though theLog is always constructed.
                // Callers get the log object only after logging has been turned on.
                if (UseLog) { return theLog; }
                else { return null; }
            }

            set
            {
                // Assigning a log also turns logging on. No setter in this class turns it back
                // off.
                UseLog = true;
                theLog = value;
                // Whichever log the extension holds pipes its errors to OnError.
                theLog.OnError += TheLog_OnError;
            }
        }
        /// <summary>
        /// Gets and sets the sound capture device for recording.
        /// </summary>
        public Istrib.Sound.SoundCaptureDevice Device
        {
            get
            {
                return this.TheRecorder.SelectedSoundCaptureDevice;
            }

            set
            {
                // A new device is silently ignored while a capture is running, so a change only
                // takes effect with the next recording.
                if (!TheRecorder.Recording)
                {
                    TheRecorder.SelectedSoundCaptureDevice = value;
                }
            }
        }
        /// <summary>
        /// Gets and sets the recorder output folder.
        /// </summary>
        /// 
        public string OutputFolder
        {
            get
            {
                return this.TheRecorder.OutputFolder;
            }

            set
            {
                // Also ignored while capturing. ConcatFileName reads this folder at every track
                // start, so a change applies from the next file on.
                if (!this.TheRecorder.Recording)
                {
                    this.TheRecorder.OutputFolder = value;
                }
            }
        }
        /// <summary>
        /// Gets and sets the log folder for this recorder. Setting this value automatically creates a new log that is "ready to go"
        /// </summary>
        public string LogFolderPath
        {
            get
            {
                if (UseLog) { return logFolderPath; }
                else { return null; }
            }

            set
            {
                // Setting the path turns logging on, replaces the log object and creates "iTunes
                // Recorder Log.txt" there. It creates the folder if needed and keeps an existing
                // file's content.
                UseLog = true;
                logFolderPath = value;
                TheLog = new Log();
                TheLog.CreateLog(this.logFolderPath, "iTunes Recorder Log.txt");
            }
        }
        /// <summary>
        /// Gets the current recording status of the recorder.
        /// </summary>
        public bool Recording
        {
            get
            {
                // Started covers the span from the start command up to the first track file, when
                // the recorder itself is not yet capturing.
                if(Started || TheRecorder.Recording) { return true; }
                else { return false; }
            }
        }
        /// <summary>
        /// Gets a value indicating whether the program is waiting for iTunes to play.
        /// </summary>
        public bool Waiting
        {
            get
            {
                // True from StartWaiting until StopWaiting. It does not turn false by itself when
                // the stop minute passes.
                return WaitTimer.Enabled;
            }
        }
        #endregion

        #region EVENTS
        #region EVENT DELEGATES
        /// <summary>
        /// Used for the generic error handling event. Parameters the same as a generic event.
        /// </summary>
        public delegate void ErrorDelegate(object sender, ErrorEventArgs e);
        /// <summary>
        /// Used when recording is started. No parameters.
        /// </summary>
        public delegate void StartRecordingDelegate();
        /// <summary>
        /// Used when recording is stopped. No parameters.
        /// </summary>
        public delegate void StopRecordingDelegate();
        /// <summary>
        /// Used when the track is changed
        /// </summary>
        /// <param name="TrackName">Name of the new track.</param>
        public delegate void TrackChangeDelegate(string TrackName);
        #endregion
        /// <summary>
        /// Represents the generic event for iTunes error handling.
        /// </summary>
        public event ErrorDelegate OnError;
        /// <summary>
        /// Represents an event fired when recording has been started.
        /// </summary>
        public event StartRecordingDelegate OnStartRecording;
        /// <summary>
        /// Represents an event fired when recording has stopped.
        /// </summary>
        public event StopRecordingDelegate OnStopRecording;
        /// <summary>
        /// Represents an event fired when a track changes.
        /// </summary>
        public event TrackChangeDelegate OnTrackChange;
        #endregion
        #region OTHER PROPERTIES
        /// <summary>
        /// Gets the avaialbe capture devices for making a selection in applications.
        /// </summary>
        public List<Istrib.Sound.SoundCaptureDevice> AvailableDevices
        {
            get
            {
                return this.TheRecorder.AvailableSoundCaptureDevices;
            }
        }
        #endregion
        #endregion
        #region CONSTRUCTORS
        /// <summary>
        /// OverLoaded constructor for iTunesRecorderExtension
        /// </summary>
        /// <param name="DoUseLog">Should the application use a Log?</param>
        /// <param name="ALogFolderPath">The path to the desired folder to create a log file.</param>
        public iTunesRecorderExtension(bool DoUseLog, string ALogFolderPath)
        {
            UseLog = DoUseLog;
            // The recorder gets the same flag, so its core log is created only when logging is on.
            this.TheRecorder = new Recorder(UseLog);

            if (Load() == false)
            {
                OnError.Invoke(this, new ErrorEventArgs("Error loading! No recording can take place!"));
            }
            // With logging on, the extension's log is made in the given folder.
            if (UseLog) { this.LogFolderPath = ALogFolderPath; }
        }
        #endregion

        #region EXTENTION EVENT HANDLERS 
        /// <summary>
        /// Default event handler for the OnError event. Placeholder for completion.
        /// </summary>
        /// <param name="sender">Object the error occured in.</param>
        /// <param name="e">Generic event arguments.</param>
        private void iTunesRecorderExtension_OnError(object sender, ErrorEventArgs e)
        { }
        /// <summary>
        /// Default event handler for the OnStartRecording event. Placeholder for completion.
        /// </summary>
        private void iTunesRecorderExtension_OnStartRecording()
        { }
        /// <summary>
        /// Default event handler for the OnStopRecording event. Placeholder for completion.
        /// </summary>
        private void iTunesRecorderExtension_OnStopRecording()
        { }
        /// <summary>
        /// Default event handler for the OnTrackChange event. Placeholder for completion.
        /// </summary>
        /// <param name="TrackName">The name of the new track.</param>
        private void iTunesRecorderExtension_OnTrackChange(string TrackName)
        { }
        #endregion

        #region LOG EVENT HANDLERS
        /// <summary>
        /// Event handler for all log errors. Errors are piped through to the iTunes recorder error event.
        /// </summary>
        /// <param name="sender">Object the error occured in.</param>
        /// <param name="e">Generic event arguments.</param>
        private void TheLog_OnError(object sender, ErrorEventArgs e)
        {
            OnError(this, e);
        }
        #endregion

        #region RECORDER EVENT HANDLERS
        /// <summary>
        /// Event handler for the error OnError event for TheRecorder. Errors are piped through to the iTunes Error handler.
        /// </summary>
        /// <param name="sender">Object the error occured in.</param>
        /// <param name="e">Generic event arguments.</param>
        private void TheRecorder_OnError(object sender, ErrorEventArgs e)
        {
            // The sender text and the message are separated by a blank line in the log entry.
            theLog.WriteLog("Sender: " + sender.ToString() + "\r\n\r\nMessage: " + e.Message);

            OnError.Invoke(this, e);
        }
        #endregion

        #region ITUNES EVENT HANDLERS
        /// <summary>
        /// Event handler for the OnQuittingEvent event of TheApp. Stops recording when iTunes is quit.
        /// </summary>
        private void TheApp_OnQuittingEvent()
        {
            if (this.TheRecorder.Recording == true)
            {
                TheRecorder.StopRecording();
                // This goes to the recorder's own log, not to TheLog.
                TheRecorder.TheLog.WriteLog("iTunes closed.");
                //stop recording and let the user know that the app was closed.
                //they will also need to save the last track because no track change happens as iTunes is closing/closed.
                OnError(this, new ErrorEventArgs("iTunes has closed. Recording cannot continue. Please restart."));
            }
            else { }
        }
        /// <summary>
        /// Event handler for the OnPlayerPlay event of TheApp. Starts/stops recording and triggers the track change event.
        /// </summary>
        /// <param name="iTrack">The opbject with the parameters of the new track passed as a IITTrack.</param>
        private void TheApp_OnPlayerPlayEvent(object iTrack)
        {
            // Play events drive the session. While ShouldRecord is true, each new track opens a
            // new file. Once it is false, the next play event closes the recording.
            if (ShouldRecord == true) //start recording if we should
            {
                // TrackStart itself calls Play, which raises another play event. InTrackChange and
                // JustChanged make that echo be ignored, so one track gives one file.
                if (InTrackChange == false && JustChanged == false) //only initiate a track change if we are just starting a new big (not silence) track
                {
                    TrackStart((IITTrack)iTrack);
                }
                else if (JustChanged == true) //we just changed a track. do nothing to allow the first playevent for this track.
                {
                    // Clearing the flag here means the following play event is again treated as a
                    // real track change.
                    JustChanged = false;
                    return;
                }
                else { return; }
            }
            else if (ShouldRecord == false && TheRecorder.Recording == true) //can only stop recording if it has been started
            {
                // Capture is closed before the player stops. The log then names the file that was
                // just finished, since OutputFileName still holds it.
                TheRecorder.StopRecording();
                TheApp.Stop();
                TheRecorder.TheLog.WriteLog("Track stopped (ended). Track was: " + TheRecorder.OutputFileName);
                theLog.WriteLog("Application Stopped Recording");
                this.OnStopRecording();
            }
            else { return; }
        }
        #endregion
        #region OTHER PRIVATE FUNCTIONS
        /// <summary>
        /// Concatenates a valid file name based off the selected track
        /// </summary>
        /// <param name="TheTrack">Track to get information from.</param>
        /// <returns>True if the file name was properly concatenated.</returns>
        private bool ConcatFileName(IITTrack TheTrack)
        {
            // Builds OutputFolder\Artist\Album\Track plus the extension. For example, album "Live:
            // 1991" becomes folder "Live- 1991", because ':' is replaced explicitly besides the
            // invalid file name characters.
            try
            {
                char[] invalidDirChars = Path.GetInvalidPathChars();
                char[] invalidFileChars = Path.GetInvalidFileNameChars();
                string NewFileName = TheTrack.Name;
                string NewFileAlbumName = TheTrack.Album;
                string NewFileArtistName = TheTrack.Artist;
                #region strip invalid characters
                #region album
                // A null or empty album becomes "Blank", so the album folder level always exists.
                if (NewFileAlbumName == null || NewFileAlbumName == "")
                {
                    NewFileAlbumName = "Blank";
                }
                foreach (char c in invalidFileChars)
                {
                    NewFileAlbumName = NewFileAlbumName.Replace(c, '-');

                }
                NewFileAlbumName = NewFileAlbumName.Replace(":", "-");
                #endregion
                #region artist
                // Same rule for the artist: null or empty gives "Blank".
                if (NewFileArtistName == null || NewFileArtistName == "")
                {
                    NewFileArtistName = "Blank";
                }
                foreach (char c in invalidFileChars)
                {
                    NewFileArtistName = NewFileArtistName.Replace(c, '-');

                }
                NewFileArtistName = NewFileArtistName.Replace(":", "-");
                #endregion
                #region generic
                string newDir = TheRecorder.OutputFolder + "\\" + NewFileArtistName + "\\" + NewFileAlbumName + "\\";
                // The whole directory string, output folder included, loses its invalid path
                // characters. ':' is replaced in the artist and album names only, so a drive letter
                // in the output folder stays.
                foreach (char c in invalidDirChars)
                {
                    newDir = newDir.Replace(c, '-');

                }
                foreach (char c in invalidFileChars)
                {
                    // The file name uses the stricter file-name set, which includes '\' and '/'. A
                    // slash in a title therefore becomes '-' and cannot create subfolders.
                    NewFileName = NewFileName.Replace(c, '-');
                }
                #endregion
                #endregion

                //esnure path length < hard limit
                while (newDir.Length + NewFileName.Length + 4 > 260)
                {
                    NewFileAlbumName = NewFileAlbumName.Remove(NewFileAlbumName.Length - 1, 1);
                    NewFileArtistName = NewFileArtistName.Remove(NewFileArtistName.Length - 1, 1);
                    // The rebuilt directory has no trailing separator. Path.Combine below supplies
                    // it when the file name is appended.
                    newDir = Path.Combine(Path.Combine(TheRecorder.OutputFolder, NewFileArtistName), NewFileAlbumName);
                }
                #region final check/set locations
                if (Directory.Exists(newDir) == false)
                {//create if no exist
                    // CreateDirectory creates every missing level, output folder included.
                    Directory.CreateDirectory(newDir);
                }
                newDir = Path.Combine(newDir, NewFileName + this.TheRecorder.OutputFileExtension);//set the full file name
                // The recorder ignores this setter while capturing, so the previous capture must
                // already be stopped. TrackStart does that first.
                this.TheRecorder.OutputFileName = newDir;
                return true;
                #endregion
            }
            catch (Exception e)
            {
                // Any failure yields false, and TrackStart then skips to the next track.
                theLog.WriteLog("Error concat. new file name. Error was: " + e.Message);
                return false;
            }
        }
        /// <summary>
        /// Starts a track. Triggers the OnTrackChange event.
        /// </summary>
        /// <param name="TheTrack">Track that is being started.</param>
        private void TrackStart(IITTrack TheTrack)
        {
            try
            {
                // Set first, so play events raised by the Stop and Play calls below are ignored.
                InTrackChange = true;
                OnTrackChange(TheTrack.Name);
                // This logs the previous file, because OutputFileName still holds its name at this
                // point.
                TheRecorder.TheLog.WriteLog("Track stopped (ended). Track was: " + this.TheRecorder.OutputFileName);
                // The player stays stopped while the old file is closed and the new one opened. It
                // restarts only after capture has begun, so the track's start lands in the new
                // file.
                TheApp.Stop();
                #region stop recording on recorder
                if (this.TheRecorder.Recording == true)
                {
                    this.TheRecorder.StopRecording();
                }
                #endregion

                if (ConcatFileName(TheTrack) == true)
                {
                    this.TheRecorder.TheLog.WriteLog("Track started. Track name: " + this.TheRecorder.OutputFileName);
                    this.TheRecorder.StartRecording();
                    // Set before Play, so the play event that Play raises is swallowed once.
                    JustChanged = true;
                    TheApp.Play();
                }
                else//error!
                {
                    theLog.WriteLog("Error! File name not concat'd.");
                    OnError(this, new ErrorEventArgs("Error! File name not concat'd."));
                    TheApp.Stop();
                    InTrackChange = false;
                    // On a naming failure this track is skipped rather than recorded.
                    TheApp.NextTrack();
                    TheApp.Play();
                }
                InTrackChange = false;
            }
            catch (Exception e)
            {
                // Any exception clears the flag, so later play events are handled again, and
                // reaches OnError.
                InTrackChange = false;
                OnError(this, new ErrorEventArgs("Error changing track. Error was: " + e.Message));
            }
        }
        #endregion
        #region CONTROL METHODS
        /// <summary>
        /// Tick Event Handler for Timer
        /// </summary>
        /// <param name="sender">Timer that triggered the event.</param>
        /// <param name="e">The parameters for a generic event.</param>
        private void WaitTimer_Tick(object sender, EventArgs e)
        {//check stop time first
            // Stop is checked first, so if the start and stop times share the same hour and
            // minute, nothing starts. Only hour and minute are compared; the date and seconds are
            // ignored, so the schedule repeats daily while waiting. The timer ticks many times
            // within one minute.
            DateTime Now = DateTime.Now;
            if (Now.Hour == this.StopTime.Hour)
            {
                Now = DateTime.Now;
                if (Now.Minute == this.StopTime.Minute)
                {//stop on this minute then return
                    // This does not close the capture directly. The next play event does, because
                    // ShouldRecord is now false.
                    this.ShouldRecord = false;
                    this.Started = false;
                    return;
                }
                else { /*do nothing*/ }
            }
            else { /*do nothing*/ }
            //only get to this stop if stop time has not been reached
            Now = DateTime.Now;
            if (Now.Hour == this.StartTime.Hour)
            {
                if (DateTime.Now.Minute == this.StartTime.Minute && Started == false)
                {//start on this minute, only if started is false (ensures only played on play event if not ignore all but first start)
                    // Device is the recorder's selected device. LogFolderPath is null when logging
                    // is off.
                    if (this.TheRecorder.Load(Device, LogFolderPath) == true)
                    {
                        OnStartRecording();
                        this.ShouldRecord = true;
                        theLog.WriteLog("Application Started Recording");
                        TheApp.Play();
                        Started = true;
                    }
                    else
                    {
                        this.theLog.WriteLog("Recorder failed to load. Recording did NOT start.");
                        OnError(this, new ErrorEventArgs("Recorder failed to load. Recording did NOT start."));
                    }
                }
                else { /*do nothing*/ }
            }
            else { /*do nothing*/ }
        }
        /// <summary>
        /// Starts recording and waiting for iTunes to begin playing.
        /// </summary>
        /// <param name="AStartTime">The time to begin recording.</param>
        /// <param name="AStopTime">The time to end recording.</param>
        /// <param name="ADevice">The device to record with.</param>
        public void StartWaiting(DateTime AStartTime, DateTime AStopTime, Istrib.Sound.SoundCaptureDevice ADevice)
        {
            // Only the hour and minute of both times matter to the timer.
            this.StartTime = AStartTime;
            this.StopTime = AStopTime;
            // Ignored by the Device setter while capturing.
            this.Device = ADevice;
            WaitTimer.Enabled = true;
            Started = false;
            ShouldRecord = false;
        }
        /// <summary>
        /// Stops recording immediately and stops waiting for iTunes to start.
        /// </summary>
        public void StopWaiting()
        {
            // The capture is not closed here. The next play event ends it, since ShouldRecord is
            // false.
            WaitTimer.Enabled = false;
            ShouldRecord = false;
            Started = false;
            return;
        }
        /// <summary>
        /// Starts recording immediately, but will only record after iTunes starts playing music.
        /// </summary>
        /// <param name="ADevice">The device to record with.</param>
        /// <returns>True if the recording was started properly.</returns>
        public bool StartNow(Istrib.Sound.SoundCaptureDevice ADevice)
        {
            try{
                // A second call before StopNow or StopWaiting raises an error event and returns
                // false.
                if (!Started) //only allow start now once
                {
                    if (this.TheRecorder.Load(ADevice, this.LogFolderPath) == true)
                    {
                        this.OnStartRecording();
                        this.ShouldRecord = true;
                        this.theLog.WriteLog("Application Started Recording");
                        this.TheApp.Play();
                        this.Started = true;
                    }
                    else
                    {
                        this.theLog.WriteLog("Recorder failed to load. Recording did NOT start.");
                        this.OnError(this, new ErrorEventArgs("Recorder failed to load. Recording did NOT start."));
                        return false;
                    }
                }
                else { throw new Exception("Already started!"); }
                return true;
            }
            catch(Exception ex)
            {
                this.OnError(this, new ErrorEventArgs("Error starting immediately. Error was: " + ex.Message));
                return false;
            }
        }
        /// <summary>
        /// Stops recording immediately.
        /// </summary>
        public void StopNow()
        {
            // Stopping the player does not close the file itself. The capture ends on the next
            // play event, because ShouldRecord is now false.
            this.ShouldRecord = false;
            this.Started = false;
            TheApp.Stop();
        }
        /// <summary>
        /// Quits the recorder, stopping recording if it has started.
        /// </summary>
        public void Quit()
        {
            // Capture is stopped before quitting, so the quit handler finds nothing recording and
            // raises no error.
            if (this.TheRecorder.Recording == true)
            {
                this.TheRecorder.StopRecording();
            }
            TheApp.Quit();
        }
        #endregion
    }
}
