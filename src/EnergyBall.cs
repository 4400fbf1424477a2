/*
 * Drives a textured square that rides along the tunnel ring from outer angle 125 to 191 and can be
 * caught by the player. Start seeds the ball's place round the tube and marks it active. Update
 * advances the outer angle by speed each frame, asks TunnelGeometry.getPosOnTorus for the point
 * and builds a world matrix relative to the player. DrawEnergy renders it with alpha blending
 * through the base class's Draw2. checkCollision can only report a hit inside a one-degree window
 * of the outer angle, and both a hit and passing stopAngle return the ball to idle.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace Descent
{
    class EnergyBall : VBO
    {

        /// <summary>
        /// The ball travels over outer angles 125 to 191 degrees; Start sets it to 125 plus any
        /// offset, and Update retires it once it passes 191.
        /// </summary>
        const float stopAngle = 191;
        const float startAngle = 125;
        private float angleOuter = startAngle;
        private float angleInner;
        public bool inUse;

        BasicEffect basicEffect;
        Matrix transform;
        /// <summary>
        /// Seed 10 until Start replaces the generator with one seeded by the caller, so a given
        /// seed always yields the same inner angle.
        /// </summary>
        Random random = new Random(10);
        private Vector3 pos = new Vector3();
        private Vector3 fogColor = new Vector3(1.0f, 1.0f, 1.0f);

        public EnergyBall(GraphicsDevice device)
        {
            float distance = 1.0f;

             //bottom
             AddVertex(new Vector3(-distance, distance, 0.0f), new Vector3(0, 0, 1), new Vector2(0, 0));
             AddVertex(new Vector3(distance, distance, 0.0f), new Vector3(0, 0, -1), new Vector2(1, 0));
             AddVertex(new Vector3(distance, -distance, 0.0f), new Vector3(0, 0, 1), new Vector2(1, 1));
             AddVertex(new Vector3(-distance, -distance, 0.0f), new Vector3(0, 0, -1), new Vector2(0, 1));
             // Two triangles, 2-0-1 and 2-3-0, cover a 2-by-2 square, so Update's sx and sy give
             // it a size of 2·sx by 2·sy.
             AddIndex(2);
             AddIndex(0);
             AddIndex(1);
             AddIndex(2);
             AddIndex(3);
             AddIndex(0);

            InitializePrimitive(device);

            basicEffect = new BasicEffect(device);
            // These fog settings have no effect on drawing, since DrawEnergy switches fog off.
            basicEffect.FogColor = new Vector3(1.0f, 0.0f, 0.0f);
            basicEffect.FogStart = 100.0f;
            basicEffect.FogEnd = 290.0f;


        }


        public void reset()
        {
            this.inUse = false;
            this.angleOuter = startAngle;
        }

        public void DrawEnergy(Matrix view, Matrix proj, Texture2D texture, Color color, float alpha)
        {
            if (this.inUse == true)
            {

                basicEffect.World =  transform;
                basicEffect.View = view;
                basicEffect.Projection = proj;
                basicEffect.DiffuseColor = color.ToVector3();
                basicEffect.Alpha = alpha;
                basicEffect.Texture = texture;
                basicEffect.TextureEnabled = true;
                basicEffect.FogEnabled = false;
                basicEffect.PreferPerPixelLighting = false;
                basicEffect.LightingEnabled = false;

                GraphicsDevice device = basicEffect.GraphicsDevice;
                // Alpha blending stays set on the device after this call; VBO's Draw with view and
                // projection sets it back to opaque.
                device.BlendState = BlendState.AlphaBlend;     
                this.Draw2(basicEffect);

            }
        }

        public void Start(int seed)
        {
            random = new Random(seed);
            // Next(36) gives 0 to 35, so the inner angle is one of -10, 0, 10 … 340; a draw of 0
            // gives -10.
            this.angleInner = (random.Next(36)-1) * 10;

            this.inUse = true;
            this.angleOuter = startAngle;

        }

        public void Start(int seed, float outerAngleOffset)
        {
            random = new Random(seed);
            this.angleInner = (random.Next(36) - 1) * 10;

            this.inUse = true;
            this.angleOuter = startAngle + outerAngleOffset;

        }

        public void Update(TunnelGeometry tunnel, float speed, float curvedAngle, Vector3 playerPos, float playerAngle, float sx, float sy, float yOffset)
        {

            if (this.inUse)
            {
                this.angleOuter += speed;
                // Once past 191 the ball goes idle, yet the position and matrix below are still
                // worked out this frame, from angle 125.
                if (this.angleOuter > stopAngle)
                {
                    this.inUse = false;
                    this.angleOuter = startAngle;

                }

       
                // Offset 2.5 pulls the point towards the tube's centre line: the radius becomes
                // (thickness - 2.5) / 2.
                this.pos = tunnel.getPosOnTorus(MathHelper.ToRadians(this.angleOuter), MathHelper.ToRadians(curvedAngle + angleInner), 2.5f);

                float alpha = 0.0f;
                // Row-vector order, applied left to right: size, a zero X rotation, a lift of
                // yOffset, a turn of -angleInner about Z, the move to the ball's place relative to
                // the player, then the player's roll.
                this.transform =
                        Matrix.CreateScale(sx, sy, 1.0f) *
                        Matrix.CreateRotationX(alpha) *
                        Matrix.CreateTranslation(0.0f, yOffset, 0.0f) *

                        Matrix.CreateRotationZ(MathHelper.ToRadians(-angleInner)) *
                        Matrix.CreateTranslation(pos.X - playerPos.X, pos.Y - playerPos.Y, pos.Z - playerPos.Z) *
                        Matrix.CreateRotationZ(MathHelper.ToRadians(playerAngle));

            }


        }


        public bool checkCollision(float playersInnerAnge, float r)
        {
              // Only a frame whose outer angle falls strictly between 179 and 180 can score; with
              // speed above one degree a frame the ball can step over it, as 178.5 plus 1.6 gives
              // 180.1.
              if (this.angleOuter > 179 && this.angleOuter < 180 )
              {
               // Angles are compared round the ring, so an inner angle of -10 and a player angle
               // of 350 match.
               float diff = Math.Abs(playersInnerAnge - this.angleInner) % 360;
               // With r = 30, a player at 5 and a ball at 340 give diff 335, which is at least
               // 330, so it counts as a hit.
               if (diff <= r || diff >= 360 - r)
               {
                   this.inUse = false;
                   this.angleOuter = startAngle;
                   return true;
               }
               else
                   return false;
              }
              else
                  return false;

        }


    }
}
