/*
 * Plain value pairing a centre point with a radius, stored as each quadtree node's bounding
 * volume.
 */
using Sharp3D.Math.Core;

namespace FractalTerrainDemo
{
    public struct Sphere
    {
        public V3f pos;
        public float radius;

        public Sphere(V3f pos, float radius)
        {
            this.pos = pos;
            this.radius = radius;
        }
    }
}
