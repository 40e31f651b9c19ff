/*
 * Builds short promotional status messages by picking a random template from one of three fixed
 * lists and filling its {0} slot with the tuner's current station name or track name. Templates
 * are loaded once in the constructor, so every message method can index its list without a count
 * check. Filled messages are cut to maxChars by shortening only the inserted name; player messages
 * and the fixed fallback text are returned as written, with no length check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using StreamLib.Tuna;

namespace TunaDesktop
{
    public class TwitterHelper
    {
        List<string> playerStrings;
        List<string> stationStrings;
        List<string> trackStrings;

        /// <summary>
        /// Hold the template last picked by the matching method; each is read only within that same
        /// call.
        /// </summary>
        string playerMessage;
        string stationMessage;
        string trackMessage;

        Tuner tuner;

        /// <summary>
        /// Limit applied by MakeMessage to the whole formatted message, template text included.
        /// </summary>
        int maxChars;

        Random rnd = new Random();

        public TwitterHelper(Tuner tuner, int maxChars)
        {
            this.tuner = tuner;
            this.maxChars = maxChars;
            MakeStrings();
        }

        public string StationMessage()
        {
            // Next's upper bound is exclusive, so rand runs from 0 to Count - 1.
            int rand = rnd.Next(0, stationStrings.Count);
            stationMessage = stationStrings[rand];
            var stationName = tuner.CurrentStationName;

            // A null or empty name skips the template and returns a fixed message that never
            // passes through MakeMessage.
            if (String.IsNullOrEmpty(stationName))
            {
                return "Enjoying great tunes on ObmeVik! Check it out at http://musicplayer.example";
            }
            return MakeMessage(stationMessage, stationName);
        }

        public string PlayerMessage()
        {
            int rand = rnd.Next(0, playerStrings.Count);
            playerMessage = playerStrings[rand];
            return playerMessage;
        }

        public string TrackMessage()
        {
            int rand = rnd.Next(0, trackStrings.Count);
            trackMessage = trackStrings[rand];
            // Without a current song the fixed message is returned and the template picked above
            // goes unused.
            var song = tuner.Song;
            return (song != null)
                       ? MakeMessage(trackMessage, song.FullTrackName)
                       : "Enjoying great tunes on ObmeVik! Check it out at http://musicplayer.example";
        }

        string MakeMessage(string messageStem, string messageInsert)
        {
            // A single pass only collapses pairs: three spaces become two, and four also become
            // two.
            messageInsert = messageInsert.Replace("  ", " "); //replace double blanks with single blanks
            // Overflow is how many characters the formatted message exceeds maxChars by.
            var overflow = String.Format(messageStem, messageInsert).Length - maxChars;

            if (overflow > 0)
            {
                // Removing overflow + 3 characters leaves room for the three-character ellipsis,
                // so the result is exactly maxChars long. Example: maxChars 140, a formatted
                // length of 150 and a 30-character insert give overflow 10; the insert is cut to
                // 17 characters, "..." brings it to 20, and the message is 140. The insert must be
                // at least overflow + 3 characters long for Remove to accept the index.
                messageInsert = messageInsert.Remove(messageInsert.Length-(overflow + 3));
                messageInsert = messageInsert + "...";
            }

            return String.Format(messageStem, messageInsert);
        }

        /// <summary>
        /// Every station and track template contains exactly one {0} and no other braces, which
        /// String.Format in MakeMessage relies on.
        /// </summary>
        void MakeStrings()
        {
            #region Player

            playerStrings = new List<string>();

            playerStrings.Add("Enjoying the ObmeVik Desktop Player ♫ grab one at ♫ http://musicplayer.example/player");
            playerStrings.Add("Loving the desktop radio player from ObmeVik - free download from http://musicplayer.example");
            playerStrings.Add("I'm using the ObmeVik desktop player ♫ get yours here ♫ http://musicplayer.example/player");
            playerStrings.Add("I downloaded the ObmeVik desktop player ♫ http://musicplayer.example/player");
            playerStrings.Add("♫ Great tunes on the ObmeVik desktop player! http://musicplayer.example");
            playerStrings.Add("♫ Awesome music, awesome desktop radio player from ObmeVik ♫ http://musicplayer.example");
            playerStrings.Add("If you love music you'll love the ObmeVik desktop player! ♫  http://musicplayer.example/player");
            playerStrings.Add("Discovered the ObmeVik desktop player - awesome! ♫ http://musicplayer.example/player");

            #endregion

            #region Station Messages

            stationStrings = new List<string>();

            stationStrings.Add("♫ Tuned in to {0} via ObmeVik Desktop player from http://musicplayer.example/player");
            stationStrings.Add("Enjoying {0} via ObmeVik Desktop ♫  http://musicplayer.example/player");
            stationStrings.Add("Found a great station via the @musicplayerapp desktop app - {0} ♫");
            stationStrings.Add("Great tunes on {0} via the ObmeVik deskop player ♫ http://musicplayer.example/player");
            stationStrings.Add("{0} is awesome right now! Listening via the ObmeVik deskop player ♫  http://musicplayer.example/player");
            stationStrings.Add("Grab a ObmeVik deskop player and get tuned to {0} for awesome music ♫♫");
            stationStrings.Add("Locked to {0} on ObmeVik desktop ♫ http://musicplayer.example");
            stationStrings.Add("Loving {0} right now on ObmeVik desktop! ♫ http://musicplayer.example/player ♫");
            stationStrings.Add("♫ Really digging {0} on ObmeVik ♫ http://musicplayer.example ♫");

            #endregion

            #region Track Messages

            trackStrings = new List<string>();

            trackStrings.Add("Great tune on ObmeVik desktop! ♫{0}♫ - http://musicplayer.example/player");
            trackStrings.Add("Enjoying {0} on ObmeVik desktop!  ♫ http://musicplayer.example/player");
            trackStrings.Add("Rocking out to ♫ {0} ♫ on ObmeVik, what a great tune! http://musicplayer.example");
            trackStrings.Add("ObmeVik just played me {0} - awesome! ♫ ♫ http://musicplayer.example/player");
            trackStrings.Add("♫ Now playing: {0} on ObmeVik desktop - love this! ♫ http://musicplayer.example");
            trackStrings.Add("Great track now playing on @musicplayerapp - {0}. Awesome! ♫");
            trackStrings.Add("♫ Loving the music on ObmeVik desktop ♫ {0} via http://musicplayer.example/player");
            trackStrings.Add("♫ {0} is on the radio right now - wooo! http://musicplayer.example");
            trackStrings.Add("Listening to ♫ {0} via the ObmeVik desktop player ♫ download here http://musicplayer.example/player");
            trackStrings.Add("Great tunes on ObmeVik - {0} is on right now ♫ http://musicplayer.example");

            #endregion

        }

    }
}
