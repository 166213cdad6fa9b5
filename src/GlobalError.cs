using System.IO;

namespace TALTENIA.EasyRecordingLibrary
{
    /// <summary>
    /// Placeholder class for global error handling.
    /// </summary>
    public class GlobalError
    {
        public GlobalError()
        { }
    }
    /// <summary>
    /// Generic error event arguments.
    /// </summary>
    public class ErrorEventArgs
    {  
        /// <summary>
        /// The message for the error that occured or event to be logged
        /// </summary>
        public string Message;
        /// <summary>
        /// Constructor for ErrorEvent args. Defines the base message (mandatory!)
        /// </summary>
        /// <param name="AMessage">The message to initilaize the object with.</param>
        public ErrorEventArgs(string AMessage)
        {
            // The message is stored exactly as given, with no check for null or empty text.
            Message = AMessage;
        }
    }
}
