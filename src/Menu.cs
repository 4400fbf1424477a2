/*
 * Draws the game's menu screens and the in-game HUD with one shared SpriteBatch, and turns touch
 * positions into menu actions. Drawing and hit-testing are split. Each window method paints a
 * screen at offsets from the screen centre, and update() checks the touch against boxes laid out
 * to match those offsets for the screen named by States.menuState. Most hits post a code into
 * States.buttonPressed for other code to act on, though a few set menuState, appState or the
 * level-select page here. The constructor, then init and getTextures, must run before any drawing,
 * and offR, subAlpha and isTrial carry state between the level-select drawing and its touch
 * handling.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Devices; //for phone vibration


namespace Descent
{
    /// <summary>
    /// All instances share the static viewport fields, so constructing or initialising one Menu
    /// also moves the layout of every other.
    /// </summary>
    class Menu
    {
        /// <summary>
        /// Counts updates for the pre-level banner in gameMode 1.
        /// </summary>
        const int infoWindowTimeMax = 190;
        /// <summary>
        /// Both stay null until init runs. Each window method opens and closes its own Begin/End
        /// pair on this batch, except preLevelInfoWindow, which draws into the batch HUD has
        /// already opened.
        /// </summary>
        SpriteBatch spriteBatch;
        SpriteFont spriteFont;
        /// <summary>
        /// These stay null until getTextures hands them over. backMenuTex is the panel behind most
        /// screens, and lineTex draws the HUD bars.
        /// </summary>
        Texture2D backMenuTex, lineTex;
        Texture2D smallTunnels, soundOnTex, soundOffTex, vibOnTex, vibOffTex;
        /// <summary>
        /// The float constructors take 0..1 channels, while buynowColor uses the 0..255 integer
        /// constructor. txtColor and buttonColor carry alpha 0.5.
        /// </summary>
        Microsoft.Xna.Framework.Color bkColor = new Microsoft.Xna.Framework.Color(0.2f, 0.2f, 0.2f, 1.0f);
        Microsoft.Xna.Framework.Color txtColor = new Microsoft.Xna.Framework.Color(0.99f, 0.99f, 0.99f, 0.5f);
        Microsoft.Xna.Framework.Color buynowColor = new Microsoft.Xna.Framework.Color(255,0,0);
        Microsoft.Xna.Framework.Color buttonColor = new Microsoft.Xna.Framework.Color(0.9f, 0.9f, 0.9f, 0.5f);
        /// <summary>
        /// This is the default label scale for most buttons. goToMarketplaceWindow and
        /// levelFinishedWindow declare a local of the same name, which hides this field inside
        /// them.
        /// </summary>
        Vector2 buttonScale = new Vector2(0.9f, 1.35f);
        /// <summary>
        /// These are static, so the field initialisers below read them before any constructor body
        /// runs. On the first Menu they are still zero, which is why the constructor rebuilds the
        /// rectangles from the real viewport.
        /// </summary>
        static int midX, midY, width, height;
        Random rand = new Random();
        /// <summary>
        /// The constructor overwrites this value. It also replaces backButtonRect (at midY + 120)
        /// and menuButtonRect (12 pixels high), and those later values are the ones kept.
        /// </summary>
        Rectangle backRect = new Rectangle(30, 30, width - 60, height - 60);
        Rectangle backButtonRect = new Rectangle(midX-100, midY + 100, 200, 30);
        /// <summary>
        /// These are the top-left anchors of the HUD readouts, 35 pixels apart down the left edge:
        /// energy, then speed, then distance. Each bar is drawn 20 pixels below its label.
        /// </summary>
        Vector2 energyV = new Vector2(10, 230), speedV = new Vector2(10, 265), distV = new Vector2(10, 300);
        Rectangle menuButtonRect = new Rectangle(midX - 70, height - 30, 140, 20);
        /// <summary>
        /// subAlpha is the alpha of the level thumbnails. update raises it by 15 per call up to 255
        /// and resets it to 0 on page changes, which fades each page in. subChoseWindow is the
        /// level-select page, from 0 to 2.
        /// </summary>
        int subAlpha = 0, subChoseWindow = 0;
        /// <summary>
        /// This level-select grid geometry is shared by choseLevelWindow and the touch test in
        /// update. Tiles are minSizeX by minSizeY, the first sits at (stPosX, stPosY), and each
        /// page holds row by col of them.
        /// </summary>
        int minSizeX = 120, minSizeY = 110, stPosX = 110, stPosY = 115, row = 2, col = 4;
        /// <summary>
        /// This is the step between tile origins. With 155 by 150 against a 120 by 110 tile,
        /// columns start at x 110, 265, 420 and 575 and rows at y 115 and 265, leaving gaps so tile
        /// boxes never overlap.
        /// </summary>
        int ox = 155, oy = 150;
        /// <summary>
        /// This is the row offset of the current level-select page. choseLevelWindow writes it (0,
        /// 2 or 4 for pages 0, 1, 2), and update reads it to turn a tapped tile into a level index,
        /// so taps map to whatever page was drawn last.
        /// </summary>
        int offR=0;
        /// <summary>
        /// It starts true and is replaced on every update call, so draws before the first update
        /// show trial content such as the buy label and the locked tiles.
        /// </summary>
        bool isTrial = true;

       

        /// <summary>
        /// Reads the viewport into the shared static layout fields, then rebuilds the rectangles
        /// whose initialisers ran against the earlier static values.
        /// </summary>
        public Menu(GraphicsDevice device)
        {
            midX = device.Viewport.Width / 2;
            midY = device.Viewport.Height / 2;
            width = device.Viewport.Width;
            height = device.Viewport.Height;
            backRect = new Rectangle(30, 30, width - 60, height - 60);
            backButtonRect = new Rectangle(midX - 100, midY + 120, 200, 30);
            menuButtonRect = new Rectangle(midX - 70, height - 30, 140, 12);

        }
        /// <summary>
        /// Refreshes the static centre and size, and keeps the batch and font every drawing method
        /// uses. The rectangles are not rebuilt here, so backRect keeps the size seen by the
        /// constructor.
        /// </summary>
        public void init(GraphicsDevice device, SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            midX = device.Viewport.Width / 2;
            midY = device.Viewport.Height / 2;
            width = device.Viewport.Width;
            height = device.Viewport.Height;
            this.spriteBatch = spriteBatch;
            this.spriteFont = spriteFont;
        }
        /// <summary>
        /// Stores the texture references for later drawing. It must run before any window method or
        /// HUD, since those draw from these fields directly.
        /// </summary>
        public void getTextures(Texture2D background, Texture2D line, Texture2D soundOn,Texture2D soundOff,Texture2D small,Texture2D vibOn, Texture2D vibOff)
        {
            backMenuTex = background;
            lineTex = line;
            soundOffTex = soundOff;
            soundOnTex = soundOn;
            smallTunnels =small;
            vibOnTex = vibOn;
            vibOffTex = vibOff;
        }


        #region window
        //------------------main menu
        public void mainWindow()
        {
            spriteBatch.Begin();
            spriteBatch.Draw(backMenuTex, backRect, bkColor);
            
            //------------------title
            spriteBatch.DrawString(spriteFont, "descent", new Vector2(midX - 220, 70), buttonColor, 0, Vector2.Zero, new Vector2(1.8199999f, 1.5f * 1.75f), SpriteEffects.None, 1);
            //-------------------start button
            spriteBatch.DrawString(spriteFont, "start", new Vector2(midX - 100 - 10, midY - 40), buttonColor, 0, Vector2.Zero, new Vector2(1.295f, 1.25f * 1.45f), SpriteEffects.None, 1);
            //--------------------options
            spriteBatch.DrawString(spriteFont, "optIons", new Vector2(midX - 100 - 10, midY + 35), buttonColor, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
            //--------------------info
            spriteBatch.DrawString(spriteFont, "info", new Vector2(midX - 50 - 15, midY + 90), buttonColor, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
            //---------------------quit
            spriteBatch.DrawString(spriteFont, "quit", new Vector2(midX - 50 - 15, midY + 145), buttonColor, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
            // The sound icon is 30 pixels square with its corner at (width - 130, height - 100),
            // drawn nearly transparent. update's matching hit box is a larger 80 by 80 area
            // centred on that corner.
            if (States.soundsOn > 0)
                spriteBatch.Draw(soundOnTex, new Rectangle(width - 130, height - 100, 30, 30), new Microsoft.Xna.Framework.Color(1, 1, 1, 0.09f));
            else
                spriteBatch.Draw(soundOffTex, new Rectangle(width - 130, height - 100, 30, 30), new Microsoft.Xna.Framework.Color(1, 1, 1, 0.09f));

            // The buy label at (100, 380) appears only in trial mode. update's box from x 70 to
            // 170 and y 355 to 445 around it also acts only when the trial flag is set.
            if (isTrial)
                spriteBatch.DrawString(spriteFont, "BUY   NOW", new Vector2(100, 380), buynowColor, 0, Vector2.Zero, new Vector2(0.65f, 0.75f), SpriteEffects.None, 1);

            spriteBatch.End();
        }
        //----------------------info window
        public void infoWindow()
        {
            // The help text sits at fixed pixel positions rather than centre offsets. Only the
            // back label follows midX and midY, inside update's MENU_INFO box from midY + 125 to
            // midY + 185.
            Vector2 txtScale = new Vector2(0.55f, 0.75f);
            spriteBatch.Begin();
            spriteBatch.Draw(backMenuTex, backRect, bkColor);
            spriteBatch.DrawString(spriteFont, "tilt  your  device  to  move.", new Vector2(90, 80), txtColor, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);
            spriteBatch.DrawString(spriteFont, "collect  red  fuel  cans", new Vector2(90, 125), txtColor, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);
            spriteBatch.DrawString(spriteFont, "to  increase  your  energy.", new Vector2(90, 145), txtColor, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);
            spriteBatch.DrawString(spriteFont, "blue  light  bolts  for  a  hyper  boost.", new Vector2(90, 190), txtColor, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);
            spriteBatch.DrawString(spriteFont, "yellow  orbs  gives  you  speed  up.", new Vector2(90, 235), txtColor, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);
            spriteBatch.DrawString(spriteFont, "green  stars  unlock  next  levels.", new Vector2(90, 280), txtColor, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);

            // Shows the stored best distance, which inGameEndGameWindow updates while it draws.
            spriteBatch.DrawString(spriteFont, "current  All-Time  Hi-Score: " + States.hiDist, new Vector2(90, 325), txtColor, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);
            
            spriteBatch.DrawString(spriteFont, "back", new Vector2(midX - 50 - 5, midY + 125), buttonColor, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
            spriteBatch.End();
        }
        //-------------------options window
        public void optionsWindow()
        {
            Vector2 txtScale = new Vector2(0.55f, 0.75f);
            spriteBatch.Begin();
            spriteBatch.Draw(backMenuTex, backRect, bkColor);
            
            // soundSize is both the icon edge and the offset that ends the sound icon at midX -
            // 140, while the vibration icon mirrors it from midX + 140. With midX 400, the sound
            // icon spans x 160 to 260 and the vibration icon 540 to 640, exactly update's option
            // boxes.
            int soundSize = 100;
            // The label starts 5 pixels left of its icon, and txtScale * 1.2f gives a scale of
            // 0.66 by 0.9.
            spriteBatch.DrawString(spriteFont, "sound", new Vector2(midX - 140 - soundSize - 5, midY -50), txtColor, 0, Vector2.Zero, txtScale*1.2f, SpriteEffects.None, 1);
            spriteBatch.DrawString(spriteFont, "vibration", new Vector2(midX + 140 -50, midY - 50), txtColor, 0, Vector2.Zero, txtScale * 1.2f, SpriteEffects.None, 1);
            if (States.soundsOn > 0)
                spriteBatch.Draw(soundOnTex, new Rectangle(midX - 140 - soundSize, midY -20, soundSize, soundSize), new Microsoft.Xna.Framework.Color(1, 1, 1, 0.09f));
            else
                spriteBatch.Draw(soundOffTex, new Rectangle(midX - 140 - soundSize, midY-20, soundSize, soundSize), new Microsoft.Xna.Framework.Color(1, 1, 1, 0.09f));
            // Vibration counts as on only when the flag is exactly 1, while sound is on for any
            // value above zero. vibratinsSwitch keeps the flag at 0 or 1.
            if (States.vibrationFeedback == 1)
                spriteBatch.Draw(vibOnTex, new Rectangle(midX + 140, midY -20, soundSize, soundSize), new Microsoft.Xna.Framework.Color(1, 1, 1, 0.09f));
            else
                spriteBatch.Draw(vibOffTex, new Rectangle(midX + 140, midY-20, soundSize, soundSize), new Microsoft.Xna.Framework.Color(1, 1, 1, 0.09f));
            spriteBatch.DrawString(spriteFont, "back", new Vector2(midX - 50 - 5, midY + 125), buttonColor, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
            spriteBatch.End();
        }

        //--------------in game  window
        public void inGameWindow()
        {
            spriteBatch.Begin();
            spriteBatch.Draw(backMenuTex, backRect, bkColor);
            spriteBatch.DrawString(spriteFont, "resume", new Vector2(midX - 50 - 40, midY), buttonColor, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
            spriteBatch.DrawString(spriteFont, "quit", new Vector2(midX - 50 - 10, midY + 120), buttonColor, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
            if (States.soundsOn > 0)
                spriteBatch.Draw(soundOnTex, new Rectangle(width - 130, height - 100, 30, 30), new Microsoft.Xna.Framework.Color(1, 1, 1, 0.09f));
            else
                spriteBatch.Draw(soundOffTex, new Rectangle(width - 130, height - 100, 30, 30), new Microsoft.Xna.Framework.Color(1, 1, 1, 0.09f));
            // The vibration icon sits 60 pixels left of the sound icon at the same height, and
            // each has its own 80 by 80 box in update's MENU_IN_GAME case.
            if (States.vibrationFeedback == 1)
                spriteBatch.Draw(vibOnTex, new Rectangle(width - 190, height - 100, 30, 30), new Microsoft.Xna.Framework.Color(1, 1, 1, 0.09f));
            else
                spriteBatch.Draw(vibOffTex, new Rectangle(width - 190, height - 100, 30, 30), new Microsoft.Xna.Framework.Color(1, 1, 1, 0.09f));
            spriteBatch.End();
        }
        //--------------end game window
        public void inGameEndGameWindow(float dist)
        {
            Vector2 txtScale = new Vector2(0.65f, 0.8f);
            spriteBatch.Begin();
            spriteBatch.Draw(backMenuTex, backRect, bkColor);
            spriteBatch.DrawString(spriteFont, "game over!", new Vector2(100, 80), txtColor, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);
            spriteBatch.DrawString(spriteFont, "out of energy, try again", new Vector2(100, 110), txtColor, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);
            // Distance is shown in whole hundredths. For example, dist 12.345 gives (int)1234.5,
            // which is 1234 miles.
            spriteBatch.DrawString(spriteFont, "miles traveled: " + (int)(dist * 100), new Vector2(100, 140), txtColor, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);
            // Drawing also records the score. Because the test is <=, the first frame stores the
            // new best, and later frames still pass since hiDist now equals it, so the
            // congratulation keeps showing. A score that ties the previous best also counts.
            if(States.hiDist<=(int)(dist*100)){
                spriteBatch.DrawString(spriteFont, "Congratulations! New High Score" , new Vector2(100, 170), new Microsoft.Xna.Framework.Color(1,0,0,1), 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);
                States.hiDist = (int)(dist*100);
            }
            spriteBatch.DrawString(spriteFont, "Hi-score miles: " +States.hiDist, new Vector2(100, 200), txtColor, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);
           
            // The try-again and quit labels at midY + 50 and midY + 120 lie inside update's
            // end-game boxes, midY + 45 to + 95 and midY + 120 to + 170.
            spriteBatch.DrawString(spriteFont, "try again", new Vector2(midX - 50 - 50, midY + 50), buttonColor, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
            spriteBatch.DrawString(spriteFont, "quit", new Vector2(midX - 50, midY + 120), buttonColor, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
            spriteBatch.End();
        }
        //---------------------heads up display
        public void HUD( float tunnelSpeed, float sz,  int artifactCollected,  float dist, float energy)
        {
            // The speed readout multiplies tunnel speed by the square root of sz. For example, sz
            // 4 and tunnelSpeed 0.003 give 2 * 0.003 * 100000 = 600. The int cast truncates, and
            // this one number drives both the bar length and its colour.
            int speedIndex = (int)(Math.Sqrt(sz)*tunnelSpeed * 100000);
            String stInfo = (speedIndex + " ");
            Microsoft.Xna.Framework.Color lightBkColor = new Microsoft.Xna.Framework.Color(0.1f, 0.1f, 0.1f, 1f);
            Microsoft.Xna.Framework.Color energyColor = Microsoft.Xna.Framework.Color.White;
            Microsoft.Xna.Framework.Color speedColor = new Microsoft.Xna.Framework.Color(1, 1, 1, 1);
            // Energy below 50 is yellow and below 20 is red, because the second test overrides the
            // first. For example, 35 is yellow and 15 is red.
            if (energy < 50)
                energyColor = Microsoft.Xna.Framework.Color.Yellow;
            if (energy < 20)
                energyColor = Microsoft.Xna.Framework.Color.Red;
            // Speed above 550 is yellow and above 630 is red, so the example of 600 ends yellow.
            if (speedIndex > 550)
                speedColor = Microsoft.Xna.Framework.Color.Yellow;
            if (speedIndex > 630)
                speedColor = Microsoft.Xna.Framework.Color.Red;
            // Forces the chosen energy colour to full alpha before it fills the bar.
            energyColor.A = (byte)255;
            Vector2 txtScale = new Vector2(0.5f, 0.6f);
            int barWidth = 64;
            // Bars are 64 wide with a 2-pixel inset. A full fill is barWidth - 3 = 61, one short
            // of the 62 pixels inside the frame, and energy of 100 or more takes this value.
            float energyScale = barWidth - 3;

            // Below 100, the fill is proportional to the 62-pixel interior. For example, energy 50
            // gives 62 * 50 / 100 = 31.
            if (energy < 100)
                energyScale = (barWidth - 2) * energy / 100;
            // Speed fills the bar against a scale of 750. For example, speedIndex 600 gives 62 *
            // 600 / 750 = 49.6, drawn as 49 after the int cast.
            float speedScale = (float)(barWidth - 2) * (float)speedIndex / 750;
            // This clamps overshoot: speedIndex 800 would give about 66.1 and is cut to 61, the
            // same full length the energy bar uses.
            if (speedScale > barWidth - 2)
                speedScale = barWidth - 3;
            spriteBatch.Begin();
            // While the stars-collecting banner is still counting (update's MENU_BUTTON_WHILE_GAME
            // case advances infoWindowTime), the banner replaces the bars and readouts. Once the
            // count reaches infoWindowTimeMax, the normal HUD returns.
            if (States.gameMode == States.GAME_MODE_STARS_COLLECTING && States.infoWindowTime < infoWindowTimeMax)
                preLevelInfoWindow();
            else
            {
                // Each readout is a label plus two lineTex quads: an 8-pixel dark frame, and a
                // 4-pixel coloured fill set 2 pixels in from the frame's corner.
                spriteBatch.DrawString(spriteFont, "speed", speedV, lightBkColor, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);
                spriteBatch.Draw(lineTex, new Rectangle((int)speedV.X, (int)speedV.Y + 20, barWidth, 8), lightBkColor);
                spriteBatch.Draw(lineTex, new Rectangle((int)speedV.X + 2, (int)speedV.Y + 2 + 20, (int)speedScale, 4), speedColor);
                spriteBatch.DrawString(spriteFont, "energy", energyV, lightBkColor, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);
                spriteBatch.Draw(lineTex, new Rectangle((int)energyV.X, (int)energyV.Y + 20, barWidth, 8), lightBkColor);
                spriteBatch.Draw(lineTex, new Rectangle((int)energyV.X + 2, (int)energyV.Y + 2 + 20, (int)energyScale, 4), energyColor);
                spriteBatch.DrawString(spriteFont, "miles:    " + (int)(dist * 100), distV, lightBkColor, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);

                // In AFAP mode, the boost prompt needs only boostArt during normal play. Other
                // modes also require the selected level's speedBoost flag.
                if (States.gameMode == States.GAME_MODE_AFAP)
                {
                    if (States.boostArt && States.gameState == States.GAME_NORMAL)
                    {
                        // The prompt is drawn twice. First comes a slightly larger yellow copy,
                        // jittered each frame by rand (x offset -11 to +2, y -3 to +2). A dark
                        // copy is then drawn over it at the fixed point (width - width / 4, height
                        // - 30), inside update's boost tap box.
                        spriteBatch.DrawString(spriteFont, "boost !", new Vector2(width - width / 4 - 4 + rand.Next(14) - 7, height - 30 + rand.Next(6) - 3),
                            new Microsoft.Xna.Framework.Color(1.1f, 1.1f, 0.1f, 1), 0, Vector2.Zero, new Vector2(0.65f, 0.65f), SpriteEffects.None, 1);
                        spriteBatch.DrawString(spriteFont, "boost !", new Vector2(width - width / 4, height - 30),
                            new Microsoft.Xna.Framework.Color(0.1f, 0.1f, 0.1f, 1), 0, Vector2.Zero, new Vector2(0.6f, 0.6f), SpriteEffects.None, 1);
                    }
                }
                else
                {
                    // The level's hud message is drawn only when non-empty, with its collecting
                    // value appended by string concatenation.
                    if (ObstLevelManager.levels[States.selectedLevel].hudMsg.Length>0)
                        spriteBatch.DrawString(spriteFont, ObstLevelManager.levels[States.selectedLevel].hudMsg+ObstLevelManager.levels[States.selectedLevel].collecting, new Vector2(10, 335),
                            lightBkColor, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);
                    if (ObstLevelManager.levels[States.selectedLevel].speedBoost && States.boostArt && States.gameState == States.GAME_NORMAL)
                    {
                        spriteBatch.DrawString(spriteFont, "boost !", new Vector2(width - width / 4 - 4 + rand.Next(14) - 7, height - 30 + rand.Next(6) - 3),
                            new Microsoft.Xna.Framework.Color(1.1f, 1.1f, 0.1f, 1), 0, Vector2.Zero, new Vector2(0.65f, 0.65f), SpriteEffects.None, 1);
                        spriteBatch.DrawString(spriteFont, "boost !", new Vector2(width - width / 4, height - 30),
                            new Microsoft.Xna.Framework.Color(0.1f, 0.1f, 0.1f, 1), 0, Vector2.Zero, new Vector2(0.6f, 0.6f), SpriteEffects.None, 1);
                    }
                }
            }
            // The menu label is drawn in every HUD state, including during the banner. It lines up
            // with update's box from midX - 80 to midX + 80 over the bottom 65 pixels.
            spriteBatch.DrawString(spriteFont, "menu", new Vector2(midX - 50, height - 30), lightBkColor, 0, Vector2.Zero, new Vector2(0.6f, 0.6f), SpriteEffects.None, 1);
            spriteBatch.End();
        }
        //--------------------
        public void musicBackgroundPrompt()
        {
            spriteBatch.Begin();
            spriteBatch.Draw(backMenuTex, backRect, bkColor);
            spriteBatch.DrawString(spriteFont, "do   you   want   to   stop   playing", new Vector2(100, 70), txtColor, 0, Vector2.Zero, new Vector2(0.6f, 0.8f), SpriteEffects.None, 1);
            spriteBatch.DrawString(spriteFont, "your   current   song   and", new Vector2(100, 100), txtColor, 0, Vector2.Zero, new Vector2(0.6f, 0.8f), SpriteEffects.None, 1);
            spriteBatch.DrawString(spriteFont, "enable   in - game   sounds ?", new Vector2(100, 130), txtColor, 0, Vector2.Zero, new Vector2(0.6f, 0.8f), SpriteEffects.None, 1);
            // The leading spaces shift yes and no to the right. update's MENU_MUSIC_PROMPT boxes
            // span midX ± 100 over midY to midY + 50 and midY + 130 to midY + 180.
            spriteBatch.DrawString(spriteFont, "      yes", new Vector2(midX - 50 - 50, midY + 10), Microsoft.Xna.Framework.Color.White, 0, Vector2.Zero, new Vector2(0.8f, 0.95f), SpriteEffects.None, 1);
            spriteBatch.DrawString(spriteFont, "       no", new Vector2(midX - 50 - 50, midY + 130), Microsoft.Xna.Framework.Color.White, 0, Vector2.Zero, new Vector2(0.8f, 0.95f), SpriteEffects.None, 1);
            spriteBatch.End();
        }
        //-----------------loading window
        public void loadingWindow()
        {
            spriteBatch.Begin();
            spriteBatch.Draw(backMenuTex, backRect, bkColor);
            // The text sits at a fixed position. update's MENU_LOADING_WINDOW case takes no touch
            // and only waits for the content flag.
            spriteBatch.DrawString(spriteFont, "L O A D I N G . . .", new Vector2(270, 230), buttonColor, 0, Vector2.Zero, new Vector2(0.7f, 0.7f), SpriteEffects.None, 1);
            spriteBatch.End();
        }
        //------------------level chose menu
        public void choseLevelWindow()
        {
            spriteBatch.Begin();
            spriteBatch.Draw(backMenuTex, backRect, bkColor);
            spriteBatch.DrawString(spriteFont, "select level", new Vector2(270, 65), buttonColor, 0, Vector2.Zero, new Vector2(0.7f, 0.9f), SpriteEffects.None, 1);
            Microsoft.Xna.Framework.Color colLock = new Microsoft.Xna.Framework.Color(0.45f, 0.45f, 0.45f);
            bool isLock = false;
            // Each page draws its own navigation labels and sets offR, which maps the 2 by 4 grid
            // onto level indices: page 0 shows 0 to 7, page 1 shows 8 to 15, and page 2 shows 16
            // to 23.
            if (subChoseWindow == 0)
            {
                spriteBatch.DrawString(spriteFont, "next", new Vector2(midX - 40, midY + 150), buttonColor, 0, Vector2.Zero, buttonScale * 0.7f, SpriteEffects.None, 1);
                offR = 0;
            }
            else if (subChoseWindow == 1)
            {
                spriteBatch.DrawString(spriteFont, "next", new Vector2(midX - 40 + 100, midY + 150), buttonColor, 0, Vector2.Zero, buttonScale * 0.7f, SpriteEffects.None, 1);
                spriteBatch.DrawString(spriteFont, "prev", new Vector2(midX - 40 - 100, midY + 150), buttonColor, 0, Vector2.Zero, buttonScale * 0.7f, SpriteEffects.None, 1);
                offR = 2;
            }
            else if (subChoseWindow == 2)
            {
                spriteBatch.DrawString(spriteFont, "prev", new Vector2(midX - 40, midY + 150), buttonColor, 0, Vector2.Zero, buttonScale * 0.7f, SpriteEffects.None, 1);
                offR = 4;
            }
            for (int y = 0; y < row; y++)
            {
                for (int x = 0; x < col; x++)
                {
                    // colLock's channels are all replaced, so every tile starts grey at 100, and
                    // the draw below takes its alpha from subAlpha.
                    int color = 100;
                    Microsoft.Xna.Framework.Color currentColor = colLock;
                    currentColor.B = (byte)color;
                    currentColor.G = currentColor.R = (byte)color;
                    // This equals x + (y + offR) * col. For example, on page 1 (offR 2) the tile
                    // at x 2, y 1 is 2 + 3 * 4 = 14. update repeats this formula, so the two must
                    // change together.
                    int currentIndex = x + 1 + (y + offR) * col - 1;
                    isLock = false;
                    // In trial mode, only the level numbered ulockedLevelInTrialMode is bright and
                    // every other tile is marked locked. In full mode, tiles up to and including
                    // unlockedLevels are bright and no tile gets the lock label.
                    if (isTrial)
                    {
                        if (currentIndex == States.ulockedLevelInTrialMode)
                            currentColor = Microsoft.Xna.Framework.Color.White;
                        else
                            isLock = true;
                    }
                    else
                    {
                        if (currentIndex <= States.unlockedLevels)
                        {
                            currentColor = Microsoft.Xna.Framework.Color.White;
                        }
                    }
                    // Thumbnails come from a sheet of 128-pixel cells, each sampled as 126 by 126
                    // with a 1-pixel border skipped. The column is x % 4 and the row is (y + offR)
                    // % 6, so page 2's second row reads sheet row 5.
                    spriteBatch.Draw(smallTunnels, new Rectangle(stPosX + ox * x, stPosY + oy * y, minSizeX, minSizeY),
                       new Rectangle(1 + (x % 4) * 128, 1 + ((y + offR) % 6) * 128, 126, 126),
                       new Microsoft.Xna.Framework.Color((int)currentColor.R, (int)currentColor.G, (int)currentColor.B, subAlpha));

                    // Tiles whose index is at or past numLevels get no lock label.
                    if (isLock && currentIndex < States.numLevels)
                    {
                        float scaleX = 0.5f;
                        float scaleY = 0.5f;
                        // These locals hide the static width and height for the rest of this
                        // block. A size of 32 at half scale gives dx1 16 and dy1 8, used as a
                        // per-character width and half height.
                        float width = 32;
                        float height = 32;
                        float dx1 = width * scaleX;
                        float dy1 = height * scaleY / 2;
                        // Each word is centred by shifting left half its character count times
                        // dx1: "not" by 24, "in" by 16 and "trial" by 40 from the tile centre. The
                        // lines stack a quarter tile (110 / 4 = 27 by integer division) above and
                        // below the middle.
                        spriteBatch.DrawString(spriteFont, "not", new Vector2(stPosX + ox * x + minSizeX / 2 - dx1 * (3f) / 2f, stPosY + oy * y + minSizeY / 2 - minSizeY / 4 - dy1),
                             Microsoft.Xna.Framework.Color.Red, 0, Vector2.Zero, new Vector2(scaleX, scaleY), SpriteEffects.None, 1);
                        spriteBatch.DrawString(spriteFont, "in", new Vector2(stPosX + ox * x + minSizeX / 2 - dx1, stPosY + oy * y + minSizeY / 2 - dy1),
                            Microsoft.Xna.Framework.Color.Red, 0, Vector2.Zero, new Vector2(scaleX, scaleY), SpriteEffects.None, 1);
                        spriteBatch.DrawString(spriteFont, "trial", new Vector2(stPosX + ox * x + minSizeX / 2 - dx1 * 5f / 2f, stPosY + oy * y + minSizeY / 2 + minSizeY / 4 - dy1),
                             Microsoft.Xna.Framework.Color.Red, 0, Vector2.Zero, new Vector2(scaleX, scaleY), SpriteEffects.None, 1);
                    }
                }
            }
            spriteBatch.End();
        }
        public void goToMarketplaceWindow()
        {
            // The local hides the field, so every string here, the prompt text included, uses 0.7
            // by 0.9.
            Vector2 buttonScale = new Vector2(0.7f, 0.9f);
            spriteBatch.Begin();
            spriteBatch.Draw(backMenuTex, backRect, bkColor);
            spriteBatch.DrawString(spriteFont, "this  is  a  trial  version", new Vector2(100, 80), txtColor, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
            spriteBatch.DrawString(spriteFont, "please  purchase  this  game", new Vector2(100, 120), txtColor, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
            spriteBatch.DrawString(spriteFont, "to  continue  playing", new Vector2(100, 160), txtColor, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);


            // The ok and back labels sit at midY + 10 and midY + 130, inside the midY to midY + 50
            // and midY + 130 to midY + 180 bands that update checks for its two-button prompts.
            spriteBatch.DrawString(spriteFont, "         ok", new Vector2(midX - 50 - 50, midY + 10), Microsoft.Xna.Framework.Color.White, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
            spriteBatch.DrawString(spriteFont, "       back", new Vector2(midX - 50 - 50, midY + 130), Microsoft.Xna.Framework.Color.White, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
            spriteBatch.End();
        }
        public void levelFinishedWindow()
        {
            Vector2 buttonScale = new Vector2(0.7f, 0.9f);
            spriteBatch.Begin();
            spriteBatch.Draw(backMenuTex, backRect, bkColor);
            spriteBatch.DrawString(spriteFont, "you have completed this level !", new Vector2(90, 105), txtColor, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
            // The go label and update's matching MENU_OPEN_LEVEL_WINDOW box both exist only while
            // unlockedLevels is below numLevels. Otherwise, only back is offered.
            if (States.unlockedLevels < States.numLevels)
            {
                spriteBatch.DrawString(spriteFont, "         next level is now unlocked !", new Vector2(90, 155), txtColor, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
                spriteBatch.DrawString(spriteFont, "        go !", new Vector2(midX - 50 - 50, midY + 10), Microsoft.Xna.Framework.Color.White, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
            }
            else
            {
                spriteBatch.DrawString(spriteFont, "    you have finished the game !", new Vector2(90, 155), txtColor, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
            }
            spriteBatch.DrawString(spriteFont, "       back", new Vector2(midX - 50 - 50, midY + 130), Microsoft.Xna.Framework.Color.White, 0, Vector2.Zero, buttonScale, SpriteEffects.None, 1);
            spriteBatch.End();
        }
        public void preLevelInfoWindow()
        {
            float alpha = 0;
            // currentTime counts the updates left before the banner ends, for example 190 when
            // infoWindowTime is 0.
            float currentTime = infoWindowTimeMax - States.infoWindowTime;
            // Fading happens only in the last 70 updates. alpha rises from about 0.007 at
            // currentTime 69 to about 0.49 at currentTime 1, and is 0 before that, so there is no
            // jump.
            if (currentTime < 70)
            {
                alpha = 0.5f - currentTime / 140;
            }
            // The strip loses opacity and the text gains it by 1.2 times alpha. At alpha 0.49, the
            // strip alpha is about 0.41, while the text alpha climbs from 0.5 past 1.
            Microsoft.Xna.Framework.Color lightBkColor = new Microsoft.Xna.Framework.Color(0.2f, 0.2f, 0.2f, 1f - alpha * 1.2f);
            Microsoft.Xna.Framework.Color semiTextcol = new Microsoft.Xna.Framework.Color(0.99f, 0.99f, 0.99f, 0.5f + alpha * 1.2f);
            Vector2 txtScale = new Vector2(0.6f, 0.9f);
            // MeasureString gives the unscaled size, so the positions multiply it by txtScale
            // before halving to centre each line on midX.
            Vector2 txtSizeMsg1 = spriteFont.MeasureString(ObstLevelManager.levels[States.selectedLevel].startMsg1);
            // With a second message, a 100-pixel strip from midY - 70 holds lines centred at midY
            // - 40 and midY. Otherwise, a 60-pixel strip centred on midY holds one line.
            if (ObstLevelManager.levels[States.selectedLevel].startMsg2.Length > 0)
            {
                Vector2 txtSizeMsg2 = spriteFont.MeasureString(ObstLevelManager.levels[States.selectedLevel].startMsg2);
                // The source rectangle (80, 80, 1, 1) samples a single texel of backMenuTex and
                // stretches it across the strip as a flat fill.
                spriteBatch.Draw(backMenuTex, new Rectangle(30, midY - 70, width - 60, 100), new Rectangle(80, 80, 1, 1), lightBkColor);
                spriteBatch.DrawString(spriteFont, ObstLevelManager.levels[States.selectedLevel].startMsg1, new Vector2(midX - (txtScale.X) * txtSizeMsg1.X / 2, midY - 75 + 35 - (txtScale.Y) * txtSizeMsg1.Y / 2), semiTextcol, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);
                spriteBatch.DrawString(spriteFont, ObstLevelManager.levels[States.selectedLevel].startMsg2, new Vector2(midX - (txtScale.X) * txtSizeMsg2.X / 2, midY - 75 + 75 - (txtScale.Y) * txtSizeMsg2.Y / 2), semiTextcol, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);

            }
            else
            {
                spriteBatch.Draw(backMenuTex, new Rectangle(30, midY - 30, width - 60, 60), new Rectangle(80, 80, 1, 1), lightBkColor);
                spriteBatch.DrawString(spriteFont, ObstLevelManager.levels[States.selectedLevel].startMsg1, new Vector2(midX - (txtScale.X) * txtSizeMsg1.X / 2, midY - (txtScale.Y) * txtSizeMsg1.Y / 2), semiTextcol, 0, Vector2.Zero, txtScale, SpriteEffects.None, 1);
            
            }

        }
        #endregion



        /// <summary>
        /// Toggles vibration in place instead of posting a button code: 1 becomes 0, and any other
        /// value becomes 1. It pulses the phone for vibrtionTime milliseconds on every toggle,
        /// whichever way it went, then clears buttonPressed and plays the click when sounds are on.
        /// </summary>
        private void vibratinsSwitch(SoundEffect sfxButton)
        {
            if (States.vibrationFeedback == 1)
                States.vibrationFeedback = 0;
            else
                States.vibrationFeedback = 1;
            VibrateController.Default.Start(TimeSpan.FromMilliseconds(States.vibrtionTime));
            States.buttonPressed = States.BUTTON_NO_PRESSED;
            if (States.soundsOn > 0)
                sfxButton.Play();
        }

        //----------- update and check  touch
        public void update(Vector2 touchPos, bool keyReleased, SoundEffect sfxButton, SoundEffect sfxBostUp, bool isTrial)
        {
            // The parameter hides the field inside this method. Storing it here lets the drawing
            // methods use the same trial state on later frames.
            this.isTrial = isTrial;
            // Only the current menuState's case is tested. Within a case, the boxes are separate
            // ifs and every action waits for keyReleased. The comparisons are strict, so a touch
            // exactly on a box edge hits nothing.
            switch (States.menuState)
            {
                #region  menuStates
                //------------------game main menu
                //-----------------  start options info quit----------------
                case States.MENU_MAIN:
                    // The start box (midX ± 100, midY - 50 to midY) surrounds the start label at
                    // midY - 40. Options, info and quit follow in bands of 70, 60 and 60 pixels,
                    // down to midY + 200.
                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY - 50 && touchPos.Y < midY)
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_GO_SLIDE;//start
                            // Zeroing subAlpha makes the level-select tiles fade in from
                            // transparent when that screen opens.
                            subAlpha = 0;
                            if (States.soundsOn > 0)
                                sfxButton.Play();
                        }
                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY + 10 && touchPos.Y < midY + 80)
                    {
                        if (keyReleased)
                        {
                            // Options is the only main-menu button that changes menuState directly
                            // rather than posting a code.
                            States.menuState = States.MENU_OPTIONS_WINDOW;//options
                            if (States.soundsOn > 0)
                                sfxButton.Play();
                        }
                    }
                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY + 80 && touchPos.Y < midY + 140)
                    {
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_INFO;//info
                            if (States.soundsOn > 0)
                                sfxButton.Play();
                        }
                    }
                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY + 140 && touchPos.Y < midY + 200)
                    {
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_QUIT_MAIN_MENU;//quit
                            if (States.soundsOn > 0)
                                sfxButton.Play();
                        }
                    }
                    if (touchPos.X > width - 130 - 40 && touchPos.X < width - 130 + 40 && touchPos.Y > height - 100 - 40 && touchPos.Y < height - 100 + 40)
                    {
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_SOUNDS_ON_OFF;//sound off/on
                            // Unlike the other buttons, the sound toggle plays its click without
                            // checking soundsOn; the same holds in the options and pause screens.
                            sfxButton.Play();
                        }
                    }
                    if (touchPos.X > 70 && touchPos.X < 170 && touchPos.Y > 355 && touchPos.Y < 445)
                    {
                        if (keyReleased)
                        {
                            if (isTrial)
                            {
                                // This posts the literal 10 rather than a named constant, so
                                // whatever reads buttonPressed has to recognise that number.
                                States.buttonPressed = 10;//goToMarket
                                sfxButton.Play();
                            }
                        }
                    }
                    break;
                //-------------options---vibration feedback true/false
                //--------sound on/off---------  back
                case States.MENU_OPTIONS_WINDOW:
                    // The sound and vibration boxes match the 100-pixel icons drawn by
                    // optionsWindow exactly, and back uses the same band as MENU_INFO.
                    if (touchPos.X > midX - 140 - 100 && touchPos.X < midX - 140 && touchPos.Y > midY - 20 && touchPos.Y < midY - 20 + 100)
                    {
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_SOUNDS_ON_OFF;
                            sfxButton.Play();
                        }
                    }
                    if (touchPos.X > midX + 140 && touchPos.X < midX + 140 + 100 && touchPos.Y > midY - 20 && touchPos.Y < midY - 20 + 100)
                    {
                        if (keyReleased)
                        {
                            vibratinsSwitch(sfxButton);
                        }
                    }
                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY + 125 && touchPos.Y < midY + 185)
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_BACK_INFO;
                            if (States.soundsOn > 0)
                                sfxButton.Play();
                        }
                    break;
                //-------------info---back
                case States.MENU_INFO:
                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY + 125 && touchPos.Y < midY + 185)
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_BACK_INFO;
                            if (States.soundsOn > 0)
                                sfxButton.Play();
                        }
                    break;

                //-------in game----menu / boost
                case States.MENU_BUTTON_WHILE_GAME:
                    // This case runs during play and also times the pre-level banner.
                    // infoWindowTime climbs by one per update until infoWindowTimeMax, and HUD and
                    // preLevelInfoWindow read it for the banner's length and fade.
                    if (States.infoWindowTime < infoWindowTimeMax)
                        States.infoWindowTime++;
                    if (touchPos.X > midX - 80 && touchPos.X < midX + 80 && touchPos.Y > height - 65 && touchPos.Y < height)
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_MENU_WHILE_GAME;
                            if (States.soundsOn > 0)
                                sfxButton.Play();
                        }
                    // The boost box runs from 10 pixels left of the boost label at width - width /
                    // 4 to 140 pixels right of it, over the bottom 65 pixels. It posts only while
                    // States.boostArt is set, and then plays the boost sound instead of the click.
                    if (touchPos.X > width - width / 4 - 10 && touchPos.X < width - width / 4 + 140 && touchPos.Y > height - 65 && touchPos.Y < height)
                        if (keyReleased)
                        {
                            if (States.boostArt)
                            {
                                States.buttonPressed = States.BUTTON_BOOST;
                                if (States.soundsOn > 0)
                                    sfxBostUp.Play();
                            }
                        }
                    break;


                //-------------in game menu----resume(continue)/  vibrationFeedback / sound off/on/ back to main 
                case States.MENU_IN_GAME:
                    // The resume box (midY to midY + 50) contains the label drawn at midY. Quit's
                    // box starts 10 pixels below its label's top at midY + 120.
                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY && touchPos.Y < midY + 50)
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_RESUME;//resume
                            if (States.soundsOn > 0)
                            {
                                sfxButton.Play();
                            }
                        }
                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY + 130 && touchPos.Y < midY + 180)
                    {
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_QUIT_IN_GAME;//menu
                            if (States.soundsOn > 0)
                                sfxButton.Play();
                        }
                    }
                    // This is the same sound box as the main menu's, matching the icon
                    // inGameWindow draws in that corner.
                    if (touchPos.X > width - 130 - 40 && touchPos.X < width - 130 + 40 && touchPos.Y > height - 100 - 40 && touchPos.Y < height - 100 + 40)
                    {
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_SOUNDS_ON_OFF;//sound off/on
                            sfxButton.Play();
                        }
                    }
                    // This box matches the vibration icon drawn at width - 190 in the pause
                    // window.
                    if (touchPos.X > width - 190 - 40 && touchPos.X < width - 190 + 40 && touchPos.Y > height - 100 - 40 && touchPos.Y < height - 100 + 40)
                    {
                        if (keyReleased)
                        {
                            vibratinsSwitch(sfxButton);
                        }
                    }
                    break; //in game menu

                //------------------end game menu
                //-----------------  try again / quit----------------
                case States.MENU_IN_GAME_END_GAME:
                    // Quit is tested before try-again, but the bands midY + 120 to + 170 and midY
                    // + 45 to + 95 don't overlap, so the order has no effect.
                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY + 120 && touchPos.Y < midY + 170)
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_QUIT_IN_GAME;//menu
                            if (States.soundsOn > 0)
                                sfxButton.Play();
                        }
                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY + 45 && touchPos.Y < midY + 95)
                    {
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_TRY_AGAIN;// start new game
                            if (States.soundsOn > 0)
                                sfxButton.Play();
                        }
                    }

                    break;//end game

                //-----------------  try again ---end game menu
                case States.MENU_MUSIC_PROMPT:
                    // Yes and no use the same two-band layout as the other prompts; only the
                    // posted codes differ.
                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY && touchPos.Y < midY + 50)
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_MUSIC_YES;//start 
                            if (States.soundsOn > 0)
                                sfxButton.Play();
                        }
                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY + 130 && touchPos.Y < midY + 180)
                    {
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_MUSIC_NO;//quit --- load menu
                            if (States.soundsOn > 0)
                                sfxButton.Play();
                        }
                    }
                    break;//end game

                //------------------go to marketplace menu
                //-------   ok back
                case 10:
                    // This case compares menuState with a raw number. Its ok path posts 17, and
                    // its back path writes raw numbers into buttonPressed, menuState and appState,
                    // so these literals have to stay in step with the values behind States' named
                    // constants.
                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY && touchPos.Y < midY + 50)
                        if (keyReleased)
                        {
                            States.buttonPressed = 17;//go to market
                            if (States.soundsOn > 0)
                                sfxButton.Play();
                        }
                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY + 130 && touchPos.Y < midY + 180)
                    {
                        if (keyReleased)
                        {
                            // Back changes screens here directly and resets buttonPressed to 0
                            // instead of posting a code.
                            States.buttonPressed = 0;//back
                            States.menuState = 1;
                            States.appState = 2;
                            if (States.soundsOn > 0)
                                sfxButton.Play();
                        }
                    }
                    break;//end of go to marketplace

                //------------------end current level menu
                //-----------------  try again back
                case States.MENU_BACK_BUTTON_PRESSED:
                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY && touchPos.Y < midY + 50)
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_BACK_YES;//start new same level game
                            if (States.soundsOn > 0)
                                sfxButton.Play();
                        }
                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY + 130 && touchPos.Y < midY + 180)
                    {
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_BACK_NO;//quit --- load menu
                            if (States.soundsOn > 0)
                                sfxButton.Play();
                        }
                    }
                    break;//end of end game


                //-------------------select level------chose menu - next  prev
                case States.MENU_LEVEL_CHOSE_WINDOW:
                    // isSelected lets only the first matching tile act. Because of the gaps
                    // between tiles, a touch can match at most one anyway.
                    bool isSelected = false;
                    for (int y = 0; y < row; y++)
                    {
                        for (int x = 0; x < col; x++)
                        {
                            if (touchPos.X > stPosX + ox * x && touchPos.X < stPosX + ox * x + minSizeX && touchPos.Y > stPosY + oy * y && touchPos.Y < stPosY + oy * y + minSizeY && !isSelected)
                                if (keyReleased)
                                {
                                    // This uses the same formula as choseLevelWindow with the offR
                                    // it last drew, so the tapped index is the level shown on
                                    // screen.
                                    int currentIndex = x + 1 + (y + offR) * col - 1;
                                    isSelected = true;
                                    // A tap on a locked tile selects nothing, but it still plays
                                    // the click when sounds are on.
                                    if (isTrial)
                                    {
                                        if (currentIndex == States.ulockedLevelInTrialMode)
                                        {
                                            States.selectedLevel = currentIndex;
                                            States.buttonPressed = States.BUTTON_LEVEL_SELECTED;//start
                                            subAlpha = 0;
                                        }
                                    }
                                    else if (States.unlockedLevels >= currentIndex)
                                    {
                                        States.selectedLevel = currentIndex;
                                        States.buttonPressed = States.BUTTON_LEVEL_SELECTED;//start
                                        subAlpha = 0;
                                    }
                                    if (States.soundsOn > 0)
                                        sfxButton.Play();
                                }
                        }
                    }
                    // The page buttons share one band, and the X range decides which was hit. Page
                    // 0 has next at midX ± 100. Page 1 has prev from midX - 200 to midX - 50 and
                    // next from midX to midX + 150. Page 2 has prev at midX ± 100. Each change
                    // resets subAlpha so the new page fades in.
                    if (touchPos.Y > midY + 130 && touchPos.Y < midY + 180)
                    {
                        if (keyReleased)
                        {
                            switch (subChoseWindow)
                            {
                                //--------first page
                                case 0:
                                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100)
                                    {
                                        subAlpha = 0;
                                        subChoseWindow = 1;
                                        if (States.soundsOn > 0)
                                            sfxButton.Play();
                                    }
                                    break;
                                //--intermediate page
                                case 1:
                                    if (touchPos.X > midX - 100 - 100 && touchPos.X < midX - 50)//for prev
                                    {
                                        subAlpha = 0;
                                        subChoseWindow = 0;
                                        if (States.soundsOn > 0)
                                            sfxButton.Play();
                                    }
                                    else if (touchPos.X > midX - 100 + 100 && touchPos.X < midX + 150)//for next
                                    {
                                        subAlpha = 0;
                                        subChoseWindow = 2;
                                        if (States.soundsOn > 0)
                                            sfxButton.Play();
                                    }
                                    break;
                                //-------last page
                                case 2:
                                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100)
                                    {
                                        subChoseWindow = 1;//return back
                                        subAlpha = 0;
                                        if (States.soundsOn > 0)
                                            sfxButton.Play();
                                    }
                                    break;

                            }
                        }
                    }
                    // This runs on every update of this screen. From 0 it reaches 255 after 17
                    // steps of 15, and since 255 is a multiple of 15 it stops exactly there,
                    // within the byte range the tile colour takes.
                    if (subAlpha < 255)
                        subAlpha += 15;
                    break;//end of select level

                //------------------loading from main to select level
                case States.MENU_LOADING_WINDOW:
                    // There is no touch handling here. Once the content thread reports loaded, it
                    // posts BUTTON_LEVEL_SELECTED on every update for as long as the flag stays
                    // set and the menu stays in this state.
                    if (States.contentThreadLoaded)
                        States.buttonPressed = States.BUTTON_LEVEL_SELECTED;
                    break;


                //------------------level finished menu
                case States.MENU_OPEN_LEVEL_WINDOW:
                    // The go box is tested only while more levels remain, matching
                    // levelFinishedWindow, which hides the go label otherwise.
                    if (States.unlockedLevels < States.numLevels)
                    {
                        if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY && touchPos.Y < midY + 50)
                            if (keyReleased)
                            {
                                States.buttonPressed = States.BUTTON_OPEN_LEVEL_NEXT;
                                if (States.soundsOn > 0)
                                    sfxButton.Play();
                            }
                    }
                    // Back returns straight to level select by setting menuState and appState
                    // here, and it clears buttonPressed.
                    if (touchPos.X > midX - 100 && touchPos.X < midX + 100 && touchPos.Y > midY + 130 && touchPos.Y < midY + 180)
                    {
                        if (keyReleased)
                        {
                            States.buttonPressed = States.BUTTON_NO_PRESSED;
                            States.menuState = States.MENU_LEVEL_CHOSE_WINDOW;
                            States.appState = States.APP_STATE_IN_MENU;
                            if (States.soundsOn > 0)
                                sfxButton.Play();
                        }
                    }
                    break;//level finished

                #endregion

                // Any other menuState takes no input in this method.
                default:
                    break;

            }


        }
    }
}
