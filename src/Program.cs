using Microsoft.Phone.Shell;

namespace Descent
{
    /// <summary>
    /// The start, the part the phone did: creates the game, joins the window's focus to the
    /// phone's lifecycle service, and runs it.
    /// </summary>
    public static class Program
    {
        static void Main()
        {
            using (GameMain game = Create())
            {
                game.Run();
            }
        }

        public static GameMain Create()
        {
            GameMain game = new GameMain();
            game.Deactivated += PhoneApplicationService.Current.WindowDeactivated;
            game.Activated += PhoneApplicationService.Current.WindowActivated;
            return game;
        }
    }
}
