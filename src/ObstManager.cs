/*
 * Runs the obstacle and pickup side of a tunnel game. It keeps a fixed pool of 90 Obstacles and
 * four single EnergyBall pickups, all created once in init and rearmed by reset, which loads
 * per-level counts and model and texture choices from ObstLevelManager.levels at
 * States.selectedLevel. Each update call adds tunnelSpeed to dist. Once per tPeriod of distance,
 * it starts one arrangement of segments in free pool slots according to obstType, counting
 * arrangements in TypeNum until the count passes a randomized limit and the level table names the
 * next type; pickups start in the same step on their own time thresholds. The check methods update
 * the pool and the balls each frame, test them against the player's angle and free what was hit.
 * drawObstaclesAndEnergyAndSpeedUp renders in-use obstacles first and then the balls, while dist
 * is written out to the static States class and level, sound, vibration, game state and mode are
 * read from it.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

using System.Runtime.Serialization.Json;

using Microsoft.Devices; //For Vibration Feedback

namespace Descent
{
    /// <summary>
    /// Holds all spawning state in instance fields, so one instance drives a whole run. reset must
    /// be called before the first update, because the randomized counts and the level-derived model
    /// and texture indexes are first filled there.
    /// </summary>
    class ObstManager
    {
        /// <summary>
        /// Size of the obstacle pool. update never grows it: a step that finds no free slot starts
        /// nothing, and an arrangement that finds too few free slots places fewer segments.
        /// </summary>
        private const int OBST_NUM = 90;

        /// <summary>
        /// Values of obstType. update switches on them and the level table's numStart and next
        /// fields supply them, so the two must agree; the numbers do not follow the order of the
        /// names.
        /// </summary>
        public const int OBST_TYPE_ONE = 0;
        public const int OBST_TYPE_TWO = 1;
        public const int OBST_TYPE_THREE = 2;
        public const int OBST_TYPE_THREE_AND_HALF = 3;
        public const int OBST_TYPE_FOUR = 4;
        public const int OBST_TYPE_TWO_AND_HALF = 5;
        public const int OBST_TYPE_THREE_7_5 = 6;
        public const int OBST_TYPE_FOUR_2_5 = 7;
        public const int OBST_TYPE_FIVE = 8;
        public const int OBST_TYPE_FIVE_CLOSED = 9;

        /// <summary>
        /// One BasicEffect shared by every obstacle draw; its Texture is swapped before each
        /// obstacle is drawn.
        /// </summary>
        BasicEffect obstaclesEffect;
        /// <summary>
        /// Pooled obstacles, reused through isInUse and setUse rather than created or removed
        /// during play.
        /// </summary>
        List<Obstacles> obstList;
        /// <summary>
        /// One instance per pickup kind, so at most one of each kind is active at a time: update
        /// starts a ball only while its inUse is false.
        /// </summary>
        EnergyBall energyBall;
        EnergyBall speedUpBall;
        EnergyBall boostBall;
        EnergyBall starBall;
        /// <summary>
        /// models[i] and boneTransforms[i] belong together: init sizes each matrix array to that
        /// model's bone count, and both lists are handed to Obstacles.Draw.
        /// </summary>
        List<Model> models;
        List<Matrix[]> boneTransforms;
        /// <summary>
        /// Zero-based index into models for newly started segments, taken from the level's obstType
        /// table minus one; update also picks the segment scales from it.
        /// </summary>
        public int modelNum;

        /// <summary>
        /// Pickup sprites: fuelCanTex for the energy ball, starTex for the star, glowTex for the
        /// boost ball and boltTex for the speed-up ball.
        /// </summary>
        Texture2D glowTex;
        Texture2D starTex;
        Texture2D boltTex;
        Texture2D fuelCanTex;

        /// <summary>
        /// texId is a zero-based index into texList, chosen once per setLevel; each obstacle is
        /// started with the current texId, and draw reads it back through getTexId.
        /// </summary>
        List<Texture2D> texList;
        int texId;

        /// <summary>
        /// Distance between placement steps, in the units of dist. Each placement replaces it with
        /// the period of the type just placed, so the gap before the next step depends on the last
        /// type.
        /// </summary>
        float tPeriod = 0.02f;
        /// <summary>
        /// Per-type periods. reset overwrites all of them with its own values, so these
        /// initializers only hold before the first reset; incLevel later shortens the one, two,
        /// three and four periods.
        /// </summary>
        float onePeriod = 0.011f;
        float twoPeriod = 0.015f;
        float threePeriod = 0.03f;
        float threeAndHalfPeriod = 0.03f;
        float fourPeriod = 0.04f;
        float twoAndHalfPeriod = 0.0275f;
        float three_7_5_period = 0.03f;
        float fivePeriod = 0.045f;
        float fiveClosedPeriod = 0.049f;

        /// <summary>
        /// Placement steps of the current type. The switch test runs before the increment and uses
        /// greater-than, so with a randomized count of 2 the first type after reset is placed 4
        /// times (TypeNum 0 to 3). Later types start at TypeNum 1, after the switch step's
        /// increment, and are placed 3 times.
        /// </summary>
        int TypeNum;
        /// <summary>
        /// Counts returns to the level's starting type; reset sets it to 0 and incLevel raises it.
        /// </summary>
        public int level;

        /// <summary>
        /// Base placement counts per type, copied from the level table by setLevel; these
        /// initializers only matter before reset.
        /// </summary>
        int oneTypeNum = 1;
        int twoTypeNum = 1;
        int threeTypeNum = 1;
        int threeAndHalfTypeNum = 1;
        int fourTypeNum = 1;

        int twoAndHalfNum = 1;
        int three3_7_Num = 1;
        int four_2_5_Num = 1;
        int fiveNum = 1;
        int fiveClosedNum = 1;

        /// <summary>
        /// Counts actually compared with TypeNum, rebuilt by setVarry from the base counts at reset
        /// and at each type switch.
        /// </summary>
        int oneTypeNumVarry;
        int twoTypeNumVarry;
        int threeTypeNumVarry;
        int threeAndHalfTypeNumVarry;
        int fourTypeNumVarry;

        int twoAndHalfNumVarry = 1;
        int three3_7_NumVarry = 1;
        int four_2_5_NumVarry = 1;
        int fiveNumVarry = 1;
        int fiveClosedNumVarry = 1;

        /// <summary>
        /// Upper bound for the random extra added by setVarry. Random.Next(0) returns 0, so while
        /// this stays 0 every randomized count equals its base count.
        /// </summary>
        int numTypeVarryRandom;

        /// <summary>
        /// Pickup timing, in the units of totalTime. The energy delay is its base plus 0 to 219
        /// after the last energy start. The other three Varry fields become absolute thresholds,
        /// because update adds totalTime into them and their start fields stay 0 here. The initial
        /// Varry values set how early the first of each kind can appear.
        /// </summary>
        int tPeriodArtifact = 580;
        int tPeriodArtifactVarry = 180;
        int tPeriodSpeedUp = 960;
        int tPeriodSpeedUpVarry = 280;
        int tPeriodBoost = 233;
        int tPeriodBoostVarry = 122;
        int tPeriodStar = 533; 
        int tPeriodStarVarry = 122;

        /// <summary>
        /// obstStart is the dist of the last placement step; artifactStart is the totalTime of the
        /// last energy ball start.
        /// </summary>
        float obstStart;
        float artifactStart;
        float speedUpStart;
        float boostStart;
        float starStart;

        /// <summary>
        /// update replaces this generator with one seeded from dist * tunnelSpeed * 10000 at each
        /// type switch and each pickup start; dist 12.5 and speed 0.02 give seed 2500. Starts in
        /// the same step get the same seed and so draw the same first numbers.
        /// </summary>
        Random rand = new Random();

        /// <summary>
        /// oneScaleX and oneScaleZ go into every Start call, and oneScale and twoScale are targets
        /// for currScale; update sets all four from modelNum on each call. scaleZ eases toward
        /// currScale one placement step at a time and is passed to every obstacle's Update.
        /// </summary>
        float oneScale = 0.9f;
        float oneScaleX = 0.5f;
        float oneScaleZ = 0.5f;
        float twoScale = 1.3f;
        float currScale = 0.9f;
        float scaleZ = 0.9f;

        /// <summary>
        /// sfxEnergy needs at least one entry for the random picks and at least four for the star
        /// sound, which always uses index 3. rand.Next(Count - 1) never picks the last entry.
        /// </summary>
        SoundEffect sfxCollision;
        List<SoundEffect> sfxEnergy;

        /// <summary>
        /// draw overwrites energyColor, speedUpColor and boostColor before use; only starColor
        /// keeps its initial value.
        /// </summary>
        Color energyColor = new Color(0, 255, 0);
        Color speedUpColor = new Color(0, 0, 255);
        Color boostColor = new Color(255, 255, 0);
        Color starColor = new Color(0, 255, 0);

        /// <summary>
        /// Alpha passed to each obstacle's Draw; reset restores it to 1.
        /// </summary>
        public float obstAlpha = 1f;
        /// <summary>
        /// Replaced in init with the number of models passed in.
        /// </summary>
        public int NUM_OF_MODELS = 15;

        /// <summary>
        /// Energy balls picked up this run; checkArtCollision raises it and reset clears it.
        /// </summary>
        public int artifactCollected;

        /// <summary>
        /// Depth test on and depth writes off, used only while drawing pickups. Pickups are hidden
        /// behind nearer geometry but do not reject each other through the depth buffer.
        /// </summary>
        DepthStencilState depthBufferState1;

        public int obstType;
        public float dist;

        /// <summary>
        /// Level table holder; init calls lm.init, and setLevel, update and draw read the static
        /// ObstLevelManager.levels.
        /// </summary>
        ObstLevelManager lm = new ObstLevelManager();
        /// <summary>
        /// Index into ObstLevelManager.levels, copied from States.selectedLevel by reset.
        /// </summary>
        public int CurrentLevel = 1;

        /// <summary>
        /// One-time setup; call it before reset, which resets the pool and balls built here. The
        /// lists are stored by reference, so the caller's later changes to them show up here.
        /// </summary>
        public void init(List<Model> modelList, Texture2D glowTex, Texture2D starTex, Texture2D boltTex, Texture2D fuelCanTex, GraphicsDevice graphicsDevice, SoundEffect sfxCollision, List<SoundEffect> sfxEnergy, List<Texture2D> texlist)
        {
           
            models = modelList;
            NUM_OF_MODELS = modelList.Count;
            // One matrix array per model, sized to that model's bone count and kept for the life
            // of the manager.
            boneTransforms = new List<Matrix[]>(NUM_OF_MODELS);

            for (int i = 0; i < NUM_OF_MODELS; i++)
            {
                boneTransforms.Add(new Matrix[modelList[i].Bones.Count]);
            }

            this.glowTex = glowTex;
            this.starTex = starTex;
            this.boltTex = boltTex;
            this.fuelCanTex = fuelCanTex;

            obstaclesEffect = new BasicEffect(graphicsDevice);

            // Fill the pool up front; entries are reused rather than created during play.
            obstList = new List<Obstacles>(OBST_NUM);
            for (int i=0; i<OBST_NUM; i++)
            {
                obstList.Add(new Obstacles());
            }

            energyBall = new EnergyBall(graphicsDevice);
            speedUpBall = new EnergyBall(graphicsDevice);
            boostBall = new EnergyBall(graphicsDevice);
            starBall = new EnergyBall(graphicsDevice);
            
            this.sfxEnergy = sfxEnergy;

            this.sfxCollision = sfxCollision;

            depthBufferState1 = new DepthStencilState();
            depthBufferState1.DepthBufferEnable = true;
            depthBufferState1.DepthBufferWriteEnable = false;

            texList = texlist;

            lm.init();
        }

        /// <summary>
        /// Prepares a new run. Counters and per-type periods go back to their start values, every
        /// pool entry and ball is reset, and then the level is read from States.selectedLevel.
        /// </summary>
        public void reset()
        {
            obstAlpha = 1;
            tPeriod = 0.02f;
            level = 0;
            dist = 0;
            artifactCollected = 0;
            obstType = OBST_TYPE_ONE;
            currScale = 0.9f;
            scaleZ = 0.9f;
            
            obstStart = 0;
            artifactStart = 0;
            speedUpStart = 0;
            boostStart = 0;
            TypeNum = 0;
            modelNum = 0;

            // These start values differ from the field initializers; incLevel later lowers the
            // one, two, three and four periods from them.
            onePeriod = 0.02f;
            twoPeriod = 0.03f;
            twoAndHalfPeriod = 0.0275f;
            threePeriod = 0.035f;
            threeAndHalfPeriod = 0.037f;
            three_7_5_period = 0.039f;
            fourPeriod = 0.04f;
            fivePeriod = 0.045f;
            fiveClosedPeriod = 0.049f;
            
            for (int i=0; i<OBST_NUM; i++)
            {
                obstList[i].reset();
            }

            energyBall.reset();
            speedUpBall.reset();
            boostBall.reset();
            starBall.reset();

            CurrentLevel = States.selectedLevel;

            // setLevel must come before setVarry, because setVarry adds to the base counts that
            // setLevel loads.
            setLevel(CurrentLevel);
            setVarry();
        }

        /// <summary>
        /// Loads level L's starting type and base counts, then picks a model and a texture. The
        /// counts come from L but the model and texture come from CurrentLevel; reset passes
        /// CurrentLevel, so the two agree there.
        /// </summary>
        void setLevel(int L)
        {
            obstType = ObstLevelManager.levels[L].numStart;

            oneTypeNum = ObstLevelManager.levels[L].oneTypeNum;
            twoTypeNum = ObstLevelManager.levels[L].twoTypeNum;
            threeTypeNum = ObstLevelManager.levels[L].threeTypeNum;
            threeAndHalfTypeNum = ObstLevelManager.levels[L].threeAndHalfTypeNum;
            fourTypeNum = ObstLevelManager.levels[L].fourTypeNum;

            twoAndHalfNum = ObstLevelManager.levels[L].twoAndHalf;
            three3_7_Num = ObstLevelManager.levels[L].three3_7;
            four_2_5_Num = ObstLevelManager.levels[L].four_2_5;
            fiveNum = ObstLevelManager.levels[L].five;
            fiveClosedNum = ObstLevelManager.levels[L].fiveClosed;

            setTexAndModel();

            // Level tables hold one-based texture numbers; subtracting one gives the texList
            // index, so each number must lie from 1 to texList.Count.
            int n = rand.Next(ObstLevelManager.levels[CurrentLevel].obstTex.Length);
            texId = ObstLevelManager.levels[CurrentLevel].obstTex[n] - 1;
        }
        /// <summary>
        /// Draws a fresh randomized count for every type, not only the next one; called after
        /// setLevel and at each type switch.
        /// </summary>
        void setVarry()
        {
            //setting actual numbers of segments alwase randomized after each type change
            oneTypeNumVarry = oneTypeNum + rand.Next(numTypeVarryRandom);
            twoTypeNumVarry = twoTypeNum + rand.Next(numTypeVarryRandom);
            threeTypeNumVarry = threeTypeNum + rand.Next(numTypeVarryRandom);
            threeAndHalfTypeNumVarry = threeAndHalfTypeNum + rand.Next(numTypeVarryRandom);
            fourTypeNumVarry = fourTypeNum + rand.Next(numTypeVarryRandom);

            three3_7_NumVarry = three3_7_Num + rand.Next(numTypeVarryRandom);
            twoAndHalfNumVarry = twoAndHalfNum + rand.Next(numTypeVarryRandom);
            four_2_5_NumVarry = four_2_5_Num + rand.Next(numTypeVarryRandom);
            fiveNumVarry = fiveNum + rand.Next(numTypeVarryRandom);
            fiveClosedNumVarry = fiveClosedNum + rand.Next(numTypeVarryRandom);
        }
        /// <summary>
        /// Raises level only when a type switch lands back on the level's starting type, so one
        /// full cycle through the level's sequence counts as one level. From level 5 through 8 the
        /// four base periods shrink by 0.003 per level: level 5 gives onePeriod 0.02 - 2 * 0.003 =
        /// 0.014, and level 8 gives 0.005. Past level 8 they keep the level-8 values.
        /// </summary>
        void incLevel()
        {
            ////incresing LEVEL only after obstacles change
            if (obstType == ObstLevelManager.levels[CurrentLevel].numStart) 
            {
                level++;
                ////changing obstacles period in tunnel (density)
                if (level > 4 && level < 9)
                {
                    onePeriod = 0.02f - (level - 3) * 0.003f;
                    twoPeriod = 0.03f - (level - 3) * 0.003f;
                    threePeriod = 0.035f - (level - 3) * 0.003f;
                    fourPeriod = 0.04f - (level - 3) * 0.003f;
                }
            }
        }

        /// <summary>
        /// Picks the model for the next type from the level's obstType list, turning a one-based
        /// model number into an index into models; texId is left as it is.
        /// </summary>
        void setTexAndModel()
        {
            //setting random and random models for new Type

            int n = rand.Next(ObstLevelManager.levels[CurrentLevel].obstType.Length);
            modelNum = ObstLevelManager.levels[CurrentLevel].obstType[n] - 1;
        }

        /// <summary>
        /// Call once per frame with the frame's tunnel speed. dist advances by tunnelSpeed on each
        /// call, so spacing is measured in accumulated speed, not in calls or time. New obstacles
        /// appear only when tunnelSpeed is at least tunnelSpeedLevel.
        /// </summary>
        public void update(Vector3 playerPos, float playerAngle, long totalTime, float tunnelSpeed, float tunnelSpeedLevel)
        {
            // Scales follow the current model: indexes 1 and 2 are narrower, and any index other
            // than 1 or 2 uses the same values as index 0.
            switch(modelNum)
            {
                ////setting current model sizes
                case 0:
                    oneScale = 0.9f;
                    oneScaleX = 0.75f;
                    oneScaleZ = 0.75f;
                    twoScale = 1.4f;
                    break;
                case 1:
                    oneScale = 0.9f;
                    oneScaleX = 0.7f;
                    oneScaleZ = 0.7f;
                    twoScale = 1.3f;
                    break;
                case 2:
                    oneScale = 0.9f;
                    oneScaleX = 0.4f;
                    oneScaleZ = 0.4f;
                    twoScale = 1.1f;
                    break;
                default:
                    oneScale = 0.9f;
                    oneScaleX = 0.75f;
                    oneScaleZ = 0.75f;
                    twoScale = 1.4f;
                    break;
            }

            //obst
            dist += tunnelSpeed;
            // Publish the running distance through States.
            States.dist = dist;

            // A placement step happens once dist has moved tPeriod past the last step. obstStart
            // takes the current dist, not obstStart + tPeriod, so overshoot is dropped: a last
            // step at 1.000, tPeriod 0.02 and dist reaching 1.025 put the next step at 1.045.
            if (dist >= obstStart + tPeriod)
            {
                obstStart = dist;

                //for smooth 
                if (scaleZ < currScale) scaleZ += 0.032f;
                if (scaleZ > currScale) scaleZ -= 0.038f;

                        // Starts the arrangement at the first free slot z; the break at the end
                        // leaves the loop after one arrangement. If tunnelSpeed is below
                        // tunnelSpeedLevel, the scan ends without placing anything. The step is
                        // still used up, because obstStart has already moved, and no pickup starts
                        // either.
                        for (int z = 0; z < obstList.Count; z++)
                        {
                            if (!obstList[z].isInUse())
                            {
                                if (tunnelSpeed >= tunnelSpeedLevel)
                                {
                                    switch (obstType)
                                    {
                                        //single segment of the size 5
                                        case OBST_TYPE_ONE:
                                            tPeriod = onePeriod;
                                            // The first segment's Start sets its angle, which is
                                            // read back through getInnerAngle; the other segments
                                            // of an arrangement sit at fixed offsets from it.
                                            obstList[z].Start((int)totalTime, modelNum, oneScaleX, oneScaleZ, texId);
                                            // Switching sequence: next type from the level table,
                                            // count cleared, scale target changed, generator
                                            // reseeded, new counts and model drawn, then incLevel.
                                            // incLevel must come after the obstType change,
                                            // because it compares the new type with numStart.
                                            if (TypeNum > oneTypeNumVarry)
                                            {
                                                obstType = ObstLevelManager.levels[CurrentLevel].next1;
                                                TypeNum = 0;
                                                currScale = twoScale;
                                                rand = new Random((int)(dist * tunnelSpeed * 10000));
                                                setVarry();
                                                setTexAndModel();
                                                incLevel();
                                            }
                                            break;

                                        //single segment of the size 2.5 type two
                                        case OBST_TYPE_TWO:
                                            tPeriod = twoPeriod;
                                            obstList[z].Start((int)totalTime, modelNum, oneScaleX, oneScaleZ, texId);
                                            // Places the second segment opposite the first: inner
                                            // 200 gives 380, then 20 because 200 is over 180, and
                                            // inner 90 gives 270. An inner angle of exactly 180
                                            // yields 360.
                                            int oppAngle = (int)(obstList[z].getInnerAngle() + 180);
                                            if (obstList[z].getInnerAngle() > 180) oppAngle = (int)obstList[z].getInnerAngle() - 180;

                                            // The partner goes in the next free slot after z; if
                                            // none is free, the arrangement has one segment.
                                            for (int j = z + 1; j < obstList.Count; j++)
                                            {
                                                if (!obstList[j].isInUse())
                                                {
                                                    obstList[j].Start(oppAngle, 0, modelNum, oneScaleX, oneScaleZ, texId);
                                                    break;
                                                }
                                            }

                                            if (TypeNum > twoTypeNumVarry)
                                            {
                                                obstType = ObstLevelManager.levels[CurrentLevel].next2;
                                                TypeNum = 0;
                                                currScale = twoScale;
                                                rand = new Random((int)(dist * tunnelSpeed * 10000));
                                                setVarry();
                                                setTexAndModel();
                                                // Comes after setTexAndModel so the test sees the
                                                // new model: with model index 2 the scale target is
                                                // oneScale instead of twoScale.
                                                if (modelNum == 2) currScale = oneScale;
                                                incLevel();
                                            }
                                            break;

                                        // Two segments a quarter turn apart, each from a free
                                        // slot, the second searched after z.
                                        case OBST_TYPE_TWO_AND_HALF:
                                            tPeriod = twoAndHalfPeriod;
                                            obstList[z].Start((int)totalTime, modelNum, oneScaleX, oneScaleZ, texId);
                                            // The second segment is a quarter turn away from the
                                            // first; past 360 it is placed a quarter turn back
                                            // instead. An angle of exactly 360 is not wrapped.
                                            oppAngle = (int)(obstList[z].getInnerAngle() + 90);
                                            if (oppAngle > 360) oppAngle = (int)obstList[z].getInnerAngle() - 90;

                                            for (int j = z + 1; j < obstList.Count; j++)
                                            {
                                                if (!obstList[j].isInUse())
                                                {
                                                    obstList[j].Start(oppAngle, 0, modelNum, oneScaleX, oneScaleZ, texId);
                                                    break;
                                                }
                                            }

                                            if (TypeNum > twoAndHalfNumVarry)
                                            {
                                                obstType = ObstLevelManager.levels[CurrentLevel].next25;
                                                TypeNum = 0;
                                                currScale = twoScale;
                                                rand = new Random((int)(dist * tunnelSpeed * 10000));
                                                setVarry();
                                                setTexAndModel();
                                                if (modelNum == 2) currScale = oneScale;
                                                incLevel();
                                            }
                                            break;

                                        //three segmets, one after another, with 2 free 2.5 siaze segment in between
                                        case OBST_TYPE_THREE:
                                            tPeriod = threePeriod;

                                            obstList[z].Start((int)totalTime, modelNum, oneScaleX, oneScaleZ, texId);

                                            // Offsets of 120 and 240 degrees give three evenly
                                            // spaced segments, and % 360 wraps them: inner 300
                                            // gives 420 % 360 = 60 and 540 % 360 = 180.
                                            int startAngle = (int)(obstList[z].getInnerAngle() + 120);
                                            int endAngle = 120 + startAngle;

                                            // The third slot is searched only once a second one is
                                            // found, starting past it, so a crowded pool yields
                                            // one or two segments instead of three. Segments land
                                            // in separate slots as long as Start marks its slot in
                                            // use.
                                            for (int j = z + 1; j < obstList.Count; j++)
                                            {
                                                if (!obstList[j].isInUse())
                                                {
                                                    obstList[j].Start(startAngle % 360, 0, modelNum, oneScaleX, oneScaleZ, texId);

                                                    for (int j2 = j + 1; j2 < obstList.Count; j2++)
                                                    {
                                                        if (!obstList[j2].isInUse())
                                                        {
                                                            obstList[j2].Start(endAngle % 360, 0, modelNum, oneScaleX, oneScaleZ, texId);
                                                            break;
                                                        }
                                                    }
                                                    break;
                                                }
                                            }

                                            if (TypeNum > threeTypeNumVarry)
                                            {
                                                obstType = ObstLevelManager.levels[CurrentLevel].next3;
                                                TypeNum = 0;
                                                currScale = twoScale;
                                                rand = new Random((int)(dist * tunnelSpeed * 10000));
                                                setVarry();
                                                setTexAndModel();
                                                if (modelNum == 2) currScale = oneScale;
                                                incLevel();
                                            }
                                            break;

                                        //three segmets, one after another, with free 2.5 size segment in between
                                        case OBST_TYPE_THREE_AND_HALF:
                                            tPeriod = threeAndHalfPeriod;

                                            // Offsets of 90 and 180 from the inner angle.
                                            startAngle = (int)(obstList[z].getInnerAngle() + 90);
                                            endAngle = 90 + startAngle;

                                            obstList[z].Start((int)totalTime, modelNum, oneScaleX, oneScaleZ, texId);

                                            for (int j = z + 1; j < obstList.Count; j++)
                                            {
                                                if (!obstList[j].isInUse())
                                                {
                                                    obstList[j].Start(startAngle % 360, 0, modelNum, oneScaleX, oneScaleZ, texId);

                                                    for (int j2 = j + 1; j2 < obstList.Count; j2++)
                                                    {
                                                        if (!obstList[j2].isInUse())
                                                        {
                                                            obstList[j2].Start(endAngle % 360, 0, modelNum, oneScaleX, oneScaleZ, texId);
                                                            break;
                                                        }
                                                    }
                                                    break;
                                                }
                                            }

                                            if (TypeNum > threeAndHalfTypeNumVarry)
                                            {
                                                obstType = ObstLevelManager.levels[CurrentLevel].next35;
                                                TypeNum = 0;
                                                rand = new Random((int)(dist * tunnelSpeed * 10000));
                                                setVarry();
                                                setTexAndModel();
                                                // Here the scale target is always oneScale, whatever
                                                // model was just picked.
                                                currScale = oneScale;
                                                incLevel();
                                            }
                                            break;


                                        //three segmets, one after another, with 2 free 2.5 siaze segment in between
                                        case OBST_TYPE_THREE_7_5:
                                            tPeriod = three_7_5_period;

                                            // Offsets of 60 and 180 degrees: inner 330 gives 390 %
                                            // 360 = 30 and 510 % 360 = 150.
                                            startAngle = (int)(obstList[z].getInnerAngle() + 60);
                                            endAngle = 3 * 60 + (int)obstList[z].getInnerAngle();

                                            obstList[z].Start((int)totalTime, modelNum, oneScaleX, oneScaleZ, texId);

                                            for (int j = z + 1; j < obstList.Count; j++)
                                            {
                                                if (!obstList[j].isInUse())
                                                {
                                                    obstList[j].Start(startAngle % 360, 0, modelNum, oneScaleX, oneScaleZ, texId);

                                                    for (int j2 = j + 1; j2 < obstList.Count; j2++)
                                                    {
                                                        if (!obstList[j2].isInUse())
                                                        {
                                                            obstList[j2].Start(endAngle % 360, 0, modelNum, oneScaleX, oneScaleZ, texId);
                                                            break;
                                                        }
                                                    }
                                                    break;
                                                }
                                            }


                                            if (TypeNum > three3_7_NumVarry)
                                            {
                                                obstType = ObstLevelManager.levels[CurrentLevel].next375;
                                                TypeNum = 0;
                                                rand = new Random((int)(dist * tunnelSpeed * 10000));
                                                setVarry();
                                                setTexAndModel();
                                                currScale = oneScale;
                                                incLevel();
                                            }
                                            break;

                                        case OBST_TYPE_FOUR:
                                            tPeriod = fourPeriod;

                                            // Offsets of 90, 180 and 270 degrees, so four segments
                                            // fill the ring.
                                            startAngle = (int)(obstList[z].getInnerAngle() + 90);
                                            int middleAngle = 90 + startAngle;
                                            int lastAngle = middleAngle + 90;

                                            obstList[z].Start((int)totalTime, modelNum, oneScaleX, oneScaleZ, texId);

                                            // The search begins at z + 2, so slot z + 1 is not
                                            // used by this step. Later searches begin past the
                                            // first find and skip in-use slots, which keeps
                                            // segments in separate slots as long as Start marks a
                                            // slot in use.
                                            for (int j = z + 2; j < obstList.Count; j++)
                                            {
                                                if (!obstList[j].isInUse())
                                                {
                                                    obstList[j].Start(startAngle % 360, 0, modelNum, oneScaleX, oneScaleZ, texId);

                                                    for (int j2 = j + 1; j2 < obstList.Count; j2++)
                                                    {
                                                        if (!obstList[j2].isInUse())
                                                        {
                                                            obstList[j2].Start(middleAngle % 360, 0, modelNum, oneScaleX, oneScaleZ, texId);
                                                            break;
                                                        }
                                                    }

                                                    for (int j2 = j + 2; j2 < obstList.Count; j2++)
                                                    {
                                                        if (!obstList[j2].isInUse())
                                                        {
                                                            obstList[j2].Start(lastAngle % 360, 0, modelNum, oneScaleX, oneScaleZ, texId);
                                                            break;
                                                        }
                                                    }

                                                    break;
                                                }
                                            }


                                            if (TypeNum > fourTypeNumVarry)
                                            {
                                                obstType = ObstLevelManager.levels[CurrentLevel].next4;
                                                TypeNum = 0;
                                                currScale = oneScale;
                                                rand = new Random((int)(dist * tunnelSpeed * 10000));
                                                setVarry();
                                                setTexAndModel();
                                                incLevel();
                                            }
                                            break;

                                        case OBST_TYPE_FIVE:
                                            tPeriod = fivePeriod;

                                            // Five segments 60 degrees apart cover five of six
                                            // positions and leave one 60-degree gap: inner 0 gives
                                            // 0, 60, 120, 180 and 240, leaving 300 open.
                                            startAngle = (int)(obstList[z].getInnerAngle() + 60);
                                            middleAngle = 60 + startAngle;
                                            lastAngle = middleAngle + 60;
                                            int lastAngle2 = lastAngle + 60;
                                            
                                            obstList[z].Start((int)totalTime, modelNum, oneScaleX, oneScaleZ, texId);

                                            for (int j = z + 2; j < obstList.Count; j++)
                                            {
                                                if (!obstList[j].isInUse())
                                                {
                                                    obstList[j].Start(startAngle % 360, 0, modelNum, oneScaleX, oneScaleZ, texId);

                                                    for (int j2 = j + 1; j2 < obstList.Count; j2++)
                                                    {
                                                        if (!obstList[j2].isInUse())
                                                        {
                                                            obstList[j2].Start(middleAngle % 360, 0, modelNum, oneScaleX, oneScaleZ, texId);
                                                            break;
                                                        }
                                                    }

                                                    for (int j2 = j + 2; j2 < obstList.Count; j2++)
                                                    {
                                                        if (!obstList[j2].isInUse())
                                                        {
                                                            obstList[j2].Start(lastAngle % 360, 0, modelNum, oneScaleX, oneScaleZ, texId);
                                                            break;
                                                        }
                                                    }

                                                    for (int j2 = j + 3; j2 < obstList.Count; j2++)
                                                    {
                                                        if (!obstList[j2].isInUse())
                                                        {
                                                            obstList[j2].Start(lastAngle2 % 360, 0, modelNum, oneScaleX, oneScaleZ, texId);
                                                            break;
                                                        }
                                                    }

                                                    break;
                                                }
                                            }

                                            if (TypeNum > fiveNumVarry)
                                            {
                                                obstType = ObstLevelManager.levels[CurrentLevel].next5;
                                                TypeNum = 0;
                                                currScale = oneScale;
                                                rand = new Random((int)(dist * tunnelSpeed * 10000));
                                                setVarry();
                                                setTexAndModel();
                                                incLevel();
                                            }
                                            break;

                                        case OBST_TYPE_FIVE_CLOSED:
                                            tPeriod = fiveClosedPeriod;

                                            // 360 / 5 is the integer 72, so five segments split
                                            // the ring evenly with no gap: inner 10 gives 10, 82,
                                            // 154, 226 and 298.
                                            startAngle = (int)(obstList[z].getInnerAngle() + (360/5));
                                            middleAngle = (360 / 5) + startAngle;
                                            lastAngle = middleAngle + (360 / 5);
                                            lastAngle2 = lastAngle + (360 / 5);

                                            obstList[z].Start((int)totalTime, modelNum, oneScaleX, oneScaleZ, texId);

                                            for (int j = z + 2; j < obstList.Count; j++)
                                            {
                                                if (!obstList[j].isInUse())
                                                {
                                                    obstList[j].Start(startAngle % 360, 0, modelNum, oneScaleX, oneScaleZ, texId);

                                                    for (int j2 = j + 1; j2 < obstList.Count; j2++)
                                                    {
                                                        if (!obstList[j2].isInUse())
                                                        {
                                                            obstList[j2].Start(middleAngle % 360, 0, modelNum, oneScaleX, oneScaleZ, texId);
                                                            break;
                                                        }
                                                    }

                                                    for (int j2 = j + 2; j2 < obstList.Count; j2++)
                                                    {
                                                        if (!obstList[j2].isInUse())
                                                        {
                                                            obstList[j2].Start(lastAngle % 360, 0, modelNum, oneScaleX, oneScaleZ, texId);
                                                            break;
                                                        }
                                                    }

                                                    for (int j2 = j + 3; j2 < obstList.Count; j2++)
                                                    {
                                                        if (!obstList[j2].isInUse())
                                                        {
                                                            obstList[j2].Start(lastAngle2 % 360, 0, modelNum, oneScaleX, oneScaleZ, texId);
                                                            break;
                                                        }
                                                    }

                                                    break;
                                                }
                                            }


                                            if (TypeNum > fiveClosedNumVarry)
                                            {
                                                obstType = ObstLevelManager.levels[CurrentLevel].next5c;
                                                TypeNum = 0;
                                                currScale = oneScale;
                                                rand = new Random((int)(dist * tunnelSpeed * 10000));
                                                setVarry();
                                                setTexAndModel();
                                                incLevel();
                                            }
                                            break;
                                    }
                                    // Counts every placement step, including one that switched
                                    // type, which is why a new type starts at 1.
                                    TypeNum++;

                                    // Pickups are checked only on steps that place an arrangement.
                                    // At the start the energy threshold is 180 after time 0; after
                                    // that, each start records its time, reseeds the generator and
                                    // draws a new delay.
                                    if (totalTime >= artifactStart + tPeriodArtifactVarry && !energyBall.inUse)
                                    {
                                        energyBall.Start((int)totalTime / 2, 1);
                                        rand = new Random((int)(dist * tunnelSpeed * 10000));
                                        // The fuel delay is relative: 580 plus 0 to 219 is
                                        // compared against artifactStart, the time of this start.
                                        artifactStart = totalTime;
                                        tPeriodArtifactVarry = tPeriodArtifact + rand.Next(220); // tPeriodArtifact used in general
                                    }

                                    // Here the threshold is absolute. A start at time 3000 with a
                                    // draw of 100 sets 960 + 100 + 3000 + 1000 = 5060, and with
                                    // speedUpStart at 0 the next start needs totalTime 5060 and
                                    // the previous ball no longer in use.
                                    if (totalTime >= speedUpStart + tPeriodSpeedUpVarry && !speedUpBall.inUse)
                                    {
                                        speedUpBall.Start((int)totalTime / 4, 3);
                                        rand = new Random((int)(dist * tunnelSpeed * 10000));
                                        tPeriodSpeedUpVarry = tPeriodSpeedUp + rand.Next(220) + (int)totalTime + 1000; // tPeriodSpeedUp used in general
                                    }

                                    // Same absolute scheme as the speed-up ball, with base 233;
                                    // the first boost can start once totalTime reaches 122.
                                    if (totalTime >= boostStart + tPeriodBoostVarry && !boostBall.inUse)
                                    {
                                        boostBall.Start((int)totalTime / 4, 6);
                                        rand = new Random((int)(dist * tunnelSpeed * 10000));
                                        tPeriodBoostVarry = tPeriodBoost + rand.Next(220) + (int)totalTime + 1000; // tPeriodBoost used in general
                                    }

                                    // Same scheme again, with base 533; the first star can start
                                    // once totalTime reaches 122.
                                    if (totalTime >= starStart + tPeriodStarVarry && !starBall.inUse)
                                    {
                                        starBall.Start((int)totalTime / 4, 9);
                                        rand = new Random((int)(dist * tunnelSpeed * 10000));
                                        tPeriodStarVarry = tPeriodStar + rand.Next(220) + (int)totalTime + 1000; // tPeriodStar used in general
                                    }

                                    // Only one arrangement per step, so leave the slot scan.
                                    break;
                                }
                            }
                        }

                    }     
           }   
                
        

        /// <summary>
        /// Calls Update on every pool entry, free or not, passing the current scaleZ, so this must
        /// run every frame. An entry counts as a hit only while it is in use and States.gameState
        /// is GAME_NORMAL. Each hit is freed so it cannot hit again and its slot returns to the
        /// pool. Several hits in one call each play the sound, and the result is true if any
        /// occurred.
        /// </summary>
        public bool checkObstCollision(TunnelGeometry tunnel, float obstaclesSpeed, float curveAngle, float playerAngle, Vector3 playerPos)
        {
            bool isCol = false;
            for (int i = 0; i < obstList.Count; i++)
			{
				Obstacles obst = obstList[i];

                obst.Update(tunnel, obstaclesSpeed, curveAngle, scaleZ, playerPos, playerAngle);
                
				if (obst.isInUse() && States.gameState == States.GAME_NORMAL && obst.checkCollision(playerAngle, 16))
				{
                    
						obst.setUse(false);

                        if (States.soundsOn > 0)
                        {
                            sfxCollision.Play();
                        }
                        if (States.vibrationFeedback == 1)
                        {
                            VibrateController.Default.Start(TimeSpan.FromMilliseconds(States.vibrtionTime)); // Vibrate Controller provides access to the default vibration motor.
                        }
                        isCol = true;
				}
            }

            return isCol;
        }

        /// <summary>
        /// Updates the energy ball and tests it against playerAngle. A pickup adds one to
        /// artifactCollected and frees the ball, which lets update start it again once its delay
        /// has passed.
        /// </summary>
        public bool checkArtCollision(TunnelGeometry tunnel, float obstaclesSpeed, float curveAngle, float playerAngle, Vector3 playerPos)
        {
            bool isCol = false;
            energyBall.Update(tunnel, obstaclesSpeed, curveAngle, playerPos, playerAngle, 0.85f, 0.85f, -0.2f);
            if (energyBall.inUse && energyBall.checkCollision(playerAngle, 18))
            {
                artifactCollected++;

                energyBall.inUse = false;

                if (States.soundsOn > 0)
                {
                    // Plays a random sound from all but the last entry of sfxEnergy; with a single
                    // entry, Next(0) gives index 0.
                    sfxEnergy[rand.Next(sfxEnergy.Count - 1)].Play();
                }
                isCol = true;
            }
            return isCol;
        }

        /// <summary>
        /// Same pattern as checkArtCollision for the speed-up ball, without a counter. These check
        /// methods do not read the level's star, speedBoost or hyperBoost flags; those flags gate
        /// only drawing.
        /// </summary>
        public bool checkSpeedUpCollision(TunnelGeometry tunnel, float obstaclesSpeed, float curveAngle, float playerAngle, Vector3 playerPos)
        {
            bool isCol = false;
            speedUpBall.Update(tunnel, obstaclesSpeed, curveAngle, playerPos, playerAngle, 1.0f, 1.0f, 0.2f);
            if (speedUpBall.inUse && speedUpBall.checkCollision(playerAngle, 18))
            {
                speedUpBall.inUse = false;

                if (States.soundsOn > 0)
                {
                    sfxEnergy[rand.Next(sfxEnergy.Count - 1)].Play();
                }
                isCol = true;
            }
            return isCol;
        }

        public bool checkBoostCollision(TunnelGeometry tunnel, float obstaclesSpeed, float curveAngle, float playerAngle, Vector3 playerPos)
        {
            bool isCol = false;
            boostBall.Update(tunnel, obstaclesSpeed, curveAngle, playerPos, playerAngle, 1.0f, 1.0f, 0.2f);
            if (boostBall.inUse && boostBall.checkCollision(playerAngle, 18))
            {
                boostBall.inUse = false;

                if (States.soundsOn > 0)
                {
                    sfxEnergy[rand.Next(sfxEnergy.Count - 1)].Play();
                }
                isCol = true;
            }
            return isCol;
        }

        /// <summary>
        /// The star pickup always plays sfxEnergy[3] rather than a random entry.
        /// </summary>
        public bool checkStarCollision(TunnelGeometry tunnel, float obstaclesSpeed, float curveAngle, float playerAngle, Vector3 playerPos)
        {
            bool isCol = false;
            starBall.Update(tunnel, obstaclesSpeed, curveAngle, playerPos, playerAngle, 1.0f, 1.0f, 0.0f);
            if (starBall.inUse && starBall.checkCollision(playerAngle, 18))
            {
                starBall.inUse = false;

                if (States.soundsOn > 0)
                {
                    sfxEnergy[3].Play();
                }
                isCol = true;
            }
            return isCol;
        }

        /// <summary>
        /// Draw order matters: obstacles first with the current depth state, then pickups with
        /// depth writes off, then the default depth state restored for whatever is drawn next.
        /// </summary>
        public void drawObstaclesAndEnergyAndSpeedUp(Matrix view, Matrix projection, float fogStart, float fogEnd, Vector3 fogColor, Vector3 playerPos, float playerAngle)
        {
            obstaclesEffect.View = view;
            obstaclesEffect.Projection = projection;

            obstaclesEffect.EnableDefaultLighting();
            obstaclesEffect.PreferPerPixelLighting = false;
            obstaclesEffect.LightingEnabled = true;

            obstaclesEffect.Alpha = 1;
            obstaclesEffect.FogEnabled = true;
            obstaclesEffect.FogStart = fogStart;
            obstaclesEffect.FogEnd = fogEnd;
            obstaclesEffect.FogColor = fogColor;
            // Fog and alpha blending apply to every obstacle drawn with the shared effect.
            obstaclesEffect.GraphicsDevice.BlendState = BlendState.AlphaBlend;

            for (int i = 0; i < obstList.Count; i++) ////defeine and draw obstacle for each frame
            {
                if (obstList[i].isInUse())
                {
                    // Each obstacle uses the texture index stored at its own Start, not the
                    // current texId.
                    obstaclesEffect.Texture = texList[obstList[i].getTexId()];
                    obstList[i].Draw(models, boneTransforms, obstaclesEffect, obstAlpha);
                }
            }
            GraphicsDevice d = obstaclesEffect.GraphicsDevice;
            d.BlendState = BlendState.AlphaBlend;
            d.DepthStencilState = depthBufferState1;

                // The energy ball is drawn in every mode and level, and its color is set to red on
                // each call.
                energyColor = Color.Red;
                energyBall.DrawEnergy(view, projection, fuelCanTex, energyColor, 0.9f);

            // Outside GAME_MODE_AFAP, the level's flags decide which other pickups are drawn; in
            // that mode the speed-up and boost balls are always drawn and the star never is.
            if (States.gameMode != States.GAME_MODE_AFAP)
            {
                if (ObstLevelManager.levels[States.selectedLevel].star)
                {
                    starBall.DrawEnergy(view, projection, starTex, starColor, 0.9f);
                }

                if (ObstLevelManager.levels[States.selectedLevel].speedBoost)
                {

                    boostColor = Color.Yellow;

                    boostBall.DrawEnergy(view, projection, glowTex, boostColor, 0.9f);
                }

                if (ObstLevelManager.levels[States.selectedLevel].hyperBoost)
                {
                    speedUpColor = Color.Blue;
                    speedUpBall.DrawEnergy(view, projection, boltTex, speedUpColor, 0.75f);
                }
            }
            else
            {

                speedUpColor = Color.Blue;

                speedUpBall.DrawEnergy(view, projection, boltTex, speedUpColor, 0.75f);

                boostColor = Color.Yellow;

                boostBall.DrawEnergy(view, projection, glowTex, boostColor, 0.9f);
            }


            // Restore the default depth state so later draws write depth again.
            d.DepthStencilState = DepthStencilState.Default;
        }
    }
}
