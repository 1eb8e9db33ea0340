/*
 * Holds one highscore record and moves it to and from a binary stream. MarshalThrough hands each
 * field by reference, in a fixed order, to a Marshal. WriteMarshal writes those values to a
 * BinaryWriter, and ReadMarshal overwrites them from a BinaryReader, so one method serves both
 * directions. HighscoreEventArgs bundles a score with its rank numbers and a network flag.
 */
using System;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Net;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Storage;

namespace Highscores2
{
    public class Highscore
    {
        public DateTime Date;
        public string Gamertag;
        public string Gametype;
        public int Score;
        public int Statistic;
        public string Note;


        public Highscore()
        {
        }

        /// <summary>
        /// Falls back to the gamertag "Guest" when no gamer is signed in at that player index.
        /// </summary>
        public Highscore(PlayerIndex ix, int score)
            : this(Gamer.SignedInGamers[ix] == null ? "Guest" : Gamer.SignedInGamers[ix].Gamertag, score)
        {
        }

        /// <summary>
        /// Stamps the current local time, leaves gametype and note as empty strings and sets the
        /// statistic to zero.
        /// </summary>
        public Highscore(string gamertag, int score)
            : this(DateTime.Now, gamertag, "", score, 0, "")
        {
        }

        public Highscore(DateTime date, string gamertag, string gametype, int score, int statistic, string note)
        {
            Date = date;
            Gamertag = gamertag;
            Gametype = gametype;
            Score = score;
            Statistic = statistic;
            Note = note;
        }

        /// <summary>
        /// The name arguments are not written, so the stream holds only the six values in this
        /// order. Reading must follow the same order as writing, and adding or reordering a field
        /// changes the stored layout.
        /// </summary>
        public virtual void MarshalThrough(Marshal m)
        {
            m.Marshal("Date", ref Date);
            m.Marshal("Gamertag", ref Gamertag);
            m.Marshal("Gametype", ref Gametype);
            m.Marshal("Score", ref Score);
            m.Marshal("Statistic", ref Statistic);
            m.Marshal("Note", ref Note);
        }
    }
    
    public class WriteMarshal : Marshal
    {
        BinaryWriter writer;

        public WriteMarshal(BinaryWriter bw)
        {
            this.writer = bw;
        }

        public void Marshal(String name, ref DateTime date)
        {
            // Only the 64-bit tick count is stored, so the DateTimeKind is lost and ReadMarshal
            // rebuilds a date of unspecified kind.
            writer.Write(date.Ticks);
        }

        public void Marshal(String name, ref String txt)
        {
            writer.Write(txt);
        }

        public void Marshal(String name, ref int val)
        {
            writer.Write(val);
        }
    }

    public class ReadMarshal : Marshal
    {
        BinaryReader reader;

        public ReadMarshal(BinaryReader br)
        {
            this.reader = br;
        }

        public void Marshal(String name, ref DateTime date)
        {
            date = new DateTime(reader.ReadInt64());
        }

        public void Marshal(String name, ref String txt)
        {
            txt = reader.ReadString();
        }

        public void Marshal(String name, ref int val)
        {
            val = reader.ReadInt32();
        }
    }
    public class HighscoreEventArgs : EventArgs
    {
        public Highscore Score;
        public bool FromNetwork;

        public int RankInGamertag;
        public int RankInGametype;
        public int RankInGamertagAndGametype;
    }
}
