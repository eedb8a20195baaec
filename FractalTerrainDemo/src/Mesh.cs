/*
 * Stores a mesh's geometry and render setup as named entries in a string-to-object dictionary,
 * with a typed property for each entry that casts the stored value on read.
 * MeshNode.compile_geometry reads these properties to build a DX9 geometry set, and
 * MeshNode.compile installs the setup delegate under the name "setup" when has_setup reports one.
 * Every entry except textureCoordinates2 must be assigned before it is read, because the
 * dictionary indexer throws KeyNotFoundException for a missing key.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Sharp3D.Math.Core;
using Aardvark.Sdk;

namespace FractalTerrainDemo {
    public class Map {
        /* help class - basically wraps a String to Object map*/
        protected Dictionary<string, object> hash = new Dictionary<string, object>();
    }

    public class Mesh : Map {
        public Mesh() { }

        // wrapper methods for hash
        public bool is_textured() {
            // Only the first coordinate set decides this; compile_geometry then reuses
            // textureCoordinates as the second set whenever textureCoordinates2 is null.
            return hash.ContainsKey("textureCoordinates");
        }
        public bool has_setup() {
            return hash.ContainsKey("setup");
        }

        // accessor methods for required values of the Map
        public FSetup setup {
            get {
                return (FSetup)hash["setup"];
            }
            set {
                hash["setup"] = value;
            }
        }

        public V3f[] vertexArray {
            get {
                return (V3f[])hash["vertexArray"];
            }
            set {
                hash["vertexArray"] = value;
            }
        }

        public V3f[] normalArray {
            get {
                return (V3f[])hash["normalArray"];
            }
            set {
                hash["normalArray"] = value;
            }
        }

        public int[] indexArray {
            get {
                return (int[])hash["indexArray"];
            }
            set {
                hash["indexArray"] = value;
            }
        }

        public C4b[] colorArray {
            get {
                return (C4b[])hash["colorArray"];
            }
            set {
                hash["colorArray"] = value;
            }
        }

        public PrimitiveMode primitiveMode {
            get {
                return (PrimitiveMode)hash["primitiveMode"];
            }
            set {
                hash["primitiveMode"] = value;
            }
        }

        // accessor methods for optional values of the Map
        public V2f[] textureCoordinates {
            get {
                return (V2f[])hash["textureCoordinates"];
            }
            set {
                hash["textureCoordinates"] = value;
            }
        }

        public Bitmap texture {
            get {
                return (Bitmap)hash["texture"];
            }
            set {
                hash["texture"] = value;
            }
        }

        public V2f[] textureCoordinates2 {
            // Unlike the other getters this one returns null when the entry was never set, which
            // is the case compile_geometry checks for.
            get { return hash.ContainsKey("textureCoordinates2") ? (V2f[])hash["textureCoordinates2"] : null; }
            set { hash["textureCoordinates2"] = value; }
        }
        
    }

}
