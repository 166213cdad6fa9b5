using System;
using System.IO;
using System.Linq;
using System.Threading;
using iTunesLib;
using TALTENIA.EasyRecordingLibrary;

namespace RecordPlaylist
{
    /// <summary>
    /// Records what iTunes plays, one file a track: RecordPlaylist.exe OUTPUT_FOLDER LOG_FOLDER
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: RecordPlaylist.exe OUTPUT_FOLDER LOG_FOLDER");
                return 2;
            }
            int trackChanges = 0;
            var extension = new iTunesRecorderExtension(true, args[1]);
            extension.OutputFolder = args[0];
            extension.OnStartRecording += () => Console.WriteLine("Recording started");
            extension.OnTrackChange += name => Console.WriteLine("Track changed: " + name + " (" + ++trackChanges + ")");
            extension.OnStopRecording += () => Console.WriteLine("Recording stopped");
            extension.OnError += (sender, e) => Console.WriteLine("Error: " + e.Message);

            if (extension.StartNow(extension.AvailableDevices.First()) == false)
            {
                return 1;
            }
            // This program is another listener of the same iTunes: it moves on after about a
            // second, until a move starts no new track (past the last one iTunes stops).
            var iTunes = new iTunesAppClass();
            int changesBefore;
            do
            {
                changesBefore = trackChanges;
                Thread.Sleep(1000);
                iTunes.NextTrack();
            } while (trackChanges > changesBefore);
            extension.StopNow();
            // The next play event closes the last file.
            iTunes.Play();
            extension.Quit();

            foreach (string file in Directory.GetFiles(args[0], "*", SearchOption.AllDirectories).OrderBy(f => f))
            {
                Console.WriteLine(file + " (" + new FileInfo(file).Length + " bytes)");
            }
            return 0;
        }
    }
}
