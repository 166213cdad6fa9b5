using System;
using System.IO;
using System.Windows.Forms;

namespace TALTENIA.EasyRecordingLibrary
{
    /// <summary>
    /// make a new log (object) to log errors and the like in applications.
    /// </summary>
    public class Log
    {
        /// <summary>
        /// The name of the log file.
        /// </summary>
        private string fileName;
        /// <summary>
        /// The folder the log is in.
        /// </summary>
        private string folderName;

        /// <summary>
        /// Delegate for OnError event. Params same as a generic event.
        /// </summary>
        public delegate void ErrorDelegate(object sender, ErrorEventArgs e);
        /// <summary>
        /// Event for log errors (calls ErrorDelegate), triggers in methods when error occurs.
        /// </summary>
        public event ErrorDelegate OnError;
       
        /// <summary>
        /// Gets and sets the log file name. Only sets to file name sent (strips anything else off)
        /// </summary>
        private string FileName
        {
            // Holds only the final path segment, never a folder part.
            get
            {
                return this.fileName;
            }

            set {
                try
                {
                    // Both slash kinds count as separators. Example: "C:\Logs/app.txt" keeps
                    // "app.txt".
                    string val = value.Replace("/", "\\");
                    string[] vals = val.Split("\\".ToCharArray());
                    this.fileName = vals[vals.Length - 1];
                }
                catch (Exception ex)
                {
                    this.fileName = "Error";
                    OnError?.Invoke(this, new ErrorEventArgs("Set property - FileName: " + ex.Message));
                }
            }
        }
        /// <summary>
        /// Gets and sets the folder name. Attempts to fix errors, sets to original on fail (which should be a fixed value anyway).
        /// </summary>
        private string FolderName
        {
            get
            {
                return this.folderName;
            }

            set
            {
                try
                {
                    // Forward slashes are turned into backslashes; nothing else is changed.
                    string val = value.Replace("/", "\\");
                    this.folderName = val;
                }
                catch (Exception ex)
                {
                    this.folderName = "Error";
                    OnError?.Invoke(this, new ErrorEventArgs("Set property - FolderName: " + ex.Message));
                }
            }
        }
        /// <summary>
        /// Gets the full path (from Log folder and file names).
        /// </summary>
        public string FullPath
        {
            get
            {
                // "Error" is the marker written by a failed setter, and in that case FullPath is
                // null.
                if(this.FileName != "Error" &&
                    this.FolderName != "Error")
                {
                    return Path.Combine(this.FolderName, this.FileName);
                }
                else { return null; }
            }
        }

        /// <summary>
        /// Constructor for Log object, generic constructor.
        /// </summary>
        public Log()
        { }
        
        /// <summary>
        /// Method that overwrites or creates a new specified log.
        /// </summary>
        /// <param name="FolName">The folder for the log.</param>
        /// <param name="FilName">The file name of the log file.</param>
        /// <returns>True if log was sure to be created properly</returns>
        public bool CreateLog(string FolName, string FilName)
        {
            // Creates the folder and an empty file only when they are missing. An existing log
            // keeps its content.
            try
            {
                this.FolderName = FolName;
                this.FileName = FilName;

                if (Directory.Exists(this.FolderName) == false)
                {
                    Directory.CreateDirectory(this.FolderName);
                }
                if (File.Exists(this.FullPath) == false)
                {
                    File.WriteAllText(this.FullPath, "");
                }
                return true;
            }
            catch (Exception ex)
            {
                this.OnError?.Invoke(this, new ErrorEventArgs("Error creating log. Error was: " + ex.Message));
                return false;
            }
        }
        /// <summary>
        /// Reads the log, returns the entire log file as a string.
        /// </summary>
        /// <returns>The entire file as a string.</returns>
        public string ReadLog()
        {
            try
            {
                string retStr = "";
                if (Directory.Exists(this.FolderName) && File.Exists(this.FullPath))
                {
                    retStr = File.ReadAllText(this.FullPath);
                }
                return retStr;
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, new ErrorEventArgs("ReadLog() : " + ex.Message));
                return null;
            }
        }
        /// <summary>
        /// Writes a new line to the log with timestamp.
        /// </summary>
        /// <param name="Entry">The message to be placed in the log.</param>
        /// <returns>True if the method ran properly.</returns>
        public bool WriteLog(string Entry)
        {
            try
            {
                bool RetVal = true;
                // Returns false without creating anything when the folder or file is missing, so
                // CreateLog must run before any write.
                if (Directory.Exists(this.FolderName) == false || File.Exists(this.FullPath) == false)
                {
                    RetVal = false;
                }
                else
                {
                    // The whole file is read and rewritten on every entry, so each write costs
                    // more as the log grows. Entries are separated by a blank line and prefixed
                    // with the long date and time. A failed read returns null, and the file is
                    // then left as it is.
                    string OldLog = this.ReadLog();
                    if (OldLog == null) { return false; }
                    string NewLog = OldLog + "\r\n\r\n" + DateTime.Today.ToLongDateString() + " " + DateTime.Now.ToLongTimeString() + " :: " + Entry;
                    File.WriteAllText(this.FullPath, NewLog);
                }
                return RetVal;
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, new ErrorEventArgs("WriteLog() : " + ex.Message));
                return false;
            }
        }
        /// <summary>
        /// Clears the log of all events, creates a fresh log file.
        /// </summary>
        /// <returns>True if the log file was cleared properly.</returns>
        public bool ClearLog()
        {
            try
            {
                this.CreateLog(this.FolderName, this.FileName);
                File.WriteAllText(this.FullPath, "");
                return true;
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, new ErrorEventArgs("ClearLog() : " + ex.Message));
                return false;
            }
        }
    }
}
