/*
 * These xUnit tests check game rules by driving the game's static state and scripted runs. Pure
 * checks read the level table from ObstLevelManager and test Obstacles collisions directly. Run
 * checks hand an iterator of Func<bool> steps to the GameRun helpers, and each assertion runs when
 * the enumerator resumes after the previous yield. Because levels, modes and settings live in
 * static fields, tests that change them set them back or start a fresh run.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Audio;
using Xunit;
using static Descent.Tests.GameRun;

namespace Descent.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the level table and its goals, the full version's level
    /// select, the Back button in each window, and the saved records.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void TheLevelTableHoldsTwentyTwoPlayableLevels()
        {
            // init fills the static levels array, so it must run before the table is read.
            new ObstLevelManager().init();
            Assert.Equal(States.numLevels, ObstLevelManager.levels.Length);
            // The allowed goal types are 0 plus five named constants; every level must use one of
            // them.
            int[] goalTypes = { 0, ObstLevelManager.OSTATKI, ObstLevelManager.SZTABKI, ObstLevelManager.KANISTRY, ObstLevelManager.SPEED_UP, ObstLevelManager.BOOST_UP };
            foreach (ObstLevel level in ObstLevelManager.levels)
            {
                // These ten fields form the chain of pattern types a level steps through, starting
                // with numStart.
                int[] chain = { level.numStart, level.next1, level.next2, level.next25, level.next3, level.next35, level.next375, level.next4, level.next5, level.next5c };
                // Every pattern type but OBST_TYPE_FOUR_2_5 has a pattern in ObstManager.update.
                Assert.All(chain, type => Assert.True(type >= ObstManager.OBST_TYPE_ONE && type <= ObstManager.OBST_TYPE_FIVE_CLOSED && type != ObstManager.OBST_TYPE_FOUR_2_5));
                Assert.NotEmpty(level.obstType);
                // Obstacle model indices must lie in 1 to 20, and texture indices below must lie
                // in 1 to 8.
                Assert.All(level.obstType, model => Assert.InRange(model, 1, 20));
                Assert.NotEmpty(level.obstTex);
                Assert.All(level.obstTex, texture => Assert.InRange(texture, 1, 8));
                Assert.Contains(level.type, goalTypes);
                // The flags follow the type: star is set exactly when the type is 0, hyperBoost
                // exactly for SPEED_UP, and speedBoost exactly for BOOST_UP.
                Assert.Equal(level.type == 0, level.star);
                Assert.Equal(level.type == ObstLevelManager.SPEED_UP, level.hyperBoost);
                Assert.Equal(level.type == ObstLevelManager.BOOST_UP, level.speedBoost);
                Assert.True(level.goal > 0);
                Assert.NotEmpty(level.hudMsg);
                Assert.NotEmpty(level.startMsg1);
                Assert.NotNull(level.startMsg2);
            }
        }

        [Fact]
        public void AGoalIsDoneOnlyInGoalModeOnceItsCountIsReached()
        {
            // checkIfDone reads the level picked by States.selectedLevel and the current
            // States.gameMode, so both are set before each check.
            new ObstLevelManager().init();
            States.selectedLevel = 0;
            ObstLevel level = ObstLevelManager.levels[0];
            // Worked case: collecting equals goal. In AFAP mode this gives false, in
            // stars-collecting mode it gives true, and at goal - 1 it gives false again.
            level.collecting = level.goal;
            States.gameMode = States.GAME_MODE_AFAP;
            Assert.False(ObstLevelManager.checkIfDone());
            States.gameMode = States.GAME_MODE_STARS_COLLECTING;
            Assert.True(ObstLevelManager.checkIfDone());
            level.collecting = level.goal - 1;
            Assert.False(ObstLevelManager.checkIfDone());
            // Level 5 is given a nonzero count so the check below shows that resetLevels clears
            // every level's collecting, not just the selected one.
            ObstLevelManager.levels[5].collecting = 1;
            ObstLevelManager.resetLevels();
            Assert.All(ObstLevelManager.levels, each => Assert.Equal(0, each.collecting));
            // gameMode is static, so it is set back to 0 to keep later tests from starting in goal
            // mode.
            States.gameMode = 0;
        }

        [Fact]
        public void TheFullVersionOpensLevelsUpToUnlockedAndGivesOnlyTheHighestAGoal()
        {
            PlayPurchased(game => FullVersionLevelSelect());
        }

        static IEnumerable<Func<bool>> FullVersionLevelSelect()
        {
            yield return () => States.contentThreadLoaded;
            // With unlockedLevels at 2, level 2 is the highest open level and level 1 is below it.
            States.unlockedLevels = 2;
            yield return Tap(400, 215);
            yield return Tap(635, 170);
            Assert.True(InMenu(States.MENU_LEVEL_CHOSE_WINDOW)());
            yield return Tap(325, 170);
            Assert.Equal(States.APP_STATE_IN_GAME, States.appState);
            // The lower level 1 opens in AFAP mode with boostArt set, so it has no goal.
            Assert.Equal(1, States.selectedLevel);
            Assert.Equal(States.GAME_MODE_AFAP, States.gameMode);
            Assert.True(States.boostArt);
            yield return Tap(400, 450);
            yield return Tap(400, 395);
            yield return Tap(400, 215);
            yield return Tap(480, 170);
            // The highest level 2 opens in stars-collecting mode with boostArt cleared.
            Assert.Equal(2, States.selectedLevel);
            Assert.Equal(States.GAME_MODE_STARS_COLLECTING, States.gameMode);
            Assert.False(States.boostArt);
        }

        [Fact]
        public void EachGoalCountsItsOwnPickup()
        {
            PlayPurchased(game => Goals(game));
        }

        static IEnumerable<Func<bool>> Goals(GameMain game)
        {
            yield return () => States.contentThreadLoaded;
            States.unlockedLevels = 2;
            yield return Tap(400, 215);
            yield return Tap(480, 170);
            // Levels 2 to 5 are played in turn, and each goal type's pickup is collected until its
            // own end condition holds.
            Assert.Equal(0, ObstLevelManager.levels[2].type);
            yield return Collect(game, "starBall", () => States.menuState == States.MENU_OPEN_LEVEL_WINDOW);

            yield return Tap(400, 265);
            Assert.Equal(ObstLevelManager.BOOST_UP, ObstLevelManager.levels[3].type);
            Assert.False(States.boostArt);
            yield return Collect(game, "boostBall", () => States.boostArt);
            // On a BOOST_UP level, collecting stays 0 after the boost ball is taken, and the run
            // shows boostArt instead.
            Assert.Equal(0, ObstLevelManager.levels[3].collecting);
            yield return Tap(665, 450);
            Assert.Equal(States.GAME_BOOST_UP, States.gameState);
            yield return () => States.menuState == States.MENU_OPEN_LEVEL_WINDOW;

            yield return Tap(400, 265);
            Assert.Equal(ObstLevelManager.SZTABKI, ObstLevelManager.levels[4].type);
            yield return Collect(game, "energyBall", () => States.menuState == States.MENU_OPEN_LEVEL_WINDOW);

            yield return Tap(400, 265);
            Assert.Equal(ObstLevelManager.SPEED_UP, ObstLevelManager.levels[5].type);
            yield return Collect(game, "speedUpBall", () => States.gameState == States.GAME_SPEED_UP);
            // On a SPEED_UP level, collecting also stays 0, and the run moves into GAME_SPEED_UP.
            Assert.Equal(0, ObstLevelManager.levels[5].collecting);
            yield return () => States.menuState == States.MENU_OPEN_LEVEL_WINDOW;
            // Clearing four levels raises unlockedLevels from the 2 set at the start to 6.
            Assert.Equal(6, States.unlockedLevels);
        }

        [Fact]
        public void ObstaclesAndPickupsAreMetRoundTheRingAcrossZero()
        {
            Obstacles obstacle = new Obstacles();
            // The obstacle is placed at -10, which is 350 on the ring. A check at 355 is only 5
            // away across zero and hits, while a check at 180 misses.
            obstacle.Start(-10f, 54.5f, 0, 1, 1, 0);
            Assert.False(obstacle.checkCollision(180, 16));
            Assert.True(obstacle.checkCollision(355, 16));
            Play(game => PickupAcrossZero(game));
        }

        static IEnumerable<Func<bool>> PickupAcrossZero(GameMain game)
        {
            yield return () => States.contentThreadLoaded;
            EnergyBall ball = Field<EnergyBall>(Field<object>(game, "obstManager"), "energyBall");
            ball.Start(0, 54.5f);
            // angleInner is set by reflection after Start so the ball sits at -10, and the check
            // at 355 must match it across zero.
            SetField(ball, "angleInner", -10f);
            Assert.True(ball.checkCollision(355, 18));
        }

        [Fact]
        public void BackLeavesLevelSelectOptionsAndTheTrialEnd()
        {
            Play(game => BackEverywhere(game));
        }

        static IEnumerable<Func<bool>> BackEverywhere(GameMain game)
        {
            yield return () => States.contentThreadLoaded;
            yield return Tap(400, 215);
            yield return Back();
            Assert.True(InMenu(States.MENU_MAIN)());
            yield return Tap(400, 285);
            yield return Back();
            Assert.True(InMenu(States.MENU_MAIN)());
            foreach (Func<bool> step in StartRun())
            {
                yield return step;
            }
            // Setting the obstacle manager's dist to 1.76f during a run brings up the marketplace
            // window checked next.
            SetField(Field<object>(game, "obstManager"), "dist", 1.76f);
            yield return () => States.menuState == States.MENU_GO_TO_MARKETPLACE_WINDOW;
            yield return Back();
            Assert.True(InMenu(States.MENU_MAIN)());
        }

        [Fact]
        public void ARecordLeftOutsideARunComesBackToTheMenuWithItsSound()
        {
            Play(game => ResumeInMenu(game));
        }

        static IEnumerable<Func<bool>> ResumeInMenu(GameMain game)
        {
            yield return () => States.contentThreadLoaded;
            yield return Tap(670, 380);
            // Deactivating between the two taps leaves soundsOn at 1 until OnActivated runs.
            Call(game, "OnDeactivated", game, EventArgs.Empty);
            yield return Tap(670, 380);
            Assert.Equal(1, States.soundsOn);
            Call(game, "OnActivated", game, EventArgs.Empty);
            // Two frames pass after activation. Then the game is back in the main menu with
            // soundsOn at 0 and the menu sound instance paused.
            yield return Frames(2);
            Assert.True(InMenu(States.MENU_MAIN)());
            Assert.Equal(0, States.soundsOn);
            Assert.Equal(SoundState.Paused, Field<SoundEffectInstance>(game, "sfxMenu1Inst").State);
        }

        [Fact]
        public void ANegativeSoundSettingIsReadAsOff()
        {
            IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication();
            using (IsolatedStorageFileStream file = store.CreateFile("descent_game.save"))
            {
                foreach (int value in new[] { 500, -1, 4, 1 })
                {
                    // The four values are written as consecutive 4-byte ints, and the settings are
                    // read back in this order: high distance, sound, unlocked levels, then a
                    // fourth value that is not checked.
                    file.Write(BitConverter.GetBytes(value), 0, 4);
                }
            }
            // The run is started with keepSaves set, and ReadSettings checks the values from the
            // file written above.
            Play(game => ReadSettings(), keepSaves: true);
        }

        static IEnumerable<Func<bool>> ReadSettings()
        {
            // These asserts run on the first MoveNext, before waiting for content. The stored -1
            // for sound is read as 0, while 500 and 4 come back unchanged.
            Assert.Equal(500, States.hiDist);
            Assert.Equal(0, States.soundsOn);
            Assert.Equal(4, States.unlockedLevels);
            yield return () => States.contentThreadLoaded;
        }
    }
}
