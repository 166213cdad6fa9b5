// STAND-IN for the iTunes application's COM interface (iTunesLib), a host program this machine
// lacks. It plays no sound. Every iTunesAppClass talks to the one running player, which starts with
// the first instance (or the first after a Quit) and reads its playlist from the file named by the
// environment variable ITUNES_PLAYLIST: one track a line, Name<TAB>Artist<TAB>Album. Events are
// raised at once, on the caller's thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace iTunesLib
{
    /// <summary>
    /// A track of the playlist.
    /// </summary>
    public interface IITTrack
    {
        /// <summary>
        /// The track's name.
        /// </summary>
        string Name { get; }
        /// <summary>
        /// The track's artist.
        /// </summary>
        string Artist { get; }
        /// <summary>
        /// The track's album.
        /// </summary>
        string Album { get; }
    }

    /// <summary>
    /// Handler of the play event; iTrack is the IITTrack that plays.
    /// </summary>
    public delegate void PlayerPlayEventHandler(object iTrack);
    /// <summary>
    /// Handler of the quitting event.
    /// </summary>
    public delegate void QuittingEventHandler();

    /// <summary>
    /// A connection to the running player.
    /// </summary>
    public class iTunesAppClass
    {
        #region PLAYER
        /// <summary>
        /// The player shared by every connection.
        /// </summary>
        private class Player
        {
            public readonly List<IITTrack> Tracks = new List<IITTrack>();
            public readonly List<iTunesAppClass> Apps = new List<iTunesAppClass>();
            public int Index;
            public bool Playing;
            public bool Quit;
        }
        /// <summary>
        /// A track read from the playlist file.
        /// </summary>
        private class Track : IITTrack
        {
            public string Name { get; set; }
            public string Artist { get; set; }
            public string Album { get; set; }
        }

        private static Player running;
        private readonly Player player;
        #endregion

        /// <summary>
        /// Fired when a track starts to play.
        /// </summary>
        public event PlayerPlayEventHandler OnPlayerPlayEvent;
        /// <summary>
        /// Fired when the player quits.
        /// </summary>
        public event QuittingEventHandler OnQuittingEvent;

        /// <summary>
        /// Connects to the running player, starting it when none runs.
        /// </summary>
        public iTunesAppClass()
        {
            if (running == null)
            {
                running = new Player();
                string playlist = Environment.GetEnvironmentVariable("ITUNES_PLAYLIST");
                if (!string.IsNullOrEmpty(playlist))
                {
                    foreach (string line in File.ReadAllLines(playlist).Where(l => l.Trim() != ""))
                    {
                        string[] fields = line.Split('\t').Concat(new[] { "", "" }).ToArray();
                        running.Tracks.Add(new Track { Name = fields[0], Artist = fields[1], Album = fields[2] });
                    }
                }
            }
            this.player = running;
            this.player.Apps.Add(this);
        }

        /// <summary>
        /// Plays the current track.
        /// </summary>
        public void Play()
        {
            this.CheckRunning();
            if (this.player.Tracks.Count > 0)
            {
                this.player.Playing = true;
                this.RaisePlay();
            }
        }
        /// <summary>
        /// Stops playing.
        /// </summary>
        public void Stop()
        {
            this.CheckRunning();
            this.player.Playing = false;
        }
        /// <summary>
        /// Moves to the next track; past the last one the player stops at the first.
        /// </summary>
        public void NextTrack()
        {
            this.CheckRunning();
            this.player.Index++;
            if (this.player.Index >= this.player.Tracks.Count)
            {
                this.player.Index = 0;
                this.player.Playing = false;
            }
            else if (this.player.Playing)
            {
                this.RaisePlay();
            }
        }
        /// <summary>
        /// Quits the player.
        /// </summary>
        public void Quit()
        {
            this.CheckRunning();
            foreach (iTunesAppClass app in this.player.Apps.ToArray())
            {
                app.OnQuittingEvent?.Invoke();
            }
            this.player.Quit = true;
            this.player.Playing = false;
            running = null;
        }

        /// <summary>
        /// Raises the play event for the current track on every connection.
        /// </summary>
        private void RaisePlay()
        {
            IITTrack track = this.player.Tracks[this.player.Index];
            foreach (iTunesAppClass app in this.player.Apps.ToArray())
            {
                app.OnPlayerPlayEvent?.Invoke(track);
            }
        }
        /// <summary>
        /// Throws when the player of this connection has quit.
        /// </summary>
        private void CheckRunning()
        {
            if (this.player.Quit)
            {
                throw new InvalidOperationException("iTunes is not running.");
            }
        }
    }
}
