/*
 * Builds a quadtree of scene-graph nodes down to a fixed depth and gives every node a bounding
 * sphere centred on its square. The constructor makes the root and hands it to the recursive
 * create. At each level create attaches four children, offsets each by the halved size and gives
 * each half the radius. Depth 2 yields 1 + 4 + 16 = 21 nodes.
 */
using System;

using Sharp3D.Math.Core;

namespace FractalTerrainDemo
{
    public class QuadtreeBuilder
    {
        public SceneGraph root;
        private int depth;
        
        public QuadtreeBuilder(int depth, V3f pos, float size)
        {
            this.depth = depth;
            root = new SceneGraph("Quadtree.root");
            // With size 1 the root radius is about 1.414, and each level halves it, so level 1
            // gets about 0.707.
            float radius = (float) (size * Math.Sqrt(2));
            create(root, pos, size, radius, 0);
        }

        public void insert_terrain(Mesh terrain)
        {
        }

        /// <summary>
        /// level is the current one; recursion ends once it reaches depth, so depth 0 yields only
        /// the root.
        /// </summary>
        private void create(SceneGraph node, V3f pos, float size, float radius, int level)
        {
            node.bounding_sphere = new Sphere(pos, radius);

            if (level >= depth)
            {
                return;
            }

            // Names hold the child's x and y sign and its level; this add order fixes the indices
            // 0 to 3 used by the calls below.
            node.children.Add(new SceneGraph("++"+(level+1)));
            node.children.Add(new SceneGraph("-+"+(level+1)));
            node.children.Add(new SceneGraph("--"+(level+1)));
            node.children.Add(new SceneGraph("+-"+(level+1)));

            float new_size = size / 2;
            float new_radius = radius / 2;

            create((SceneGraph) node.children[0],
                   pos+new V3f(new_size, new_size, 0),
                   new_size,
                   new_radius,
                   level+1);
            create((SceneGraph) node.children[1],
                   pos+new V3f(-new_size, new_size, 0),
                   new_size,
                   new_radius,
                   level+1);
            create((SceneGraph) node.children[2],
                   pos+new V3f(-new_size, -new_size, 0),
                   new_size,
                   new_radius,
                   level+1);
            create((SceneGraph) node.children[3],
                   pos+new V3f(new_size, -new_size, 0),
                   new_size,
                   new_radius,
                   level+1);
        }
    }
}
