using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Storage;

namespace Highscores2
{
    /// <summary>
    /// The one store of high scores, attached to the game as a component. Scores are kept in
    /// memory and loaded from or saved to a file in a container of the storage device given, each
    /// written through Highscore.MarshalThrough after a count. With auto-save on, scores received
    /// from the network are saved on the next update.
    /// </summary>
    public class Storage : GameComponent
    {
        public const string CONTAINER_NAME = "Highscores2";
        public const string FILE_NAME = "Highscores.dat";

        public delegate bool HighscoreFilter(Highscore score);

        public event HighscoreEventHandler HighscoreAdded;

        private static Storage instance;

        private HashSet<Highscore> scores = new HashSet<Highscore>();
        private StorageDevice device;
        private bool autoSave;
        private bool unsavedNetworkScores;

        public static Storage Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Creates the one instance and adds it to the game's components.
        /// </summary>
        public static Storage Attach(Game game, bool autoSave)
        {
            instance = new Storage(game, autoSave);
            game.Components.Add(instance);
            return instance;
        }

        public Storage(Game game, bool autoSave)
            : base(game)
        {
            this.autoSave = autoSave;
        }

        public void SetDevice(StorageDevice device)
        {
            this.device = device;
        }

        /// <summary>
        /// Reads the stored scores into memory, beside those already there. Without a device, or
        /// without a file, nothing is read.
        /// </summary>
        public void StartLoading()
        {
            if (device == null || !device.IsConnected)
                return;

            using (StorageContainer container = device.OpenContainer(CONTAINER_NAME))
            {
                string path = Path.Combine(container.Path, FILE_NAME);
                if (!File.Exists(path))
                    return;

                using (BinaryReader reader = new BinaryReader(File.OpenRead(path)))
                {
                    ReadMarshal marshal = new ReadMarshal(reader);
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; ++i)
                    {
                        Highscore score = new Highscore();
                        score.MarshalThrough(marshal);
                        if (!Contains(score))
                            scores.Add(score);
                    }
                }
            }
        }

        /// <summary>
        /// Writes every score in memory over the stored file.
        /// </summary>
        public void StartSaving()
        {
            if (device == null || !device.IsConnected)
                return;

            using (StorageContainer container = device.OpenContainer(CONTAINER_NAME))
            {
                List<Highscore> all = new List<Highscore>(scores);
                using (BinaryWriter writer = new BinaryWriter(File.Open(Path.Combine(container.Path, FILE_NAME), FileMode.Create)))
                {
                    WriteMarshal marshal = new WriteMarshal(writer);
                    writer.Write(all.Count);
                    foreach (Highscore score in all)
                        score.MarshalThrough(marshal);
                }
            }
            unsavedNetworkScores = false;
        }

        /// <summary>
        /// Adds a score, unless the same score is already held, and raises HighscoreAdded with its
        /// ranks. Returns whether it was added.
        /// </summary>
        public bool AddHighscoreSynchronous(Highscore score, bool fromNetwork)
        {
            if (Contains(score))
                return false;

            scores.Add(score);
            if (fromNetwork)
                unsavedNetworkScores = true;

            if (HighscoreAdded != null)
            {
                HighscoreEventArgs args = new HighscoreEventArgs();
                args.Score = score;
                args.FromNetwork = fromNetwork;
                args.RankInGamertag = Rank(score, true, false);
                args.RankInGametype = Rank(score, false, true);
                args.RankInGamertagAndGametype = Rank(score, true, true);
                HighscoreAdded(this, args);
            }
            return true;
        }

        /// <summary>
        /// Keeps only the scores the filter accepts.
        /// </summary>
        public void KeepSomeHighscores(HighscoreFilter filter)
        {
            HashSet<Highscore> kept = new HashSet<Highscore>();
            foreach (Highscore score in scores)
            {
                if (filter(score))
                    kept.Add(score);
            }
            scores = kept;
        }

        /// <summary>
        /// Keeps only the best max scores.
        /// </summary>
        public void KeepSomeHighscores(int max)
        {
            HashSet<Highscore> kept = new HashSet<Highscore>();
            foreach (Highscore score in QueryHighscores(null, null, null, null, max))
                kept.Add(score);
            scores = kept;
        }

        /// <summary>
        /// The scores that match every criterion given (null matches all), best first, at most max.
        /// Equal scores keep the earlier one first.
        /// </summary>
        public Highscore[] QueryHighscores(string gamertag, string gametype, int? statistic, int? minScore, int max)
        {
            List<Highscore> found = new List<Highscore>();
            foreach (Highscore score in scores)
            {
                if (gamertag != null && score.Gamertag != gamertag) continue;
                if (gametype != null && score.Gametype != gametype) continue;
                if (statistic != null && score.Statistic != statistic.Value) continue;
                if (minScore != null && score.Score < minScore.Value) continue;
                found.Add(score);
            }
            found.Sort(CompareBestFirst);
            if (found.Count > max)
                found.RemoveRange(max, found.Count - max);
            return found.ToArray();
        }

        public override void Update(GameTime gameTime)
        {
            if (autoSave && unsavedNetworkScores && device != null)
                StartSaving();
        }

        private static int CompareBestFirst(Highscore a, Highscore b)
        {
            int by_score = b.Score.CompareTo(a.Score);
            return by_score != 0 ? by_score : a.Date.CompareTo(b.Date);
        }

        /// <summary>
        /// 1 for the best among the scores of the same gamertag and/or game type.
        /// </summary>
        private int Rank(Highscore score, bool sameGamertag, bool sameGametype)
        {
            Highscore[] ranked = QueryHighscores(sameGamertag ? score.Gamertag : null, sameGametype ? score.Gametype : null, null, null, int.MaxValue);
            return Array.IndexOf(ranked, score) + 1;
        }

        private bool Contains(Highscore score)
        {
            foreach (Highscore held in scores)
            {
                if (held.Date == score.Date && held.Gamertag == score.Gamertag && held.Gametype == score.Gametype &&
                    held.Score == score.Score && held.Statistic == score.Statistic && held.Note == score.Note)
                    return true;
            }
            return false;
        }
    }
}
