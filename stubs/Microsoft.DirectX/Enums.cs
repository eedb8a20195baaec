// A stand-in for Managed DirectX 9 that keeps state and draws nothing.
// Only the enum names the project uses, with Direct3D's numeric values.
using System;

namespace Microsoft.DirectX.Direct3D
{
    /// <summary>
    /// Gives the render code the Direct3D enum types it names; the types marked Flags combine
    /// bitwise, so ClearFlags.Target | ClearFlags.ZBuffer gives 3.
    /// </summary>
    [Flags] public enum ClearFlags { Target = 1, ZBuffer = 2 }

    public enum DeviceType { Hardware = 1 }

    [Flags] public enum CreateFlags { HardwareVertexProcessing = 0x40 }

    public enum SwapEffect { Discard = 1 }

    public enum Format { X8R8G8B8 = 22 }

    public enum DepthFormat { D24X8 = 77, D16 = 80 }

    [Flags] public enum Usage { RenderTarget = 0x1, WriteOnly = 0x8, Dynamic = 0x200 }

    public enum Pool { Default = 0, Managed = 1 }

    [Flags] public enum LockFlags { None = 0 }

    [Flags] public enum VertexFormats { None = 0, Position = 0x2, Normal = 0x10, Diffuse = 0x40, Texture1 = 0x100 }

    public enum PrimitiveType { PointList = 1, LineList = 2, LineStrip = 3, TriangleList = 4, TriangleStrip = 5, TriangleFan = 6 }

    public enum DeclarationType { Float2 = 1, Float3 = 2, Color = 4 }

    public enum DeclarationMethod { Default = 0 }

    public enum DeclarationUsage { Position = 0, Normal = 3, TextureCoordinate = 5, Color = 10 }

    public enum ShadeMode { Phong = 3 }

    public enum Cull { None = 1, Clockwise = 2, CounterClockwise = 3 }

    public enum FillMode { WireFrame = 2, Solid = 3 }

    public enum FogMode { Exp2 = 2 }

    public enum LightType { Point = 1, Directional = 3 }

    public enum TextureArgument { Current = 1, TextureColor = 2, TFactor = 3 }

    public enum TextureOperation { SelectArg1 = 2, Modulate = 4, DotProduct3 = 24 }

    public enum TextureTransform { Disable = 0, Count2 = 2 }

    public enum TextureFilter { Anisotropic = 3 }

    [Flags] public enum Filter { None = 1 }
}
