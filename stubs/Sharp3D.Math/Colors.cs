// A small replacement of the Sharp3D.Math library for this project: the byte colour types it uses.
namespace Sharp3D.Math.Core {
    public struct C3b {
        public byte R, G, B;

        public C3b(byte r, byte g, byte b) {
            R = r; G = g; B = b;
        }
    }

    public struct C4b {
        public byte R, G, B, A;

        public C4b(byte r, byte g, byte b)
            : this(r, g, b, 255) {
        }

        public C4b(byte r, byte g, byte b, byte a) {
            R = r; G = g; B = b; A = a;
        }

        public static C4b White { get { return new C4b(255, 255, 255); } }
        public static C4b Black { get { return new C4b(0, 0, 0); } }
        public static C4b Green { get { return new C4b(0, 255, 0); } }
    }
}
