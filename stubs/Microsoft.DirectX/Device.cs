// A stand-in for Managed DirectX 9 that keeps state and draws nothing.
// The device keeps every state it is given so that it can be read back; draw calls only
// record what was last drawn.
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.DirectX.Direct3D
{
    public class Device : System.IDisposable
    {
        private readonly Texture[] textures = new Texture[8];
        private readonly VertexBuffer[] streams = new VertexBuffer[16];

        /// <summary>
        /// The adapter, device type, window and flags are ignored and only the first presentation
        /// parameters are kept, where Managed DirectX creates a real device for the window.
        /// </summary>
        public Device(int adapter, DeviceType deviceType, Control renderWindow, CreateFlags behaviorFlags, params PresentParameters[] presentationParameters)
        {
            PresentationParameters = presentationParameters[0];
        }

        public PresentParameters PresentationParameters { get; }
        public RenderStateManager RenderState { get; } = new RenderStateManager();
        public TextureState[] TextureState { get; } = Stages<TextureState>(8);
        public SamplerState[] SamplerState { get; } = Stages<SamplerState>(16);
        public Transforms Transform { get; } = new Transforms();
        public Light[] Lights { get; } = Stages<Light>(8);
        public Material Material { get; set; }
        public VertexDeclaration VertexDeclaration { get; set; }
        public VertexFormats VertexFormat { get; set; }
        public IndexBuffer Indices { get; set; }

        /// <summary>The primitive type and count of the last DrawPrimitives or DrawIndexedPrimitives call.</summary>
        public PrimitiveType LastPrimitiveType { get; private set; }
        public int LastPrimitiveCount { get; private set; }

        public void Clear(ClearFlags flags, Color color, float zdepth, int stencil) { }
        public void BeginScene() { }
        public void EndScene() { }
        public void Present() { }
        public void Dispose() { }

        public void SetTexture(int stage, Texture texture) => textures[stage] = texture;
        public Texture GetTexture(int stage) => textures[stage];

        public void SetStreamSource(int streamNumber, VertexBuffer streamData, int offsetInBytes) => streams[streamNumber] = streamData;
        public VertexBuffer GetStreamSource(int streamNumber) => streams[streamNumber];

        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount)
        {
            LastPrimitiveType = primitiveType;
            LastPrimitiveCount = primitiveCount;
        }

        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primCount)
        {
            LastPrimitiveType = primitiveType;
            LastPrimitiveCount = primCount;
        }

        private static T[] Stages<T>(int count) where T : new()
        {
            T[] stages = new T[count];
            for (int i = 0; i < count; i++)
                stages[i] = new T();
            return stages;
        }
    }

    public class PresentParameters
    {
        public SwapEffect SwapEffect { get; set; }
        public Format BackBufferFormat { get; set; }
        public bool EnableAutoDepthStencil { get; set; }
        public DepthFormat AutoDepthStencilFormat { get; set; }
        public bool Windowed { get; set; }
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
    }

    public static class Manager
    {
        /// <summary>
        /// There is always exactly one adapter, and its current mode is always X8R8G8B8, whatever
        /// the machine has; Managed DirectX lists the real adapters and their modes.
        /// </summary>
        public static AdapterInformation[] Adapters { get; } = { new AdapterInformation() };
    }

    public class AdapterInformation
    {
        public DisplayMode CurrentDisplayMode => new DisplayMode { Format = Format.X8R8G8B8 };
    }

    public struct DisplayMode
    {
        public Format Format;
    }

    /// <summary>Starts with Direct3D's defaults for lighting, fill mode and culling.</summary>
    public class RenderStateManager
    {
        public bool Lighting { get; set; } = true;
        public FillMode FillMode { get; set; } = FillMode.Solid;
        public Cull CullMode { get; set; } = Cull.CounterClockwise;
        /// <summary>
        /// From ShadeMode on, the properties start at zero, unlike Direct3D, which starts with
        /// Gouraud shading, an opaque white texture factor and a fog end and density of 1.
        /// </summary>
        public ShadeMode ShadeMode { get; set; }
        public int TextureFactor { get; set; }
        public bool FogEnable { get; set; }
        public Color FogColor { get; set; }
        public float FogStart { get; set; }
        public float FogEnd { get; set; }
        public float FogDensity { get; set; }
        public bool RangeFogEnable { get; set; }
        public FogMode FogVertexMode { get; set; }
    }

    public class TextureState
    {
        public TextureArgument ColorArgument1 { get; set; }
        public TextureArgument ColorArgument2 { get; set; }
        public TextureOperation ColorOperation { get; set; }
        public TextureTransform TextureTransform { get; set; }
    }

    public class SamplerState
    {
        public TextureFilter MinFilter { get; set; }
        public TextureFilter MagFilter { get; set; }
    }

    public class Transforms
    {
        public Matrix World { get; set; } = Matrix.Identity;
        public Matrix View { get; set; } = Matrix.Identity;
        public Matrix Projection { get; set; } = Matrix.Identity;
        public Matrix Texture0 { get; set; } = Matrix.Identity;
    }

    public class Light
    {
        public LightType Type { get; set; }
        public Color Ambient { get; set; }
        public Color Diffuse { get; set; }
        public Color Specular { get; set; }
        public Vector3 Position { get; set; }
        public Vector3 Direction { get; set; }
        public float Range { get; set; }
        public float Falloff { get; set; }
        public float Attenuation0 { get; set; }
        public bool Enabled { get; set; }

        /// <summary>A copy of this light as it was at the last Update, or null before the first.</summary>
        public Light Committed { get; private set; }

        /// <summary>
        /// Only takes the snapshot read through Committed, a member Managed DirectX lacks; the real
        /// Update passes the light's values to the device.
        /// </summary>
        public void Update()
        {
            Committed = (Light)MemberwiseClone();
            Committed.Committed = null;
        }
    }

    public struct Material
    {
        public Color Emissive;
    }
}
