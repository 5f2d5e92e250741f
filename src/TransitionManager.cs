/*
 * Draws a screen transition that splits the view into a grid of tiles, each flipping about its
 * horizontal axis at its own random moment to swap one texture for another. Initialize must run
 * before Render: it fills the per-tile random start times that Render reads, and also builds a
 * grid mesh into vertex and index buffers on the shared graphics device. Render takes a progress
 * value and draws every tile as its own four-vertex strip through the shared game renderer,
 * showing the first texture until the tile passes edge-on and the second texture after.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;

using SkinnedModel;


namespace Fitba
{
    public class TransitionManager
    {
        /// <summary>
        /// Tile counts across and down; Initialize and Render cast these to int, so they should
        /// hold whole numbers.
        /// </summary>
        public Vector2 WorldDims=new Vector2(32,32);

        VertexDeclaration worldVertexDeclaration;
        VertexPositionTexture[] worldVertices;
        VertexBuffer vertexBuffer;

        short[] worldIndices;
        IndexBuffer indexBuffer;

        /// <summary>
        /// One value in [0,1) per tile, indexed y + x * WorldDims.Y, which sets when that tile
        /// starts flipping.
        /// </summary>
        float[] RandOffsets;

        public void Initialize()
        {
            Random r=new Random();

            // Sized from WorldDims when Initialize runs, so changing WorldDims afterwards without
            // calling Initialize again would index past this array in Render.
            RandOffsets = new float[(int)(WorldDims.X * WorldDims.Y)];

            for (int i = 0; i < WorldDims.X * WorldDims.Y;i++ )
            {
                RandOffsets[i] = (float)r.NextDouble();
            }

            worldVertexDeclaration = VertexPositionTexture.VertexDeclaration;
            // A grid of N cells needs N+1 vertices per side: 33 * 33 = 1089 for the default 32 *
            // 32.
            worldVertices = new VertexPositionTexture[(int)((WorldDims.X + 1) * (WorldDims.Y + 1))];

            for (int x = 0; x < (int)WorldDims.X + 1; x++)
            {
                for (int y = 0; y < (int)WorldDims.Y + 1; y++)
                {
                    // Positions span [-0.5, 0.5] centred on the origin, while texture coordinates
                    // span [0, 1] over the same grid.
                    worldVertices[x * ((int)WorldDims.Y + 1) + y] =
                        new VertexPositionTexture(
                            new Vector3((x / WorldDims.X)-0.5f, 
                                        (y / WorldDims.Y)-0.5f, 
                                        0),
                                        new Vector2(x / WorldDims.X, 
                                                    y / WorldDims.Y));
                }
            }

            // Six indices per cell form two triangles; with vertex index x * (Y + 1) + y, cell
            // (0,0) gives 0, 1, 34 and 34, 33, 0.
            worldIndices = new short[(int)WorldDims.X *
                                (int)WorldDims.Y * 6];
            for (int x = 0; x < (int)WorldDims.X; x++)
            {
                for (int y = 0; y < (int)WorldDims.Y; y++)
                {
                    worldIndices[x * (int)WorldDims.Y * 6 + 6 * y] =
                        (short)(x * ((int)WorldDims.Y + 1) + y);
                    worldIndices[x * (int)WorldDims.Y * 6 + 6 * y + 1] =
                        (short)(x * ((int)WorldDims.Y + 1) + y + 1);
                    worldIndices[x * (int)WorldDims.Y * 6 + 6 * y + 2] =
                        (short)((x + 1) * ((int)WorldDims.Y + 1) + y + 1);
                    worldIndices[x * (int)WorldDims.Y * 6 + 6 * y + 3] =
                        (short)((x + 1) * ((int)WorldDims.Y + 1) + y + 1);
                    worldIndices[x * (int)WorldDims.Y * 6 + 6 * y + 4] =
                        (short)((x + 1) * ((int)WorldDims.Y + 1) + y);
                    worldIndices[x * (int)WorldDims.Y * 6 + 6 * y + 5] =
                        (short)(x * ((int)WorldDims.Y + 1) + y);
                }
            }

            // Indices are 16-bit, so the vertex count must stay at or below 32767 for the short
            // casts above to hold.
            vertexBuffer = new VertexBuffer(Game.graphics.GraphicsDevice, typeof(VertexPositionTexture),
                worldVertices.Length,
                BufferUsage.WriteOnly);
            vertexBuffer.SetData<VertexPositionTexture>(worldVertices);

            indexBuffer = new IndexBuffer(Game.graphics.GraphicsDevice, IndexElementSize.SixteenBits, worldIndices.Length, BufferUsage.WriteOnly);
            indexBuffer.SetData<short>(worldIndices);
        }
      
        public void Update()
        {

        }
        public void LoadContent()
        {
        }
        /// <summary>
        /// progress runs the transition; the border proportions widen the texture area each tile
        /// samples beyond [0,1] so the image overhangs the grid edges by half the border on each
        /// side.
        /// </summary>
        public void Render(Texture2D Tex,Texture2D Tex2,GameTime gameTime,float progress,float borderwidthprop,float borderheightprop)
        {
            Game.GameRenderer.SetParallelTransform();

            VertexPositionTexture[] vertices=new VertexPositionTexture[4];            

            Matrix mat = Matrix.Identity;

            for (int x = 0; x < WorldDims.X; x++)
            {
                for (int y = 0; y < WorldDims.Y; y++)
                {
                    float rx;
                    
                    rx=(float)(progress*5 * Math.PI);
                    // Start times fall in [0, 0.8) and each flip lasts 0.2, so every tile is fully
                    // turned once progress reaches 1. With offset 0.5, flipStart is 0.4 and
                    // progress 0.5 gives rx = π/2.
                    float flipStart = RandOffsets[y + x * (int)WorldDims.Y]*0.8f;
                    if (progress > flipStart)
                    {
                        if (progress > flipStart + 0.2f)
                        {
                            rx = (float)Math.PI;
                        }
                        else
                        {
                            float flipAmount = (progress - flipStart) / 0.2f;
                            rx = (float)(flipAmount * Math.PI);
                        }
                    }
                    else
                    {
                        rx = 0;
                    }

                    // Clamping keeps the angle in [0, π] so the face test below sees only one
                    // half-turn.
                    if (rx < 0) rx = 0;
                    if(rx>(float)Math.PI)
                        rx=(float)Math.PI;
                    mat = Matrix.CreateRotationX(rx);

                    // With borderwidthprop 0.1, u runs from -0.05 at y = 0 to 1.05 at y = 32,
                    // spreading the texture plus its border across all tiles.
                    Vector2[] uv_border = new Vector2[]{
                                                new Vector2((y) * (1+borderwidthprop)/WorldDims.X-borderwidthprop*0.5f
                                                    ,  (x) * (borderheightprop + 1)/WorldDims.Y - borderheightprop*0.5f),
                                                new Vector2((y + 1) *  (1 + borderwidthprop) / WorldDims.X - borderwidthprop * 0.5f,
                                                    x * (borderheightprop + 1) / WorldDims.Y - borderheightprop * 0.5f),
                                                new Vector2((y) * (1 + borderwidthprop) / WorldDims.X- borderwidthprop * 0.5f,
                                                    (x+1) * (borderheightprop + 1)/WorldDims.Y - borderheightprop * 0.5f),
                                                new Vector2((y + 1) *  (1 + borderwidthprop)/WorldDims.X - borderwidthprop * 0.5f,
                                                    (x + 1) *  (borderheightprop + 1)/WorldDims.Y - borderheightprop * 0.5f)
                                    };

                    // Moves the tile centre into [-1, 1]; for y = 0 and 32 tiles this is 1/32 - 1
                    // = -0.96875, and the quad's half-size of 1/32 makes neighbouring tiles meet
                    // exactly.
                    mat.M41 = 2f*(y+0.5f) / WorldDims.X - 1;
                    mat.M42 = 2f * (x + 0.5f) / WorldDims.Y - 1f;
                    // Past a quarter turn the tile shows its back, so the second texture is drawn;
                    // at exactly π/2 the first is still used.
                    if (rx >(Math.PI/2))
                    {
                        // Vertices 1 and 2 swap places so the strip keeps the same on-screen
                        // winding after the rotation, and the V coordinates swap so the second
                        // texture is not drawn upside down.
                        vertices[0] = new VertexPositionTexture(new Vector3(-1f/WorldDims.X, -1f/WorldDims.Y, 0), uv_border[2]);
                        vertices[2] = new VertexPositionTexture(new Vector3(1f/WorldDims.X,  -1f/WorldDims.Y, 0), uv_border[3]);
                        vertices[1] = new VertexPositionTexture(new Vector3(-1f/WorldDims.X, 1f/WorldDims.Y, 0), uv_border[0]);
                        vertices[3] = new VertexPositionTexture(new Vector3(1f/WorldDims.X, 1f /WorldDims.Y, 0), uv_border[1]);
                       
                        Game.GameRenderer.RenderUserPrims(mat, Tex2,PrimitiveType.TriangleStrip, vertices, 2, Game.GameRenderer.BasicNoZ);
                    }
                    else
                    {
                        vertices[0] = new VertexPositionTexture(new Vector3(-1f/WorldDims.X, -1f/WorldDims.Y, 0), uv_border[0]);
                        vertices[1] = new VertexPositionTexture(new Vector3(  1f/WorldDims.X, -1f/WorldDims.Y, 0), uv_border[1]);
                        vertices[2] = new VertexPositionTexture(new Vector3( -1f/WorldDims.X,  1f/WorldDims.Y, 0), uv_border[2]);
                        vertices[3] = new VertexPositionTexture(new Vector3( 1f/WorldDims.X,  1f/WorldDims.Y, 0), uv_border[3]);

                        Game.GameRenderer.RenderUserPrims(mat, Tex,PrimitiveType.TriangleStrip, vertices, 2, Game.GameRenderer.BasicNoZ);
                    }
                }
            }


            // Paired with SetParallelTransform at the start of Render, bracketing all the tile
            // draws.
            Game.GameRenderer.UpdateTransform();
        }
    }
}
