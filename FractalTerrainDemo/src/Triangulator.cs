using System;

namespace FractalTerrainDemo {
    /// <summary>
    /// strategy to triangulate given polygons!
    /// 
    /// </summary>
    public class Triangulator {
        /// <summary>
        /// Base strategy only; calling this directly always throws, so a subclass must override it.
        /// </summary>
        public virtual int[] triangulate(System.Collections.Generic.List<int[]> polygons) {
            throw new System.Exception("Triangulator.triangulate: method is not implemented");
        }
    }
}
