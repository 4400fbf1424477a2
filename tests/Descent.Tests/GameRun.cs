extern alias game;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Reflection;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Descent.Tests
{
    /// <summary>
    /// Runs a GameMain as Program creates it, with a script that plays it: each condition the
    /// script yields is waited for, one frame at a time, before the script goes on.
    /// </summary>
    sealed class GameRun : GameComponent
    {
        const int maxFramesPerStep = 20000;
        // Every game stays referenced: disposing or finalizing one breaks the next one's window
        // and sound.
        static readonly List<GameMain> games = new List<GameMain>();
        static readonly Dictionary<FieldInfo, object> startStates = new Dictionary<FieldInfo, object>();
        readonly IEnumerator<Func<bool>> script;
        Func<bool> waitingFor;
        int frames;
        int step;
        bool finished;
        Exception failure;

        static GameRun()
        {
            foreach (FieldInfo field in typeof(States).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                if (!field.IsLiteral)
                {
                    startStates[field] = field.GetValue(null);
                }
            }
        }

        GameRun(Game game, IEnumerable<Func<bool>> script) : base(game)
        {
            this.script = script.GetEnumerator();
        }

        /// <summary>Fails if the game closes before its script ends, unless the script closes it.</summary>
        public static void Play(Func<GameMain, IEnumerable<Func<bool>>> script, bool keepSaves = false, bool closes = false)
        {
            foreach (KeyValuePair<FieldInfo, object> field in startStates)
            {
                field.Key.SetValue(null, field.Value);
            }
            // The lifecycle service lives as long as the process: it forgets the games before.
            SetField(PhoneApplicationService.Current, "Activated", null);
            SetField(PhoneApplicationService.Current, "Deactivated", null);
            SetField(PhoneApplicationService.Current, "deactivated", false);
            Accelerometer.TestReading = null;
            if (!keepSaves)
            {
                IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
                foreach (string file in new[] { "descent_game.save", "descent_game_resume.save" })
                {
                    if (store.FileExists(file))
                    {
                        store.DeleteFile(file);
                    }
                }
            }
            GameMain game = Program.Create();
            games.Add(game);
            game.IsFixedTimeStep = false;
            GameRun run = new GameRun(game, script(game));
            game.Components.Add(run);
            game.Run();
            SetKey(Keys.Escape, false);
            if (run.failure != null)
            {
                throw new Exception("step " + run.step + " failed", run.failure);
            }
            if (!run.finished && !closes)
            {
                throw new Exception("the game closed at step " + run.step + ", before its script ended");
            }
        }

        /// <summary>Plays as Play does and returns what the game wrote to standard output.</summary>
        public static string PlayAndRead(Func<GameMain, IEnumerable<Func<bool>>> script)
        {
            StringWriter output = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(output);
            try
            {
                Play(script);
            }
            finally
            {
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>Plays the full version: the licence is purchased for this game only.</summary>
        public static void PlayPurchased(Func<GameMain, IEnumerable<Func<bool>>> script)
        {
            LicenseInformation.SetPurchasedForTest(true);
            try
            {
                Play(script);
            }
            finally
            {
                LicenseInformation.SetPurchasedForTest(false);
            }
        }

        public override void Update(GameTime gameTime)
        {
            try
            {
                while (waitingFor == null || waitingFor())
                {
                    step++;
                    frames = 0;
                    if (!script.MoveNext())
                    {
                        finished = true;
                        Game.Exit();
                        return;
                    }
                    waitingFor = script.Current;
                }
                if (++frames > maxFramesPerStep)
                {
                    throw new TimeoutException("waited " + maxFramesPerStep + " frames");
                }
            }
            catch (Exception e)
            {
                failure = e;
                Game.Exit();
            }
        }

        /// <summary>A tap: pressed on the next frame, released on the one after.</summary>
        public static Func<bool> Tap(float x, float y)
        {
            Hold(x, y);
            Release(x, y);
            return Frames(2);
        }

        /// <summary>Waits for this many more frames: the first call comes in the current frame.</summary>
        public static Func<bool> Frames(int count)
        {
            int seen = 0;
            return () => seen++ >= count;
        }

        /// <summary>Holds or lets go of a key, as the window's keyboard events do.</summary>
        public static void SetKey(Keys key, bool down)
        {
            List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            keys.Remove(key);
            if (down)
            {
                keys.Add(key);
            }
        }

        /// <summary>
        /// The phone's Back button: Escape held for six frames, as a real press is, then up for one.
        /// </summary>
        public static Func<bool> Back()
        {
            SetKey(Keys.Escape, true);
            int seen = 0;
            return () =>
            {
                // The first call comes in the current frame, after the game's own update.
                if (++seen == 7)
                {
                    SetKey(Keys.Escape, false);
                }
                return seen > 7;
            };
        }

        public static T Field<T>(object target, string name)
        {
            return (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(target);
        }

        public static void SetField(object target, string name, object value)
        {
            target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(target, value);
        }

        public static void Call(object target, string name, params object[] arguments)
        {
            target.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(target, arguments);
        }

        /// <summary>From the main menu through level select into a run of level 0.</summary>
        public static IEnumerable<Func<bool>> StartRun()
        {
            yield return () => States.contentThreadLoaded;
            yield return Tap(400, 215);
            yield return Tap(170, 170);
            yield return () => States.appState == States.APP_STATE_IN_GAME;
        }

        public static void Hold(float x, float y)
        {
            game::Microsoft.Xna.Framework.Input.Touch.TouchPanel.GiveTouch(TouchLocationState.Pressed, new Vector2(x, y));
        }

        public static void Release(float x, float y)
        {
            game::Microsoft.Xna.Framework.Input.Touch.TouchPanel.GiveTouch(TouchLocationState.Released, new Vector2(x, y));
        }

        /// <summary>
        /// Tilts toward one of the run's pickups (energyBall, speedUpBall, boostBall, starBall)
        /// until the condition holds.
        /// </summary>
        public static Func<bool> Collect(GameMain game, string pickup, Func<bool> done)
        {
            object manager = Field<object>(game, "obstManager");
            return () =>
            {
                float target = Field<float>(Field<object>(manager, pickup), "angleInner");
                float turn = MathHelper.WrapAngle(MathHelper.ToRadians(target - Field<float>(game, "playerAngle")));
                Accelerometer.TestReading = new Vector3(0, MathHelper.Clamp(MathHelper.ToDegrees(turn) / 18.5f, -0.5f, 0.5f), 0);
                if (done())
                {
                    Accelerometer.TestReading = null;
                    return true;
                }
                return false;
            };
        }

        public static Func<bool> InMenu(short menuState)
        {
            return () => States.appState == States.APP_STATE_IN_MENU && States.menuState == menuState;
        }
    }
}
