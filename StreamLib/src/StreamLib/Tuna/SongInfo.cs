namespace StreamLib.Tuna {
    /// <summary>
    /// Simple class to expose a playing song
    /// </summary>
    public class SongInfo {
        private readonly string fullTrackName;
        private readonly string artist;
        private readonly string track;
        
        /// <summary>
        /// Initializes a song with its artist and track name
        /// </summary>
        /// <param name="artist">artist name</param>
        /// <param name="track">track name</param>
        public SongInfo(string artist, string track) {
            // Passing only one null part makes HasArtistAndTrack false, and FullTrackName then
            // returns null because no full name was given.
            this.artist = artist;
            this.track = track;
        }

        /// <summary>
        /// Initializes a song with it's full name
        /// </summary>
        /// <param name="fullTrackName">Artist - Track</param>
        public SongInfo(string fullTrackName) {
            // Artist and Track stay null here; the full name is never split into its parts.
            this.fullTrackName = fullTrackName;
        }

        /// <summary>
        /// Checks wether the <see cref="FullTrackName"/> is an Artist-Track
        /// </summary>
        public bool HasArtistAndTrack {
            // Both parts must be non-null; the one-argument constructor leaves both null, so it
            // always falls back to the stored full name.
            get { return artist != null && track != null; }
        }

        /// <summary>
        /// The full track name. "Artist - Track"
        /// </summary>
        public string FullTrackName {
            // For example, artist "A" and track "B" give "A - B"; an empty artist still counts as
            // set and yields " - B".
            get { return HasArtistAndTrack ? artist + " - " + track : fullTrackName; }
        }
            
        /// <summary>
        /// The track name, if set
        /// </summary>
        public string Track {
            get { return track; }
        }

        /// <summary>
        /// The artist name, if set
        /// </summary>
        public string Artist {
            get { return artist; }
        }

        /// <summary>
        /// Image of this song if available, <c>null</c> otherwise.
        /// </summary>
        public string ImageUrl {
            get; set;
        }
        
        /// <summary>
        /// URL to purchase this song if available, <c>null</c> otherwise.
        /// </summary>
        public string PurchaseUrl {
            get; set;
        }
    }
}
