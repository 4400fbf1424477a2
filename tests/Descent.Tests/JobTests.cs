using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Devices.Sensors;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Xunit;
using static Descent.Tests.GameRun;

namespace Descent.Tests
{
    /// <summary>
    /// One test for each job of the game, played through GameMain as Program starts it.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void StartShowsTheLoadingScreenThenTheMainMenuWithAllContentLoaded()
        {
            // With the defaults, the saves are deleted first and the play fails if the game closes
            // before this script ends.
            Play(game => Start());
        }

        static IEnumerable<Func<bool>> Start()
        {
            // Code before the first yield runs in GameRun's first Update, so these asserts check
            // the start state before the loading thread has finished.
            Assert.Equal(States.APP_STATE_IN_MENU, States.appState);
            Assert.Equal(States.MENU_MAIN, States.menuState);
            yield return () => States.contentThreadLoaded;
            // Frames(5) is false on its first five calls and true on the sixth, because seen goes
            // 0..5 against 5, so the next assert runs five frames after this one.
            yield return Frames(5);
            // InMenu builds a condition, and the trailing call evaluates it at once.
            Assert.True(InMenu(States.MENU_MAIN)());
        }

        [Fact]
        public void SettingsAreWrittenAtExitAndReadAtTheNextStart()
        {
            // The three plays run in turn and share the save files. Only the first deletes them,
            // so the later two start from what the one before wrote at exit. The first two end the
            // game themselves, which is what closes: true allows.
            Play(game => ChangeSettingsAndQuit(), closes: true);
            Play(game => CheckSettingsAndEscape(), keepSaves: true, closes: true);
            Play(game => CheckSettingsAfterEscape(), keepSaves: true);
        }

        static IEnumerable<Func<bool>> ChangeSettingsAndQuit()
        {
            yield return () => States.contentThreadLoaded;
            // Set directly. These exact values come back in the next play only if exit writes them
            // to the save.
            States.hiDist = 1234;
            States.unlockedLevels = 3;
            // From the Options script: this opens the options window, the next two taps toggle
            // sound (to 0) and vibration (to 1), and the tap at 400,400 returns to the main menu.
            yield return Tap(400, 285);
            yield return Tap(210, 270);
            yield return Tap(590, 270);
            yield return Tap(400, 400);
            yield return Tap(400, 410);
            // Once the game exits, Update is no longer called, so this wait never completes and
            // the throw below is reached only if the game keeps running.
            yield return Frames(100);
            throw new Exception("quit did not end the game");
        }

        static IEnumerable<Func<bool>> CheckSettingsAndEscape()
        {
            // Play restored every States field to its start value before this game was made, so
            // these values can only have come from the kept save file.
            Assert.Equal(1234, States.hiDist);
            Assert.Equal(0, States.soundsOn);
            Assert.Equal(3, States.unlockedLevels);
            Assert.Equal(1, States.vibrationFeedback);
            yield return () => States.contentThreadLoaded;
            // Changed and then left by Back on the main menu. The third play expects 2000, so this
            // way out writes the save too.
            States.hiDist = 2000;
            yield return Back();
            yield return Frames(100);
            throw new Exception("Escape on the main menu did not end the game");
        }

        static IEnumerable<Func<bool>> CheckSettingsAfterEscape()
        {
            Assert.Equal(2000, States.hiDist);
            Assert.Equal(3, States.unlockedLevels);
            // The script ends after loading, so GameRun exits the game itself and no closes flag
            // is needed.
            yield return () => States.contentThreadLoaded;
        }

        [Fact]
        public void InfoShowsTheHiScoreAndGoesBack()
        {
            Play(game => Info());
        }

        static IEnumerable<Func<bool>> Info()
        {
            yield return () => States.contentThreadLoaded;
            yield return Tap(400, 350);
            Assert.True(InMenu(States.MENU_INFO)());
            yield return Tap(400, 400);
            Assert.True(InMenu(States.MENU_MAIN)());
            yield return Tap(400, 350);
            // Back holds Escape for six frames and releases it on the seventh; from Info it lands
            // on the main menu, as the tap did.
            yield return Back();
            Assert.True(InMenu(States.MENU_MAIN)());
        }

        [Fact]
        public void OptionsToggleSoundAndVibration()
        {
            string output = PlayAndRead(game => Options(game));
            Assert.Contains("Vibration: 150 ms", output);
        }

        static IEnumerable<Func<bool>> Options(GameMain game)
        {
            // The main menu's sound icon works while the loading thread has yet to make the music.
            Assert.False(States.contentThreadLoaded);
            // Each tap flips soundsOn, so two taps bring it back to 1.
            yield return Tap(670, 380);
            Assert.Equal(0, States.soundsOn);
            yield return Tap(670, 380);
            Assert.Equal(1, States.soundsOn);
            yield return () => States.contentThreadLoaded;
            // Read by reflection. The asserts below show that turning sound off pauses this loop
            // rather than stopping it, and turning sound on again resumes it.
            SoundEffectInstance menuLoop = Field<SoundEffectInstance>(game, "sfxMenu1Inst");
            Assert.Equal(SoundState.Playing, menuLoop.State);
            yield return Tap(400, 285);
            Assert.True(InMenu(States.MENU_OPTIONS_WINDOW)());
            yield return Tap(210, 270);
            Assert.Equal(0, States.soundsOn);
            Assert.Equal(SoundState.Paused, menuLoop.State);
            yield return Tap(210, 270);
            Assert.Equal(1, States.soundsOn);
            Assert.Equal(SoundState.Playing, menuLoop.State);
            yield return Tap(590, 270);
            Assert.Equal(1, States.vibrationFeedback);
            yield return Tap(590, 270);
            // The flag is left at 0. The next Play restores the captured start state anyway.
            Assert.Equal(0, States.vibrationFeedback);
            yield return Tap(400, 400);
            Assert.True(InMenu(States.MENU_MAIN)());
        }

        [Fact]
        public void LevelSelectPagesAndOpensOnlyLevelZeroInTheTrial()
        {
            Play(game => LevelSelect());
        }

        static IEnumerable<Func<bool>> LevelSelect()
        {
            // Level select opens before loading ends. Picking a level shows the loading window,
            // and the game is entered only once contentThreadLoaded is true.
            Assert.False(States.contentThreadLoaded);
            yield return Tap(400, 215);
            Assert.True(InMenu(States.MENU_LEVEL_CHOSE_WINDOW)());
            yield return Tap(170, 170);
            Assert.Equal(States.MENU_LOADING_WINDOW, States.menuState);
            yield return () => States.appState == States.APP_STATE_IN_GAME;
            Assert.True(States.contentThreadLoaded);
            Assert.Equal(0, States.selectedLevel);
            // The pause tap and then 400,395 lead back to the main menu, as the Pause script
            // confirms, and 400,215 reopens level select.
            yield return Tap(400, 450);
            yield return Tap(400, 395);
            yield return Tap(400, 215);
            yield return Tap(400, 400);
            yield return Tap(475, 400);
            // After the taps at 400,400 and 475,400, this same spot no longer starts a run. The
            // window stays open, while after 400,400 and 275,400 it starts level 0 again.
            yield return Tap(170, 170);
            Assert.True(InMenu(States.MENU_LEVEL_CHOSE_WINDOW)());
            yield return Tap(400, 400);
            yield return Tap(275, 400);
            yield return Tap(325, 170);
            Assert.True(InMenu(States.MENU_LEVEL_CHOSE_WINDOW)());
            yield return Tap(170, 170);
            Assert.Equal(States.APP_STATE_IN_GAME, States.appState);
            Assert.Equal(0, States.selectedLevel);
        }

        [Fact]
        public void ARunSpeedsUpDrainsEnergySteersAndMeetsObstaclesAndFuel()
        {
            string output = PlayAndRead(game => Run(game));
            Assert.Contains("Vibration: 150 ms", output);
        }

        static IEnumerable<Func<bool>> Run(GameMain game)
        {
            foreach (Func<bool> step in StartRun())
            {
                yield return step;
            }
            // Turned on so that the obstacle hit can vibrate; the test looks for the 150 ms line.
            States.vibrationFeedback = 1;
            object obstManager = Field<object>(game, "obstManager");
            // 0.0018 is the speed the tunnel settles back to after a speed-up, as the Pickups
            // script asserts.
            yield return () => Field<float>(game, "tunnelSpeed") >= 0.0018f;
            float dist = States.dist;
            float energy = Field<float>(game, "energy");
            yield return Frames(10);
            Assert.True(States.dist > dist);
            Assert.True(Field<float>(game, "energy") < energy);

            float angle = Field<float>(game, "playerAngle");
            // One frame with Y at 0.2 adds 0.2 * 18.5 = 3.7 to playerAngle. Collect inverts this
            // same factor to aim.
            Accelerometer.TestReading = new Vector3(0, 0.2f, 0);
            yield return Frames(1);
            Accelerometer.TestReading = null;
            Assert.Equal(angle + 0.2f * 18.5f, Field<float>(game, "playerAngle"), 3);
            // The Pressed touch is queued once and the Released only after the measurement, so the
            // finger counts as held in between. Frames(3) lets the press take effect before the
            // one-frame turn of 4.8 is measured.
            Hold(50, 240);
            yield return Frames(3);
            angle = Field<float>(game, "playerAngle");
            yield return Frames(1);
            Assert.Equal(angle + 4.8f, Field<float>(game, "playerAngle"), 3);
            Release(50, 240);

            HashSet<int> patterns = new HashSet<int>();
            float before = 0;
            // A hit is a drop of at least 5 energy in one frame while tunnelSpeed is 0. Because
            // before starts at 0, the first frame can never count as a hit.
            yield return () =>
            {
                patterns.Add(Field<int>(obstManager, "obstType"));
                float now = Field<float>(game, "energy");
                bool hit = now <= before - 5 && Field<float>(game, "tunnelSpeed") == 0;
                before = now;
                return hit && patterns.Count > 1;
            };
            Assert.Subset(new HashSet<int> { ObstManager.OBST_TYPE_ONE, ObstManager.OBST_TYPE_TWO }, patterns);

            // After seven cycles of the patterns the rings come closer, but not on every update.
            SetField(obstManager, "level", 7);
            // Setting the field to 7 lets the game's own next cycle take it to 8, the first level
            // with closer rings.
            yield return () => Field<int>(obstManager, "level") == 8;
            float lastStart = Field<float>(obstManager, "obstStart");
            bool spawnedBefore = false;
            bool everyUpdate = false;
            // spawned is true on a frame where obstStart changed. everyUpdate records two such
            // frames in a row, and the wait ends when the pattern moves past OBST_TYPE_ONE.
            yield return () =>
            {
                float start = Field<float>(obstManager, "obstStart");
                bool spawned = start != lastStart;
                everyUpdate |= spawned && spawnedBefore;
                spawnedBefore = spawned;
                lastStart = start;
                return Field<int>(obstManager, "obstType") != ObstManager.OBST_TYPE_ONE;
            };
            Assert.False(everyUpdate);

            // The hit left tunnelSpeed at 0, so the script waits for the normal speed again before
            // steering to fuel.
            yield return () => Field<float>(game, "tunnelSpeed") >= 0.0018f;
            float fuelBefore = Field<float>(game, "energy");
            // Draining alone never raises energy. A rise of 9 or more since the previous frame can
            // only come from a fuel pickup, and fuelBefore follows the value every frame.
            yield return Collect(game, "energyBall", () =>
            {
                float now = Field<float>(game, "energy");
                bool gained = now >= fuelBefore + 9;
                fuelBefore = now;
                return gained;
            });
        }

        [Fact]
        public void HyperSpeedUpWidensTheViewAndABoostFadesTheObstacles()
        {
            Play(game => Pickups(game));
        }

        static IEnumerable<Func<bool>> Pickups(GameMain game)
        {
            foreach (Func<bool> step in StartRun())
            {
                yield return step;
            }
            object obstManager = Field<object>(game, "obstManager");
            yield return Collect(game, "speedUpBall", () => States.gameState == States.GAME_SPEED_UP);
            float widest = 1;
            float fastest = 0;
            // Keeps the widest fov and the highest tunnelSpeed seen until the speed-up ends. fov
            // must then be back to 1 or below and the speed exactly 0.0018.
            yield return () =>
            {
                widest = Math.Max(widest, Field<float>(game, "fov"));
                fastest = Math.Max(fastest, Field<float>(game, "tunnelSpeed"));
                return States.gameState == States.GAME_NORMAL;
            };
            Assert.True(widest > 2);
            Assert.True(fastest > 0.0018f + 0.0015f);
            Assert.True(Field<float>(game, "fov") <= 1);
            Assert.Equal(0.0018f, Field<float>(game, "tunnelSpeed"));

            // The pickups together go past the trial's 175 miles, so each starts afresh.
            SetField(obstManager, "dist", 0f);
            // boostArt marks a boost ready to use. The tap spends it and starts GAME_BOOST_UP.
            Assert.True(States.boostArt);
            yield return Tap(665, 450);
            Assert.Equal(States.GAME_BOOST_UP, States.gameState);
            Assert.False(States.boostArt);
            // During the boost the obstacles fade to 0.3 or less. At its end their alpha is
            // exactly 1 again.
            yield return () => Field<float>(obstManager, "obstAlpha") <= 0.3f;
            yield return () => States.gameState == States.GAME_NORMAL;
            Assert.Equal(1f, Field<float>(obstManager, "obstAlpha"));
            Assert.Equal(0.0018f, Field<float>(game, "tunnelSpeed"));
            SetField(obstManager, "dist", 0f);
            // Picking up a boostBall makes a boost ready again.
            yield return Collect(game, "boostBall", () => States.boostArt);
        }

        [Fact]
        public void PauseStopsTheTunnelResumesAtTheSameSpeedAndQuits()
        {
            Play(game => Pause(game));
        }

        static IEnumerable<Func<bool>> Pause(GameMain game)
        {
            foreach (Func<bool> step in StartRun())
            {
                yield return step;
            }
            // Sixty frames let the tunnel speed up before pausing.
            yield return Frames(60);
            yield return Tap(400, 450);
            Assert.Equal(States.MENU_IN_GAME, States.menuState);
            // The pause sets tunnelSpeed to 0 and keeps the running speed in tempTunnelSpeed,
            // which the resume brings back.
            Assert.Equal(0f, Field<float>(game, "tunnelSpeed"));
            float speed = Field<float>(game, "tempTunnelSpeed");
            Assert.True(speed > 0);
            float energy = Field<float>(game, "energy");
            yield return Frames(10);
            // Energy does not drain while paused.
            Assert.Equal(energy, Field<float>(game, "energy"));
            yield return Tap(400, 265);
            Assert.Equal(States.MENU_BUTTON_WHILE_GAME, States.menuState);
            // Back pauses a running game, and a second Back resumes it.
            yield return Back();
            Assert.Equal(States.MENU_IN_GAME, States.menuState);
            yield return Back();
            Assert.Equal(States.MENU_BUTTON_WHILE_GAME, States.menuState);
            Assert.True(Field<float>(game, "tunnelSpeed") >= speed);
            yield return Tap(400, 450);
            yield return Tap(400, 395);
            Assert.True(InMenu(States.MENU_MAIN)());
        }

        [Fact]
        public void GameOverCoastsToAStopShowsTheHiScoreAndTriesAgainOrQuits()
        {
            Play(game => GameOver(game));
        }

        static IEnumerable<Func<bool>> GameOver(GameMain game)
        {
            // Starting from 0, any distance covered beats the stored score.
            States.hiDist = 0;
            foreach (Func<bool> step in StartRun())
            {
                yield return step;
            }
            yield return () => Field<float>(game, "tunnelSpeed") >= 0.0018f;
            SetField(game, "energy", 0.5f);
            yield return () => Field<float>(game, "energy") == 0;
            // The energy runs out while the tunnel still moves; the end window comes only after it
            // has coasted to a stop.
            Assert.True(Field<float>(game, "tunnelSpeed") > 0);
            yield return () => States.menuState == States.MENU_IN_GAME_END_GAME;
            yield return () => Field<float>(game, "tunnelSpeed") == 0;
            Assert.True(States.hiDist > 0);
            // The score is the distance times 100, truncated: a dist of 1.234 gives 123.
            Assert.Equal((int)(States.dist * 100), States.hiDist);
            // Trying again restarts the run with the energy back at 100.
            yield return Tap(400, 310);
            Assert.Equal(States.MENU_BUTTON_WHILE_GAME, States.menuState);
            Assert.Equal(100f, Field<float>(game, "energy"), 0);
            SetField(game, "energy", 0.5f);
            yield return () => States.menuState == States.MENU_IN_GAME_END_GAME;
            yield return Tap(400, 385);
            Assert.True(InMenu(States.MENU_MAIN)());
        }

        [Fact]
        public void TrialEndsPast175MilesAndOffersTheStorePage()
        {
            string output = PlayAndRead(game => TrialEnd(game));
            string[] lines = output.Split('\n');
            Assert.Equal(2, Array.FindAll(lines, line => line.StartsWith("Store page")).Length);
        }

        static IEnumerable<Func<bool>> TrialEnd(GameMain game)
        {
            foreach (Func<bool> step in StartRun())
            {
                yield return step;
            }
            object obstManager = Field<object>(game, "obstManager");
            // One mile is 0.01 of dist. 1.74 is 174 miles, just under 175, so the window appears
            // only after the run covers more; 1.76 is past the limit at once.
            SetField(obstManager, "dist", 1.74f);
            yield return () => States.menuState == States.MENU_GO_TO_MARKETPLACE_WINDOW;
            // The window stops the tunnel.
            Assert.Equal(0f, Field<float>(game, "tunnelSpeed"));
            yield return Tap(400, 265);
            Assert.True(InMenu(States.MENU_MAIN)());
            foreach (Func<bool> step in StartRun())
            {
                yield return step;
            }
            SetField(obstManager, "dist", 1.76f);
            yield return () => States.menuState == States.MENU_GO_TO_MARKETPLACE_WINDOW;
            yield return Tap(400, 395);
            Assert.True(InMenu(States.MENU_MAIN)());
            yield return Tap(120, 400);
            Assert.True(InMenu(States.MENU_MAIN)());
        }

        [Fact]
        public void GoalPlayFinishesALevelUnlocksTheNextAndGoesOn()
        {
            // Purchased, so that level 1 and beyond can be played.
            PlayPurchased(game => GoalPlay(game));
        }

        static IEnumerable<Func<bool>> GoalPlay(GameMain game)
        {
            foreach (Func<bool> step in StartRun())
            {
                yield return step;
            }
            Assert.Equal(States.GAME_MODE_STARS_COLLECTING, States.gameMode);
            // Level 0's goal counts obstacle hits, so the run meets it without any steering.
            Assert.Equal(ObstLevelManager.OSTATKI, ObstLevelManager.levels[0].type);
            // MENU_OPEN_LEVEL_WINDOW appears once checkIfDone holds: goal mode and collecting at
            // least goal.
            yield return () => States.menuState == States.MENU_OPEN_LEVEL_WINDOW;
            Assert.Equal(1, States.unlockedLevels);
            Assert.True(ObstLevelManager.levels[0].collecting >= ObstLevelManager.levels[0].goal);
            // Going on opens level 1 in goal mode, straight into the running game.
            yield return Tap(400, 265);
            Assert.Equal(1, States.selectedLevel);
            Assert.Equal(States.MENU_BUTTON_WHILE_GAME, States.menuState);
            Assert.Equal(States.GAME_MODE_STARS_COLLECTING, States.gameMode);
            Assert.True(States.infoWindowTime < 190);
            Assert.Equal(ObstLevelManager.KANISTRY, ObstLevelManager.levels[1].type);
            // Level 1 counts fuel pickups. The first wait proves a pickup counts; the second keeps
            // collecting until the goal window opens.
            yield return Collect(game, "energyBall", () => ObstLevelManager.levels[1].collecting > 0);
            yield return Collect(game, "energyBall", () => States.menuState == States.MENU_OPEN_LEVEL_WINDOW);
            Assert.Equal(2, States.unlockedLevels);
            // From the goal window this tap goes to level select instead of the next level.
            yield return Tap(400, 395);
            Assert.True(InMenu(States.MENU_LEVEL_CHOSE_WINDOW)());
        }

        [Fact]
        public void LeavingTheGameSavesTheRunAndComingBackRestoresIt()
        {
            Play(game => Resume(game));
        }

        static IEnumerable<Func<bool>> Resume(GameMain game)
        {
            foreach (Func<bool> step in StartRun())
            {
                yield return step;
            }
            yield return () => States.dist > 0.1f;
            float dist = States.dist;
            float energy = Field<float>(game, "energy");
            // Called by reflection, as the window's loss of focus would call it. After it, the run
            // is left and sound turned off, and activation must undo both.
            Call(game, "OnDeactivated", game, EventArgs.Empty);
            yield return Tap(400, 450);
            yield return Tap(400, 395);
            Assert.True(InMenu(States.MENU_MAIN)());
            yield return Tap(670, 380);
            Assert.Equal(0, States.soundsOn);
            Call(game, "OnActivated", game, EventArgs.Empty);
            Assert.Equal(States.APP_STATE_IN_GAME, States.appState);
            Assert.Equal(States.MENU_BUTTON_WHILE_GAME, States.menuState);
            Assert.Equal(1, States.soundsOn);
            Assert.Equal(0, States.selectedLevel);
            // Energy comes back floored, so 87.6 is restored as 87.
            Assert.Equal(Math.Floor(energy), Field<float>(game, "energy"));
            object obstManager = Field<object>(game, "obstManager");
            // The distance comes back cut to two decimals: 0.1234 becomes 12 hundredths, so 0.12.
            Assert.Equal((int)(dist * 100) / 100f, Field<float>(obstManager, "dist"), 2);
        }

        [Fact]
        public void TurningSoundOnWhileTheOwnMusicPlaysAsksFirst()
        {
            // The song file sits next to the test binaries. It is stopped after the play so it
            // does not keep playing into the next test.
            Song song = Song.FromUri("song", new Uri(Path.Combine(AppContext.BaseDirectory, "song.ogg")));
            Play(game => MusicPrompt(song));
            MediaPlayer.Stop();
        }

        static IEnumerable<Func<bool>> MusicPrompt(Song song)
        {
            yield return () => States.contentThreadLoaded;
            // Sound goes off in the options window before the song starts, so the next toggle
            // turns sound on while other music plays.
            yield return Tap(400, 285);
            yield return Tap(210, 270);
            MediaPlayer.IsRepeating = true;
            MediaPlayer.Play(song);
            yield return () => MediaPlayer.State == MediaState.Playing;
            yield return Tap(210, 270);
            Assert.True(InMenu(States.MENU_MUSIC_PROMPT)());
            // Declining leaves sound off and the song playing.
            yield return Tap(400, 395);
            Assert.True(InMenu(States.MENU_OPTIONS_WINDOW)());
            Assert.Equal(0, States.soundsOn);
            Assert.Equal(MediaState.Playing, MediaPlayer.State);
            yield return Tap(210, 270);
            // Accepting turns sound on and stops the song.
            yield return Tap(400, 265);
            Assert.True(InMenu(States.MENU_OPTIONS_WINDOW)());
            Assert.Equal(1, States.soundsOn);
            Assert.Equal(MediaState.Stopped, MediaPlayer.State);
        }
    }
}
