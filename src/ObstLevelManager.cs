using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using Microsoft.Xna.Framework;

namespace Descent
{
    /// <summary>
    /// The table of levels, read once from Content/levels.json on the loading thread. Each level
    /// holds its chain of obstacle patterns, its models and textures, and its goal, which only
    /// counts in goal mode (States.gameMode 1).
    /// </summary>
    class ObstLevelManager
    {
        // Goal types: what collecting counts on a level.
        public const int OSTATKI = 1;   // obstacle hits
        public const int SZTABKI = 2;   // fuel pickups
        public const int KANISTRY = 3;  // fuel pickups
        public const int SPEED_UP = 4;  // finished hyper speed-ups
        public const int BOOST_UP = 5;  // finished boosts

        public static ObstLevel[] levels;

        public void init()
        {
            using (Stream stream = TitleContainer.OpenStream("Content/levels.json"))
            {
                levels = (ObstLevel[])new DataContractJsonSerializer(typeof(ObstLevel[])).ReadObject(stream);
            }
        }

        public static void resetLevels()
        {
            foreach (ObstLevel level in levels)
            {
                level.collecting = 0;
            }
        }

        public static bool checkIfDone()
        {
            ObstLevel level = levels[States.selectedLevel];
            return States.gameMode == States.GAME_MODE_STARS_COLLECTING && level.collecting >= level.goal;
        }
    }

    [DataContract]
    class ObstLevel
    {
        // Obstacle pattern types (ObstManager.OBST_TYPE_*): the first one, and the one that
        // follows each type.
        [DataMember] public int numStart;
        [DataMember] public int next1, next2, next25, next3, next35, next375, next4, next5, next5c;
        // Rings of each pattern before it changes.
        [DataMember] public int oneTypeNum, twoTypeNum, threeTypeNum, threeAndHalfTypeNum, fourTypeNum;
        [DataMember] public int twoAndHalf, three3_7, four_2_5, five, fiveClosed;
        // Model numbers (1 to 20) and obstacle texture numbers (1 to 8).
        [DataMember] public int[] obstType;
        [DataMember] public int[] obstTex;
        // The goal: its type, its target count and which pickups the level shows.
        [DataMember] public int type;
        [DataMember] public int goal;
        [DataMember] public bool star, speedBoost, hyperBoost;
        [DataMember] public string hudMsg, startMsg1, startMsg2;
        public int collecting;
    }
}
