/*
 * Collects vertices and 16-bit indices in lists, copies them into GPU buffers once in
 * InitializePrimitive, and draws them in two ways. Draw2 sends the current lists straight from
 * memory on each call, which EnergyBall uses. The Draw overloads use the GPU buffers and draw only
 * a window of the index buffer chosen from incAng, which TunnelGeometry relies on. Subclasses must
 * finish their AddVertex and AddIndex calls before InitializePrimitive, since later additions
 * reach only Draw2.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
namespace Descent
{
    public abstract class VBO : IDisposable
    {
        public List<VertexPositionNormalTexture> vertices = new List<VertexPositionNormalTexture>();
        List<short> indices = new List<short>();
        VertexBuffer vertexBuffer;
        IndexBuffer indexBuffer;
        BasicEffect basicEffect;
        Matrix transform;

        protected void AddVertex(Vector3 position, Vector3 normal, Vector2 texture)
        {
            vertices.Add(new VertexPositionNormalTexture(position, normal, texture));
        }

        protected void AddIndex(int index)
        {
            // Indices up to 65535 are accepted; the short cast keeps their 16-bit pattern, which
            // the ushort-typed index buffer reads back unchanged.
            if (index > ushort.MaxValue)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            indices.Add((short)index);
        }

        /// <summary>
        /// The count is the index the next AddVertex will receive.
        /// </summary>
        protected int CurrentVertex
        {
            get { return vertices.Count; }
        }

        protected void InitializePrimitive(GraphicsDevice graphicsDevice)
        {
            // Buffer sizes are fixed here to the list counts at this moment.
            vertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionNormalTexture), vertices.Count, BufferUsage.None);
            vertexBuffer.SetData<VertexPositionNormalTexture>(vertices.ToArray());

            indexBuffer = new IndexBuffer(graphicsDevice, typeof(ushort), indices.Count, BufferUsage.None);
            indexBuffer.SetData<short>(indices.ToArray());
            
            // This effect is used by the Draw overload that takes view and projection; fog is
            // black, starting at 100 and full at 290.
            basicEffect = new BasicEffect(graphicsDevice);
            
            basicEffect.PreferPerPixelLighting = false;
            basicEffect.FogEnabled = true;
            basicEffect.FogColor = new Vector3(0.0f, 0.0f, 0.0f);
            basicEffect.FogStart = 100.0f;
            basicEffect.FogEnd = 290.0f;
           
        
        }


        public void setTransformMatrix(Matrix matrix)
        {
            transform = matrix;
        }

        public void fillVBOwithVertices()
        {
            // Re-uploads the vertex list into the buffer created earlier; the index buffer is not
            // touched.
            vertexBuffer.SetData<VertexPositionNormalTexture>(vertices.ToArray());
        }


        public void emptyVertexList()
        {
            vertices.Clear();
        }


        #region IDisposable Members

        ~VBO()
        {
            // With disposing false nothing is released; the finalizer leaves the buffers and
            // effect alone.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (vertexBuffer != null)
                {
                    vertexBuffer.Dispose();
                }
                if (indexBuffer != null)
                {
                    indexBuffer.Dispose();
                }
                if (basicEffect != null)
                {
                    basicEffect.Dispose();
                }
            }
        }

        #endregion

        public void Draw2(Effect effect)
        {
            GraphicsDevice device = effect.GraphicsDevice;
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                // Every three indices make one triangle.
                int numPrimitives = indices.Count / 3;

                // The lists are copied to new arrays on each pass.
                device.DrawUserIndexedPrimitives<VertexPositionNormalTexture>(PrimitiveType.TriangleList, vertices.ToArray(), 0, vertices.Count, indices.ToArray(), 0, numPrimitives);

            }
        }

        public void Draw(Effect effect, float incAng)
        {
            GraphicsDevice device = effect.GraphicsDevice;
            device.SetVertexBuffer(vertexBuffer);
            device.Indices = indexBuffer;
   
            int numPrimitives = indices.Count / 3;

            int ind = 0;
            int vertS = 0;
            // incAng picks where drawing starts: incAng 10 gives (10 + 1) · 8.3 = 91.3, cut to 91,
            // then lowered to 90 so the start falls on a triangle boundary, triangle 30; incAng -1
            // starts at 0.
            ind = (int)((incAng+1)*8.3f);
            ind -= ind % 3;
            // Draws 175 triangles starting from the offset, not the full index count, or fewer
            // where the index buffer ends sooner.
            numPrimitives = Math.Min(175, (indices.Count - ind) / 3);

      

            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();

                // Base vertex vertS is 0, so the indices address the vertex buffer directly.
                device.DrawIndexedPrimitives(PrimitiveType.TriangleList, vertS, 0, vertices.Count, ind, numPrimitives);

            }
        }
        public void Draw(Matrix view, Matrix projection, Color color, Texture2D texture, float fogStart, float fogEnd, Vector3 fogColor, float incAng)
        {
          
            basicEffect.World =  transform;
            basicEffect.View = view;
            basicEffect.Projection = projection;
            basicEffect.DiffuseColor = new Vector3(1.0f, 1.0f, 1.0f);
            basicEffect.Alpha = 1.0f;

            basicEffect.Texture = texture;
            basicEffect.TextureEnabled = true;

            basicEffect.FogColor = fogColor;
            basicEffect.FogStart = fogStart;
            basicEffect.FogEnd = fogEnd;

            basicEffect.PreferPerPixelLighting = false;
            basicEffect.LightingEnabled = false;
            basicEffect.AmbientLightColor = new Vector3(0.7f, 0.8f, 0.9f);
            // This second DiffuseColor assignment replaces the first; with lighting off and fog
            // still on from InitializePrimitive, the texture is tinted by it and then fogged.
            basicEffect.DiffuseColor = new Vector3(1.07f, 1.075f, 1.075f);


            GraphicsDevice device = basicEffect.GraphicsDevice;
            // Default depth and opaque blending are set on every call, which undoes the alpha
            // blending EnergyBall.DrawEnergy leaves on the device.
            device.DepthStencilState = DepthStencilState.Default;
            device.BlendState = BlendState.Opaque;   

            this.Draw(basicEffect, incAng);
        }
    }
}
