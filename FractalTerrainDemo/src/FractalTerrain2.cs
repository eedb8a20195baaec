using System;

using Microsoft.DirectX.Direct3D;
using Sharp3D.Math.Core;
using NUnit.Framework;
using Aardvark.Sdk;
using Aardvark.Util;

namespace FractalTerrainDemo
{
    /// <summary>
    /// Square height field of (2^n+1)^2 vertices built by midpoint subdivision, with normals,
    /// indices and texture coordinates.
    /// </summary>
    public class FractalTerrain2
    {
        public V3f[] vertices;
        public V3f[] normals;
        public int[] triangles;
        public V2f[] textureCoordinates;

        // used to generate heightmap displacement
        public delegate PrimitiveMode TriangulationStrategy();
        /// <summary>
        /// Called by get_mesh to fill triangles; the return tells how the indices are to be read.
        /// </summary>
        public TriangulationStrategy triangulation_strategy;
        protected System.Random randomGenerator;

        // number of iterations
        protected int n;

        // length of vertices' grid side
        protected int grid_size;

        // maximum randomness
        public float global_weight;

        // delta of neighbouring vertices in the grid in each dimension
        public float delta;

        // creates a height field of size 2^n + 1
        public FractalTerrain2(int n)
        {
            if(n < 0)
            {
                throw new ArgumentException("Number of iterations 'n' must be >= 0");
            }

            this.n = n;
            // n=3 gives 8 cells per side and a 9x9 grid.
            int number_of_sides = (int) Math.Pow(2, n);
            this.global_weight = 0.09f;
            this.grid_size = number_of_sides + 1;
            // The grid spans [0,1] in x and y.
            this.delta = 1.0f / number_of_sides;
            this.vertices = new V3f[grid_size * grid_size];
            this.normals = new V3f[vertices.Length];
            // The generator is unseeded, so every instance builds a different terrain.
            this.randomGenerator = new Random();

            // generate triangles using generate_triangle_strips()
            this.triangulation_strategy = generate_triangle_strips;
        }

        public float get_height(int x, int y)
        {
            if (x < 0 || y < 0)
                 throw new Microsoft.DirectX.Direct3D.InvalidCallException("No index values smaller than 0 are allowed");
            if (x >= grid_size || y >= grid_size)
                throw new Microsoft.DirectX.Direct3D.InvalidCallException("No index values bigger than grid_size are allowed");

            // Rows are stored one after another, so (x, y) is at grid_size*y + x.
            return vertices[index(x, y)].Z;
        }

        public int Size
        {
            get { return grid_size; }
        }

        //used to calculate lower and upper height of terrain
        public float minHeight;
        public float maxHeight;

        /// <summary>
        /// Must run after the vertices have heights; on a fresh instance every height is zero.
        /// </summary>
        public void calculate_min_max_height()
        {
            maxHeight = get_height(0, 0);
            minHeight = maxHeight;

            for (int y = 0; y < grid_size; y++)
            {
                for (int x = 0; x < grid_size; x++)
                {
                    maxHeight = Math.Max(maxHeight, get_height(x,y));
                    minHeight = Math.Min(minHeight, get_height(x, y));
                }
            }
        }

        // Generates corner vertices and starts creation right away
        public void generate_vertices()
        {
            // Corners can only be reached by repeated halving because the side length is a power
            // of two.
            int max_index = grid_size - 1;

            // corner heights
            float z1 = (float)(randomGenerator.NextDouble()*2 - 1) * global_weight;
            float z2 = (float)(randomGenerator.NextDouble()*2 - 1) * global_weight;
            float z3 = (float)(randomGenerator.NextDouble()*2 - 1) * global_weight;
            float z4 = (float)(randomGenerator.NextDouble()*2 - 1) * global_weight;

            float length = delta * max_index;

            // A new run starts from an empty grid, as insert_vertex takes x = 0 for a vertex not
            // made yet.
            Array.Clear(vertices, 0, vertices.Length);

            // The center is set before subdividing with a nonzero x, so insert_vertex sees it as
            // existing and does not replace it. With n = 0 its index is that of corner (0,0), which
            // is written after it.
            vertices[index(max_index / 2, max_index/ 2)] = new V3f(length/2, length / 2, -0.1f);

            // create corner vertices
            vertices[index(0, 0)] = new V3f(0, 0, z1);
            vertices[index(max_index, 0)] = new V3f(length, 0, z2);
            vertices[index(max_index, max_index)] = new V3f(length, length, z3);
            vertices[index(0, max_index)] = new V3f(0, length, z4);
            
            // Random corner heights drive the interpolation, but the corners themselves are then
            // forced to -0.1 like every border vertex.
            subdivide(z1, z2, z3, z4, 0, 0, max_index);

            // set heights of corner vertices to -0.1
            vertices[index(0, 0)].Z = -0.1f;
            vertices[index(max_index, 0)].Z = -0.1f;
            vertices[index(max_index, max_index)].Z = -0.1f;
            vertices[index(0, max_index)].Z = -0.1f;
        }

        // derive normals
        // height field
        // 
        //    h(x-1,y-1) ... h(x,y-1) ... h(x+1,y-1)
        //          .          |           .
        //          .          |           .
        //          .          |           .
        //   h(x-1,y) ......   O   ...... h(x+1,y)
        //          .          |           .
        //          .          |           .
        //          .          |           .
        //   h(x-1,y+1)........h(x,y+1)...h(x+1,y+1)
        //  | dh_x, dh_y, 2 delta | = 2 delta * n
        public void generate_normals()
        {
            for (int j = 0; j < grid_size; j++)
            {
                for (int i = 0; i < grid_size; i++)
                {
                    // border vertices get default normal
                    if (i == 0 || j == 0 || 
                        i == grid_size - 1 || j == grid_size - 1)
                    {
                        normals[index(i, j)] = new V3f(0, 0, 1);
                    }
                    else
                    {
                        // Central differences read left minus right, so the normal leans toward
                        // the lower side.
                        float dh_x = vertices[index(i - 1, j)].Z - vertices[index(i + 1, j)].Z;
                        float dh_y = vertices[index(i, j - 1)].Z - vertices[index(i, j + 1)].Z;

                        // Dividing by the 2*delta span gives the slope; the 1 in Z keeps flat
                        // ground pointing straight up.
                        V3f normal = new V3f(dh_x / (2 * delta), dh_y / (2 * delta), 1);
                        normal.Normalize();

                        normals[index(i, j)] = normal;
                    }
                }
            }
        }

        public PrimitiveMode generate_triangles()
        {
            int max_index = grid_size - 1;
            // Two triangles per cell: for a 3x3 grid, 4 cells and 24 indices.
            triangles = new int[ max_index*max_index*6];
            int co = 0;

            for (int j = 0; j < max_index; j++)
            {
                for (int i = 0; i < max_index; i++)
                {
                    // (i,j) -------- (i+1,j)
                    //   |           \   |
                    //   |            \  |
                    //   |             \ |
                    //   |              \|
                    // (i,j+1) ------ (i+1,j+1)

                    int top_left = index(i, j);
                    int bottom_right = index(i + 1, j + 1);

                    // Both triangles share the top-left to bottom-right diagonal and have the same
                    // winding.
                    triangles[co++] = top_left;
                    triangles[co++] = index(i + 1, j);
                    triangles[co++] = bottom_right;
                    triangles[co++] = top_left;
                    triangles[co++] = bottom_right;
                    triangles[co++] = index(i, j + 1);
                }
            }

            return PrimitiveMode.TriangleList;
        }

        public PrimitiveMode generate_triangle_strips()
        {
            // length of one column plus vertices to fill empty space
            triangles = new int[(grid_size * 2 * grid_size) + (grid_size - 2)];
            
            //Strips begin in top lefts corner and then move towards the middle of the terraintile
            int index = 0;
            for (int j = 0; j < grid_size - 1; j++)
            {
                //Wo have to check if the direction of the column is up or down
                if (j % 2 == 0)
                {
                    int i = 0;
                    // Even columns run forward and odd columns backward, so the next strip starts
                    // where this one ended.
                    for (; i < grid_size; ++i)
                    {
                        triangles[index++] = this.index(i, j);
                        triangles[index++] = this.index(i, j + 1);
                    }
                    //Fill empty row with same values
                    if(j != grid_size -1){
                        // Repeating the last vertex makes a degenerate triangle that links the
                        // strips and also flips the winding parity.
                        triangles[index++] = this.index(i - 1, j + 1);
                    }
                }
                else
                {
                    int i = grid_size - 1;
                    for (; i >= 0; --i)
                    {
                        triangles[index++] = this.index(i, j);
                        triangles[index++] = this.index(i, j + 1);
                    }
                    //Fill empty row with same values
                    if(j != grid_size -1){
                        triangles[index++] = this.index(i + 1, j + 1);
                    }

                }
            }

            return PrimitiveMode.TriangleStrip;
        }

        public void generate_texture_coordinates()
        {
            int co = 0;
            textureCoordinates = new V2f[vertices.Length];

            for (int j = 0; j < grid_size; j++)
            {
                for (int i = 0; i < grid_size; i++)
                {

                    // The last row and column reach 1, so the texture spans the whole grid.
                    textureCoordinates[co++] = new V2f((float)i / (grid_size - 1), (float)j / (grid_size - 1));
                }
            }
        }

        // recursive subdivision
        public void subdivide(float z1, float z2, float z3, float z4, int i, int j, int size)
        {
            // stop at 1x1 square
            if (size == 1)
                return;

            // Fires only when size is zero or not a power of two, because size 1 has already
            // returned.
            NUnit.Framework.Assert.Greater(size, 1);

            // new size for bisection
            int new_size = size / 2;

            // new indices
            int x2 = i + new_size;
            int y2 = j + new_size;

            // insert the 4 remaining vertices
            float height_between_z1_z2 = insert_vertex(x2, j, z1, z2, size); //up
            // Right and down midpoints fall on the next square's left and top edges; insert_vertex
            // keeps the first height stored there.
            float height_between_z2_z3 = insert_vertex(i + size, y2, z2, z3, size); //right
            float height_between_z3_z4 = insert_vertex(x2, j + size, z3, z4, size); //down
            float height_between_z1_z4 = insert_vertex(i, y2, z1, z4, size); //left

            // insert the vertex in the middle
            float height_in_middle_z1_z2_z3_z4 = insert_vertex(x2, y2, (z1 +z2)/2, (z3+z4)/2, size);

            // subdivide in four sub-squares
            subdivide(z1, height_between_z1_z2, height_in_middle_z1_z2_z3_z4, height_between_z1_z4, i, j, new_size);
            subdivide(height_between_z1_z2, z2, height_between_z2_z3, height_in_middle_z1_z2_z3_z4, x2, j, new_size);
            subdivide(height_in_middle_z1_z2_z3_z4, height_between_z2_z3, z3, height_between_z3_z4, x2, y2, new_size);
            subdivide(height_between_z1_z4, height_in_middle_z1_z2_z3_z4, height_between_z3_z4, z4, i, y2, new_size);
        }

        public Mesh get_mesh()
        {
            // generate vertices
            generate_vertices();

            // init mesh structure
            Mesh terrain = new Mesh();
            // The mesh uses the same arrays, not copies, so regenerating changes meshes already
            // returned.
            terrain.vertexArray = vertices;
            terrain.colorArray = new C4b[vertices.Length];

            generate_normals();
            terrain.normalArray = normals;

            // create colors
            for (int i = 0; i < vertices.Length; i++)
            {
                terrain.colorArray[i] = new C4b(255, 255,255);

            }

            // triangulate mesh
            terrain.primitiveMode = triangulation_strategy();
            terrain.indexArray = triangles;

            generate_texture_coordinates();
            terrain.textureCoordinates = textureCoordinates;

            // specify which faces to cull
            terrain.setup = delegate(Device device)
            {
                // Clockwise culling because these triangles wind the opposite way from
                // FractalTerrain1's.
                device.RenderState.CullMode = Cull.Clockwise;
            };

            return terrain;
        }

        // very simple subdivision of the square
        //                                               z2 = z2 + delta z
        //  (i,j)  ----- height_of(i,j) -----  (i+size,j) <----- edge
        // | z1 = z1       z1<-z2             z2 = z2    |
        // |    \         /                       .      |
        // |     height_in_middle(i+size/2,j+size/2)     |
        // |            /                                |
        // |(i,j+size) --       height_of(i,j+size) --y2 |
        //  |z1 = z1 <- z1          z2<-z2           z2 = z2
        //  (i+size, j+size)-------------------x2-----  (i+size,j)
        protected float insert_vertex(int i, int j, float z1, float z2, float size)
        {
            int v = index(i, j);

            // check if vertex v has no height yet => create it
            if (vertices[v].m_x == 0)
            {
                // Noise scales with the cell size, so large squares change much more than small
                // ones.
                vertices[v] = new V3f(delta * i, delta * j, (z1 + z2) / 2 +
                    (float)(randomGenerator.NextDouble() * 2 - 1) * delta * size * global_weight
                    );
            }


            //Vertex (v[i][j] is on border of heightmap
            if (i == 0 || j == 0 ||
                        i == grid_size - 1 || j == grid_size - 1)
            {
                // Borders are pinned to -0.1 so the edges of the tile stay flat.
                vertices[v].Z = -0.1f;
            }

            return vertices[v].Z;
        }

        protected int index(int i, int j)
        {
            // Row-major: in a 9 wide grid, (2, 1) becomes 11.
            return grid_size * j + i;
        }

        // returns interpolated height value at the specified coordinates
        // source: http://www.gamedev.org/reference/articles/article1897.asp
        public float get_height(float fx, float fy)
        {
            // Integer casts truncate toward zero, so coordinates from -1 to 1 all fall in cell 0;
            // below that get_height throws.
            int gridx1 = (int)fx;
            int gridx2 = (int)(fx + 1);
            int gridy1 = (int)fy;
            int gridy2 = (int)(fy + 1);

            float xWeight = fx - gridx1;
            float yWeight = fy - gridy1;

            // Clamping lets the last column and row be sampled without going out of bounds.
            if (gridx2 >= grid_size) gridx2 = grid_size-1;
            if (gridy2 >= grid_size) gridy2 = grid_size-1;


            float v1 = get_height(gridx1, gridy1);
            float v2 = get_height(gridx2, gridy1);
            float v3 = get_height(gridx1, gridy2);
            float v4 = get_height(gridx2, gridy2);

            // Splits each cell along the diagonal from (x+1,y) to (x,y+1) and blends linearly in
            // the triangle that holds the point.
            if (yWeight < 1.0f - xWeight)
            {
                return v1
                    + (v2 - v1) * xWeight
                    + (v3 - v1) * yWeight;
            }
            else
            {
                return v4
                    + (v3 - v4) * (1.0f - xWeight)
                    + (v2 - v4) * (1.0f - yWeight);
            }
        }
    }
}
