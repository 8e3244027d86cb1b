/*
 * Holds one survival high score per level and defines the binary layout used to persist them.
 * Subclasses supply the actual storage through Save() and Ready.
 */
using System.Collections.Generic;
using System.IO;
using GameObjects;

namespace GameMainLoop
{
    public abstract class GameSaveInterface
    {
        public abstract bool Save();
        public abstract bool Ready
        {
            get;
        }

        /// <summary>
        /// Reads entries in array order, a string then a 32-bit int each, mirroring
        /// Save(BinaryWriter). Changing either order makes saved data unreadable.
        /// </summary>
        protected void Read(BinaryReader breader)
        {
            for(int i=0;i<SurvivalHighScores.Length;i++)
            {
                SurvivalHighScores[i] = new KeyValuePair<string, int>(breader.ReadString(), breader.ReadInt32());
            }
        }
        protected void Save(BinaryWriter bwriter)
        {
            for (int i = 0; i < SurvivalHighScores.Length; i++)
            {
                bwriter.Write(SurvivalHighScores[i].Key);
                bwriter.Write(SurvivalHighScores[i].Value);
            }
        }

        /// <summary>
        /// The index is the level: six entries, each starting as "empty" with a score equal to its
        /// index.
        /// </summary>
        public KeyValuePair<string, int>[] SurvivalHighScores = new KeyValuePair<string, int>[]
        {
                    new KeyValuePair<string,int>("empty",0),
                    new KeyValuePair<string,int>("empty",1),
                    new KeyValuePair<string,int>("empty",2),
                    new KeyValuePair<string,int>("empty",3),
                    new KeyValuePair<string,int>("empty",4),
                    new KeyValuePair<string,int>("empty",5)
        };

        public bool SurvivalHighScoreCheck(string PlayerName, int Score, int CurrentLevel)
        {
            // Ties keep the stored entry. At level 2 the default score is 2, so a score of 2
            // returns false and a score of 3 replaces it. A CurrentLevel outside 0 to 5 throws
            // IndexOutOfRangeException.
            if (SurvivalHighScores[CurrentLevel].Value >= Score)
            {//current is higher, return
                return false;
            }
            else
            {//new high score
                SurvivalHighScores[CurrentLevel] = new KeyValuePair<string, int>(PlayerName, Score);
                return true;
            }

        }
    }
}
