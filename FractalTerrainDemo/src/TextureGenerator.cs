/*
 * Paints a square texture tile by sampling the terrain's interpolated height at each pixel and
 * blending four material bitmaps by how close that height is to each material's band. The
 * constructor computes the height range first, because load_default_values derives the band bounds
 * from minHeight and maxHeight. generate_texture then maps each tile pixel both to a terrain
 * position and to a pixel of every material bitmap.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Aardvark.GPU.DX9;

using Sharp3D.Math.Core;
using Microsoft.DirectX.Direct3D;
using Microsoft.DirectX;

namespace FractalTerrainDemo
{
    public class TextureGenerator
    {
       private FractalTerrain2 terrain;

       private class TerrainType
        {
            float lowerHeight;
            float upperHeight;
            Bitmap bitmap;
            float range;

            public TerrainType(Bitmap sourceBitmap, float lower, float higher)
            {
                this.lowerHeight = lower;
                this.upperHeight = higher;
                this.bitmap = sourceBitmap;

                this.range = higher - lower;
            }
            

            public C3b getColor(int x, int y)
            {
                Color c = this.bitmap.GetPixel(x, y);
                return new C3b(c.R, c.G, c.B);
            }


            /// <summary>
            /// Weight is 1 at upperHeight and falls linearly to 0 one range away on either side:
            /// with upper 0.2 and range 0.1, height 0.25 gives 1 - 0.05/0.1 = 0.5, and height 0.35
            /// gives 0.
            /// </summary>
            public float getVisibility(float height)
            {
                return Math.Max(1 - Math.Abs(upperHeight - height) / range, 0);
            }
        }

        private int terrainTypeResolution;

        private int tileResolution;
        public int TileResolution
        {
            get { return tileResolution; }
            set { tileResolution = value; }
        }
        /// <summary>
        /// Number of tiles along each side of the terrain; with the default 1 a single tile covers
        /// the whole grid.
        /// </summary>
        private int tileCount;

        private List<TerrainType> terrainTypes = new List<TerrainType>();


        public TextureGenerator(FractalTerrain2 terrain)
        {
            this.terrain = terrain;
            this.terrain.calculate_min_max_height();
            load_default_values();
        }

        public Bitmap generate_texture(int startX, int startY)
        {
            Bitmap bitmap = new Bitmap(tileResolution, tileResolution);
            // length is the grid cells one tile spans and range the cells per pixel: with Size
            // 257, tileCount 1 and tileResolution 512, length is 256 and range 0.5, so each step
            // of startX moves by one whole tile.
            int length = ((terrain.Size-1) / tileCount);
            float range = length / (float) tileResolution;

            float terrainX = startX * tileResolution * range;
            float terrainY = startY * tileResolution * range;

            C3b c0;
            for (int y = 0; y < tileResolution; y++)
            {
                // Reset on each row so every row starts again at the tile's left edge.
                terrainX = startX * tileResolution * range;
                for (int x = 0; x < tileResolution; x++)
                {
                    float height = terrain.get_height(terrainX, terrainY);

                    c0 = new C3b();
                    c0.B = c0.R = c0.G = 0;


                    for (int i = 0; i < this.terrainTypes.Count; i++)
                    {
                        TerrainType t = this.terrainTypes[i];
                        // Material pixels come from the position within the tile, not within the
                        // terrain, so every tile reuses the same material pattern.
                        C3b c = t.getColor(getTerrainIndex(x), getTerrainIndex(y));

                        float visibility = t.getVisibility(height);

                        c0.R += (byte)(visibility * c.R);
                        c0.G += (byte)(visibility * c.G);
                        c0.B += (byte)(visibility * c.B);
                    }

                    bitmap.SetPixel(x, y, Color.FromArgb(c0.R, c0.G, c0.B));

                    terrainX += range;
                }
                System.Console.WriteLine("y: " + y);
                terrainY += range;
            }

            return bitmap;
        }

        private int getTerrainIndex(int index)
        {
            // Scales a tile pixel to a material pixel: with 256 over 512, pixel 511 maps to 255,
            // the last column.
            return (int)(index * ((float)this.terrainTypeResolution / this.tileResolution));
        }

        private void load_default_values()
        {
            terrainTypeResolution = 256;
            tileResolution = 512;
            tileCount = 1;

            String[] filenames = { "FractalTerrainDemo/data/dust.bmp", "FractalTerrainDemo/data/grass.bmp", "FractalTerrainDemo/data/rock.bmp", "FractalTerrainDemo/data/snow.bmp" };



            // The upper bounds of the bands run from minHeight to maxHeight, so the weights of
            // neighbouring bands add up to one at every height of the terrain.
            // Four equal bands: with heights from 0.1 to 0.4 each band is 0.1 high.
            float rangeHeights = (terrain.maxHeight - terrain.minHeight) / (filenames.Length - 1);

            // Starting one band below minHeight makes the first band's upper bound minHeight and
            // the last band's maxHeight.
            float startHeight = terrain.minHeight - rangeHeights;
            for (int i = 0; i < filenames.Length; i++)
            {
                this.addTerrainType(filenames[i], startHeight, startHeight + rangeHeights);

                startHeight += rangeHeights;
            }


        }


        public void addTerrainType
            (String filename, float lower, float upper)
        {
            Bitmap b;
            try
            {
                b = new Bitmap(filename);
            }
            catch (ArgumentException e)
            {
                System.Console.WriteLine(filename);

                // The Bitmap constructor throws ArgumentException for a file it cannot load, and
                // this rethrows it with the file name and the original as inner exception.
                throw new Exception("Filename not valid: " + filename, e);
            }
            // Every bitmap must be exactly terrainTypeResolution square, because getTerrainIndex
            // assumes that size.
            if (b.Width != terrainTypeResolution || b.Height != terrainTypeResolution)
            {
                // The rejected bitmap is released here because it will never be added to
                // terrainTypes.
                b.Dispose();
                throw new InvalidCallException("The Bitmap " + filename +
                    " has not a valid resolution! (" + tileResolution + ")");
            }

            this.terrainTypes.Add(new TerrainType(b, lower, upper));
        }



    }
}
