using System;

namespace TALTENIA.EasyRecordingLibrary
{
    /// <summary>
    /// Class providing extension recording functionality for iTunes (loading).
    /// </summary>
    public partial class iTunesRecorderExtension
    {
        #region LOAD
        /// <summary>
        /// Loads the extension: wires every event and sets up the recorder with its defaults.
        /// </summary>
        /// <returns>True if the extension loaded properly.</returns>
        private bool Load()
        {
            try
            {
                // Default handlers first, so each event has a subscriber before it is raised.
                this.OnError += iTunesRecorderExtension_OnError;
                this.OnStartRecording += iTunesRecorderExtension_OnStartRecording;
                this.OnStopRecording += iTunesRecorderExtension_OnStopRecording;
                this.OnTrackChange += iTunesRecorderExtension_OnTrackChange;
                this.theLog.OnError += TheLog_OnError;
                this.TheRecorder.OnError += TheRecorder_OnError;
                this.TheApp.OnPlayerPlayEvent += TheApp_OnPlayerPlayEvent;
                this.TheApp.OnQuittingEvent += TheApp_OnQuittingEvent;
                this.WaitTimer.Tick += WaitTimer_Tick;
                // Gives the recorder its format and file extension, so the first track's file name has one.
                this.TheRecorder.DefaultSetup();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
