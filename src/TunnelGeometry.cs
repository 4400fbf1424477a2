/*
 * Builds a tube bent round a ring as one indexed triangle mesh, and places points on that tube for
 * other objects. The constructor lays down 63 rings of 11 vertices each and stitches neighbouring
 * rings into quads. updateTorus sets the per-frame matrices, keeping the part without the player
 * terms in transformPart1. getPosOnTorus reuses transformPart1, so it must follow updateTorus in a
 * frame, and its callers apply the player translation and roll themselves, as EnergyBall and
 * Obstacles do.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace Descent
{
    public class TunnelGeometry : VBO
    {
        /// <summary>
        /// U and V scale the texture coordinates; tx and ty offset them and are still zero when the
        /// constructor writes the vertices.
        /// </summary>
        float U = 1.0f;
        float V = 1.0f;
        float tx;
        float ty;
        int slice = 16;
        public float diameter;
        int s2 = 16;
        int inSlice = 16;
        int iStart = 4;
        int iStop = 16;
        int ti = 5;
        float thickness;
        Matrix transform;
        Matrix transformPart1;


        public TunnelGeometry(GraphicsDevice graphicsDevice, float diameter, float thickness)
        {
            // These override the field initialisers: 10 vertices round the tube, and s2 = 10·5 + 1
            // + 12 = 63 rings.
            slice = 10;
            inSlice = slice;

            s2 = slice * 5 + 1 + 12;
            iStop = s2;
            iStart = 0;
           
            this.diameter = diameter;
            this.thickness = thickness;
            if (slice < 3)
            {
                throw new ArgumentOutOfRangeException("slice");
            }

            Vector2 tx1 = Vector2.Zero;
            Vector3 normalPreviousFirstInner = new Vector3(); 
            Vector3 positionPreviousFirstInner = new Vector3();
   
            for (int i = iStart; i < iStop; i++)
            {
               
                // Each ring turns a further 2π / (slice · ti) = 2π/50 radians, 7.2 degrees, about
                // Y, starting at π + 0.2; 63 rings span 62 steps, 446.4 degrees, so the mesh laps
                // itself.
                var th = (-(i * MathHelper.TwoPi / slice / ti) + MathHelper.Pi + 0.2f);
                // Translate by half the diameter, then rotate about Y: the ring's centre lies on a
                // circle of radius diameter / 2 in the XZ plane.
                transform = Matrix.CreateTranslation(diameter / 2, 0.0f, 0.0f) *
                                    Matrix.CreateRotationY(th);
               
                for (int j = 0; j < inSlice; j++)
                {

                    float ang2 = j * MathHelper.TwoPi / inSlice;
                    var ax = (float)Math.Cos(ang2);
                    var ay = (float)Math.Sin(ang2);

                    Vector3 normal1 = new Vector3(ax, ay, 0.0f);
                    // Each vertex sits at radius thickness / 2 round the ring centre, in the XY
                    // plane before the transform.
                    Vector3 position1 = normal1 * thickness / 2;

                    position1 = Vector3.Transform(position1, transform);
                    normal1 = Vector3.TransformNormal(normal1, transform);

                    tx1 = new Vector2(U * j / inSlice + tx, V * i / slice + ty);
                    if (j == 0)
                    {
                        // Kept for the seam vertex that closes this ring, which gets the first
                        // vertex's position and negated normal.
                        positionPreviousFirstInner = position1;
                        normalPreviousFirstInner = normal1;
                    }

                    // The normal is negated so it points into the tube.
                    AddVertex(position1, -normal1, tx1);
                    if (j == inSlice - 1)
                    {
                        // The seam vertex repeats the first position with u = 1 + tx, so the
                        // texture runs 0 to 1 round the ring; each ring thus holds slice + 1 = 11
                        // vertices, the stride used by the indices below.
                        tx1 = new Vector2(U * 1 + tx, V * i / slice + ty);
                        AddVertex(positionPreviousFirstInner, -normalPreviousFirstInner, tx1);
                    }
                }
            }

            int previousInnerI = 0;
            int currentI = 0;
            // Ring i is joined to ring i + 1 for i up to 61; currentI never wraps, since (i + 1) %
            // 63 reaches at most 62.
            for (int i = iStart; i < iStop-1; i++)
            {   

                for (int j = 0; j < inSlice-1; j++)
                {
                   
                    currentI = (i + 1) % (s2);
                    // a is just j + 1 here, as j stops at 8 and the modulus is 11.
                    int a = (j + 1) % (inSlice + 1);

                    AddIndex((i) * (slice + 1) + j);
                    AddIndex((i) * (slice + 1) + a);
                    AddIndex((currentI) * (slice + 1) + j);

                    AddIndex((i) * (slice + 1) + a);
                    AddIndex((currentI) * (slice + 1) + a);
                    AddIndex((currentI) * (slice + 1) + j);

                    previousInnerI = j;

                    // On the last regular column, j = 8, the quad between column 9 and seam vertex
                    // 10 is added with the same winding: 10 quads, 20 triangles, per ring pair, so
                    // 62 pairs give 1240 triangles, 3720 indices, over 693 vertices.
                    if (j == inSlice-2)
                    {
                        AddIndex((i) * (slice + 1) + previousInnerI+1);
                        AddIndex((i) * (slice + 1) + previousInnerI+2);
                        AddIndex((currentI) * (slice + 1) + previousInnerI+1);

                        AddIndex((currentI) * (slice + 1) + previousInnerI+1);
                        AddIndex((i) * (slice + 1) + previousInnerI+2);
                        AddIndex((currentI) * (slice + 1) + previousInnerI+2);

                    }
                }

            }

            InitializePrimitive(graphicsDevice);
        
        }

        public Matrix getTP1()
        {
            return transformPart1;
           
        }



        public void updateTorus(float diameter, float thickness, float texTransX, float texTransY, float rotAngle, Matrix scale, Vector3 playerPos, float playerAngle, float incAng)
        {
            this.ty = texTransY;
            // The u offset follows the ring rotation: rotAngle 90 gives tx = texTransX - 0.25.
            this.tx = - U * rotAngle / 360 + texTransX;

            this.diameter = diameter;
            this.thickness = thickness;

            // Scale, a quarter turn about Z, a lift of half the diameter, then the rotAngle turn;
            // incAng and the player terms are left out.
            this.transformPart1 = scale *




                Matrix.CreateRotationZ(MathHelper.ToRadians(90)) *
                Matrix.CreateTranslation(0.0f, diameter / 2, 0.0f) *
                Matrix.CreateRotationZ(MathHelper.ToRadians(rotAngle));

            // The drawn matrix adds the incAng turn first and the player's translation and roll
            // last, then hands it to the base class for Draw.
            this.transform = 

            Matrix.CreateRotationY(MathHelper.ToRadians(incAng)) *
            transformPart1 *
            Matrix.CreateTranslation(-playerPos.X, -playerPos.Y, -playerPos.Z) * 
            Matrix.CreateRotationZ(MathHelper.ToRadians(playerAngle)); 

            this.setTransformMatrix(this.transform);
        

        }
        /// <summary>
        /// Scratch fields reused by getPosOnTorus on every call; the position is returned by value.
        /// </summary>
        Vector3 normal1 = new Vector3();
        Vector3 position1 = new Vector3();
        public Vector3 getPosOnTorus(float outerAngle, float innerAngle, float offset1)
        {

            // This overwrites the transform field, but setTransformMatrix has already copied the
            // drawing matrix to the base class, so rendering is unaffected. Angles arrive in
            // radians; before any updateTorus, transformPart1 is default(Matrix) and every point
            // comes out at the origin.
            this.transform = Matrix.CreateTranslation(diameter / 2, 0.0f, 0.0f) *
                                      Matrix.CreateRotationY(outerAngle) * transformPart1;

            normal1.X = (float) Math.Cos(innerAngle);
            normal1.Y = (float) Math.Sin(innerAngle);

            normal1.Z = 0.0f;
            // offset1 shrinks the circle: thickness 10 and offset 2.5 give radius 3.75.
            position1 = normal1 * (thickness - offset1) / 2;

            position1 = Vector3.Transform(position1, transform);
            return position1;
        

    
        
        }


    }


}
