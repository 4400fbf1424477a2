/*
 * Holds the game's shared numeric codes and the static fields that other code reads and writes as
 * global state. The constant groups reuse values, so 1 is both APP_STATE_IN_GAME and MENU_MAIN,
 * and a code only has meaning against the field it is stored in.
 */
namespace Descent
{
    static class States
    {
        /// <summary>
        /// Codes for appState.
        /// </summary>
        public const short APP_STATE_IN_GAME = 1;
        public const short APP_STATE_IN_MENU = 2;
        /// <summary>
        /// Codes for menuState, numbered 1 to 12.
        /// </summary>
        public const short MENU_MAIN = 1;
        public const short MENU_INFO = 2;
        public const short MENU_IN_GAME = 3;
        public const short MENU_BUTTON_WHILE_GAME = 4;
        public const short MENU_IN_GAME_END_GAME = 5;
        public const short MENU_MUSIC_PROMPT = 6;
        public const short MENU_BACK_BUTTON_PRESSED = 7;
        public const short MENU_LOADING_WINDOW = 8;
        public const short MENU_LEVEL_CHOSE_WINDOW = 9;
        public const short MENU_GO_TO_MARKETPLACE_WINDOW = 10;
        public const short MENU_OPEN_LEVEL_WINDOW = 11;
        public const short MENU_OPTIONS_WINDOW = 12;
        /// <summary>
        /// GAME_NORMAL and GAME_MODE_AFAP are both 0, and the next two groups also start at 0, so
        /// comparing a value against the wrong group gives false matches.
        /// </summary>
        public const int GAME_NORMAL = 0;
        public const int GAME_SPEED_UP = 1;
        public const int GAME_BOOST_UP = 2;
        public const int GAME_MODE_AFAP = 0;
        public const int GAME_MODE_STARS_COLLECTING = 1;

        /// <summary>
        /// BUTTON_NO_PRESSED is 0, the value buttonPressed starts with.
        /// </summary>
        public const short BUTTON_NO_PRESSED = 0;
        public const short BUTTON_GO_SLIDE = 1;
        public const short BUTTON_BACK_INFO = 2;
        public const short BUTTON_INFO = 3;
        public const short BUTTON_QUIT_MAIN_MENU = 4;
        public const short BUTTON_QUIT_IN_GAME = 5;
        public const short BUTTON_MENU_WHILE_GAME = 6;
        public const short BUTTON_RESUME = 7;
        public const short BUTTON_TRY_AGAIN = 8;
        public const short BUTTON_SOUNDS_ON_OFF = 9;
        public const short BUTTON_BUY_NOW = 10;
        public const short BUTTON_MUSIC_YES = 11;
        public const short BUTTON_MUSIC_NO = 12;
        public const short BUTTON_BACK_YES = 13;
        public const short BUTTON_BACK_NO = 14;
        public const short BUTTON_BOOST = 15;
        public const short BUTTON_LEVEL_SELECTED = 16;
        public const short BUTTON_GO_TO_MARKETPLACE_YES = 17;
        public const short BUTTON_GO_TO_MARKETPLACE_NO = 18;
        public const short BUTTON_OPEN_LEVEL_BACK = 19;
        public const short BUTTON_OPEN_LEVEL_NEXT = 20;
        public const short BUTTON_OPTIONS = 21;

        public static int puckUpCollided = 0;
        /// <summary>
        /// appState and menuState start at 0, which matches no APP_STATE_ or MENU_ constant, so
        /// they read as unset until assigned.
        /// </summary>
        public static int appState = 0;
        public static int gameState = 0;
        public static short menuState = 0;
        public static int gameMode = 0;
        public static int appStateTmp = 0;
        public static short menuStateTmp = 0;
        public static short buttonPressed = 0;

        public static int hiDist = 300;
        public static float soundsOn = 1;
        public static bool boostArt = false;
        public static bool hyperBoostArt = false;
        public static int vibrationFeedback = 0;
        public static int vibrtionTime = 150;
        public static bool doFlash = false;
        public static bool contentThreadLoaded = false;
        
        public static int selectedLevel = 0;
        public static int unlockedLevels = 0;
        public static int ulockedLevelInTrialMode = 0;
        public static float dist = 0.0f;
        public static int infoWindowTime = 0;
        /// <summary>
        /// numLevels is a mutable field, not a constant, so other code can change it at run time.
        /// </summary>
        public static int numLevels = 22;
    }
}
