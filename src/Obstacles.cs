/*
 * Moves one obstacle model along the tunnel ring the same way as the energy balls. Start places it
 * at an inner angle round the tube and an outer angle of 125 plus any offset; Update advances the
 * outer angle and rebuilds its world matrix relative to the player; Draw renders the chosen model
 * from the lists the caller supplies. Passing outer angle 191 or a hit in checkCollision calls
 * reset, which also clears the model number and texture id. The texture id is latched by the first
 * Start after a reset.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;


namespace Descent
{
    public class Obstacles
    {
        const float stopAngle = 191;
        const float startAngle = 125;
        private float angleOuter = startAngle;
        private float angleInner;
        private bool inUse;
        Random random = new Random(10);
        private Vector3 pos = new Vector3(200,-200,200);
        Matrix obstTransform;
        /// <summary>
        /// Index into both the model list and the bone-transform list passed to Draw.
        /// </summary>
        private int modelNum;
        private float oneScaleX = 0.9f;
        private float oneScaleZ = 0.9f;
        /// <summary>
        /// -1 means no texture chosen yet; Start only takes its texid argument while this holds -1.
        /// </summary>
        private int TexId = -1;


        public Obstacles()
        {
            // The default generator has seed 10, so every new obstacle starts with the same inner
            // angle until Start sets one.
            angleInner = random.Next(360);
        }

        public void reset()
        {
            this.inUse = false;
            this.angleOuter = startAngle;
            this.modelNum = 0;
            this.TexId = -1;

        }

        public bool isInUse()
        {
            return this.inUse;
        }
        public void setUse(bool use)
        {
            this.inUse = false;
        }

        public int getTexId()
        {
            return this.TexId;
        }

        public void Start(int seed, int mn, float sX, float sZ, int texid)
        {
            // A texid given while an earlier one is still held is ignored until reset puts -1
            // back.
            if (TexId == -1)
                this.TexId = texid;
 
            random = new Random(seed);
            // Same range as the energy ball: -10 to 340 in steps of 10.
            this.angleInner = (random.Next(36) - 1) * 10;

            this.inUse = true;
            this.angleOuter = startAngle;
            this.modelNum = mn;
            this.oneScaleX = sX;
            this.oneScaleZ = sZ;

        }


        /// <summary>
        /// Takes the inner angle as given, in degrees, instead of drawing one from a seed.
        /// </summary>
        public void Start(float innerAngle, float outerAngleOffset, int mn, float sX, float sZ, int texid)
        {
            if (TexId == -1)
                this.TexId = texid;

            this.angleInner = innerAngle;

            this.inUse = true;
            this.angleOuter = startAngle + outerAngleOffset;
            this.modelNum = mn;
            this.oneScaleX = sX;
            this.oneScaleZ = sZ;

        }

        public float getInnerAngle()
        {
            return this.angleInner;
        }

        public void Update(TunnelGeometry tunnel, float speed, float curvedAngle, float scaleY, Vector3 playerPos, float playerAngle)
        {

            if (this.inUse)
            {
                this.angleOuter += speed;
                if (this.angleOuter > stopAngle)
                {
                    // reset also sets modelNum to 0 and TexId to -1, so the matrix below is built
                    // for an obstacle that is already idle.
                    this.reset();
                }

       
                // Offset 0 keeps the point on the tube wall itself, at radius thickness / 2.
                this.pos = tunnel.getPosOnTorus(MathHelper.ToRadians(this.angleOuter), MathHelper.ToRadians(curvedAngle + angleInner), 0);

                // Same order as the energy ball's matrix without the lift: scale, turn by
                // -angleInner about Z, move relative to the player, then the player's roll.
                this.obstTransform =
                        Matrix.CreateScale(oneScaleX, scaleY, oneScaleZ) *

                        Matrix.CreateRotationZ(MathHelper.ToRadians(-angleInner)) *
                        Matrix.CreateTranslation(-playerPos.X + pos.X, -playerPos.Y + pos.Y, -playerPos.Z + pos.Z) *
                        Matrix.CreateRotationZ(MathHelper.ToRadians(playerAngle));

            }


        }
 

        public void Draw(List<Model> model, List<Matrix[]> boneTransforms, BasicEffect obstaclesEffect, float alpha)
        {
            
            if (this.inUse)
            {
                // Setting the root transform before CopyAbsoluteBoneTransformsTo makes every bone
                // matrix include the obstacle's placement; the array for modelNum must hold at
                // least as many entries as that model has bones.
                model[modelNum].Root.Transform = this.obstTransform;
                model[modelNum].CopyAbsoluteBoneTransformsTo(boneTransforms[modelNum]);

                foreach (ModelMesh mesh in model[modelNum].Meshes)
                {
                    // The foreach casts each mesh effect to BasicEffect, so a model loaded with
                    // another effect type throws InvalidCastException here.
                    foreach (BasicEffect basicEffect in mesh.Effects)
                    {
                        // View, projection, fog and texture all come from the shared
                        // obstaclesEffect, so the caller sets those once and every obstacle picks
                        // them up.
                        basicEffect.World = boneTransforms[modelNum][mesh.ParentBone.Index];
                        basicEffect.View = obstaclesEffect.View;
                        basicEffect.Projection = obstaclesEffect.Projection;
                        basicEffect.EnableDefaultLighting();
                        basicEffect.Alpha = alpha;
                        basicEffect.FogEnabled = true;
                        basicEffect.FogStart = obstaclesEffect.FogStart;
                        basicEffect.FogEnd = obstaclesEffect.FogEnd;
                        basicEffect.FogColor = obstaclesEffect.FogColor;
                        basicEffect.TextureEnabled = true;
                        basicEffect.Texture = obstaclesEffect.Texture;
                    }
                    mesh.Draw();
                }

            }
            
        }

        public bool checkCollision(float playersInnerAnge, float r)
        {
                // Same one-degree window and wrap-round comparison as the energy ball; a hit
                // resets the obstacle, so it cannot score twice.
                if (this.angleOuter > 179 && this.angleOuter < 180)
                {
                    // The angles are compared round the ring, so -10 meets 350.
                    float diff = Math.Abs(playersInnerAnge - this.angleInner) % 360;
                    if (diff <= r || diff >= 360 - r)
                    {
                        this.reset();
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
