using System;

using Microsoft.DirectX.Direct3D;
using Sharp3D.Math.Core;
using NUnit.Framework;

namespace FractalTerrainDemo
{
    // a polygon is represented by a vector of indices, that refer to our vertices structure
    public class FractalTerrain1
    {
        // base geometry
        protected System.Collections.Generic.List<V3f> vertices;
        /// <summary>
        /// Each polygon is a quad of four vertex indices in ring order; subdivide relies on exactly
        /// four.
        /// </summary>
        protected System.Collections.Generic.List<int[]> polygons;
        
        // cache for already interpolated vertex indices
        protected System.Collections.Generic.Dictionary<string, int> subdivCache;

        // used to generate some random displacement
        protected System.Random randomGenerator;
        
        // current subdivision level
        protected int subdivision;

        // creates a rectangle 
        public FractalTerrain1()
        {
            // The unit square gives four vertices and one quad.
            initialize_geometry();
        }

        // creates a rectangle with iterated subdivision of depth n
        public FractalTerrain1(int n)
        {
            initialize_geometry();
            // Each step turns every quad into four, so n steps give 4^n quads and (2^n+1)^2
            // vertices.
            for(int i=0; i<n; i++)
            {
                subdivide();
            }
        }

        // creates actual terrain data 
        public Mesh get_mesh(Triangulator t)
        {
            // Every normal points straight up and every color is white, whatever the heights.
            Mesh terrain = new Mesh();

            // vertices are a simple list
            terrain.vertexArray = vertices.ToArray();

            // initialize parallel arrays...
            terrain.normalArray = new V3f[terrain.vertexArray.Length];
            terrain.colorArray = new C4b[terrain.vertexArray.Length];
            
            for(int i=0; i<terrain.vertexArray.Length; i++)
            {
                terrain.normalArray[i] = new V3f(0,0,1);
                terrain.colorArray[i] = new C4b(255,255,255);
            }

            // polygons are triangulated using the triangulation strategy
            terrain.indexArray  = t.triangulate(polygons);

            return terrain;
        }

        // insert vertex between v and w and return its new index in the vertices structure
        // if the vertex already exists, just return the previously inserted index
        protected int insert_vertex_between(int v, int w)
        {
            // generate alias name based on both original indices
            System.Collections.Generic.List<int> vertexPair = new System.Collections.Generic.List<int>();
            vertexPair.Add(v);
            vertexPair.Add(w);
            vertexPair.Sort();
            // Sorting makes the key independent of edge direction, so two quads sharing an edge
            // get the same midpoint.
            string name = vertexPair[0].ToString()+","+vertexPair[1].ToString();

            // check name in cache
            if(!subdivCache.ContainsKey(name))
            {
                // The new index is the list count before the add, which is the position the
                // midpoint is appended to.
                int new_v = vertices.Count;
                subdivCache.Add(name, new_v);

                // calculate average of v and w and add it to the list
                V3f a = vertices[v];
                V3f b = vertices[w];
                // The midpoint is moved only in Z; x and y stay exactly halfway.
                vertices.Add((a+b)/2 + random_offset());

                return new_v;
            }
            else
            {
                return subdivCache[name];
            }
        }

        protected V3f random_offset()
        {
            // Uniform in [-1,1) scaled by 2^-subdivision: level 1 moves at most 0.5, level 2 at
            // most 0.25.
            double randomOffset = (randomGenerator.NextDouble()*2 - 1) * (1/Math.Pow(2, subdivision));
            return new V3f(0, 0, (float)randomOffset);
        }

        public void subdivide()
        {
            // Raised before any vertex is made, so the first subdivision already uses the halved
            // offset.
            subdivision++;

            // polygons are exchanged
            System.Collections.Generic.List<int[]> old_polygons = polygons;

            // cache is refreshed
            subdivCache.Clear();
            // The cache is cleared because it only needs to share midpoints within one level; keys
            // from the old level would point at the wrong vertices.
            polygons = new System.Collections.Generic.List<int[]>();

            // iterate over all polygons in list
            foreach(int[] polygon in old_polygons)
            {
                // wrap polygon in Ring class
                Ring<int> ring = new Ring<int>(polygon);

                // get vertices that lie between the polygon vertices
                System.Collections.Generic.List<int> vertices_between = new System.Collections.Generic.List<int>();
                // each_cons2 is expected to give the four edges in ring order, so
                // vertices_between[k] is the midpoint of edge k to k+1.
                ring.each_cons2(delegate(int[] pair)
                {
                    vertices_between.Add(insert_vertex_between(pair[0], pair[1]));
                });

                // create new vertex in the center of the polygon
                int new_vertex = vertices.Count;
                // The center is the mean of the four corners plus its own random offset.
                vertices.Add((vertices[polygon[0]] +
                              vertices[polygon[1]] +
                              vertices[polygon[2]] +
                              vertices[polygon[3]]) / 4
                              + random_offset());

                // add four new polygons
                int[] f1 = new int[] {polygon[0], vertices_between[0], new_vertex, vertices_between[3]};
                // The four sub-quads keep the parent's winding, so triangulation orients them all
                // the same way.
                int[] f2 = new int[] {vertices_between[0], polygon[1], vertices_between[1], new_vertex};
                int[] f3 = new int[] {new_vertex, vertices_between[1], polygon[2], vertices_between[2]};
                int[] f4 = new int[] {vertices_between[3], new_vertex, vertices_between[2], polygon[3]};
                polygons.Add(f1);
                polygons.Add(f2);
                polygons.Add(f3);
                polygons.Add(f4);
            }
        }


        protected void initialize_geometry()
        {
            // init
            vertices = new System.Collections.Generic.List<V3f>();
            polygons = new System.Collections.Generic.List<int[]>();
            subdivCache = new System.Collections.Generic.Dictionary<string, int>();
            randomGenerator = new System.Random();
            subdivision = 0;

            // create vertices
            vertices.Add(new V3f(0, 0, 0));
            vertices.Add(new V3f(1, 0, 0));
            vertices.Add(new V3f(1, 1, 0));
            vertices.Add(new V3f(0, 1, 0));

            // create one initial polygon
            int[] face = {0, 1, 2, 3};
            polygons.Add(face);
        }
    }

    /// <summary>
    /// Checks vertex and index counts and fan order after zero, one and two subdivisions.
    /// </summary>
    [TestFixture]
    public class FractalTerrain1Test
    {
        [Test]
        public void initialize_geometry()
        {
            FractalTerrain1 f_t = new FractalTerrain1();
            Mesh terrain = f_t.get_mesh(new FanTriangulator());

            Assert.AreEqual(4, terrain.vertexArray.Length);
            Assert.AreEqual(6, terrain.indexArray.Length);
            int[] indices = new int[6] {0,1,2,0,2,3};
            Assert.AreEqual(indices, terrain.indexArray);
        }

        [Test]
        public void subdivide()
        {
            FractalTerrain1 f_t = new FractalTerrain1();
            f_t.subdivide();
            Mesh terrain = f_t.get_mesh(new FanTriangulator());

            Assert.AreEqual(9, terrain.vertexArray.Length);
            Assert.AreEqual(24, terrain.indexArray.Length);
            // Each quad a,b,c,d fans into a,b,c and a,c,d.
            int[] indices = new int[] {0,4,8, 0,8,7, 4,1,5, 4,5,8, 8,5,2, 8,2,6, 7,8,6, 7,6,3};
            Assert.AreEqual(indices, terrain.indexArray);

            f_t.subdivide();
            terrain = f_t.get_mesh(new FanTriangulator());
            // Two levels: 5x5 grid, 16 quads, 32 triangles, 96 indices.
            Assert.AreEqual(25, terrain.vertexArray.Length);
            Assert.AreEqual(96, terrain.indexArray.Length);

            Assert.AreNotEqual(0, terrain.indexArray[95]);

            int[] newIndices = new int[] {0, 9, 13};
            int[] indices2 = new int[] {terrain.indexArray[0], terrain.indexArray[1], terrain.indexArray[2]};
            Assert.AreEqual(newIndices, indices2);
        }
    }
}
