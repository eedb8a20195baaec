// A stand-in for Managed DirectX 9 that keeps state and draws nothing.
// Buffers keep the array last written to them; textures, surfaces and meshes hold no pixels
// or geometry.
using System;
using System.Drawing;

namespace Microsoft.DirectX.Direct3D
{
    /// <summary>What Lock hands out: the array written to it reaches the buffer on Unlock.</summary>
    public class GraphicsStream : IDisposable
    {
        internal Array Written;

        /// <summary>
        /// Keeps only the last array, so a second Write replaces the first; Managed DirectX copies
        /// the bytes at the stream position and moves on.
        /// </summary>
        public void Write(Array data) => Written = data;
        public void Dispose() { }
    }

    public abstract class GraphicsBuffer : IDisposable
    {
        private GraphicsStream locked;

        /// <summary>The array written between the last Lock and Unlock.</summary>
        public Array Data { get; private set; }

        /// <summary>
        /// Offset, size and flags are ignored, so a write after a partial lock replaces the whole
        /// Data, where Managed DirectX fills only the locked range.
        /// </summary>
        public GraphicsStream Lock(int offsetToLock, int sizeToLock, LockFlags flags) => locked = new GraphicsStream();
        public void Unlock() => Data = locked.Written;
        public void Dispose() { }
    }

    public class IndexBuffer : GraphicsBuffer
    {
        public IndexBuffer(Type typeIndexType, int numberIndices, Device device, Usage usage, Pool pool) { }
    }

    public class VertexBuffer : GraphicsBuffer
    {
        public VertexBuffer(Type typeVertexType, int numVerts, Device device, Usage usage, VertexFormats vertexFormat, Pool pool) { }
    }

    public struct VertexElement
    {
        public short Stream, Offset;
        public DeclarationType DeclarationType;
        public DeclarationMethod DeclarationMethod;
        public DeclarationUsage DeclarationUsage;
        public byte UsageIndex;

        public VertexElement(short stream, short offset, DeclarationType declType, DeclarationMethod declMethod, DeclarationUsage declUsage, byte usageIndex)
        {
            Stream = stream; Offset = offset;
            DeclarationType = declType; DeclarationMethod = declMethod; DeclarationUsage = declUsage;
            UsageIndex = usageIndex;
        }

        /// <summary>The end marker: stream 0xFF and the unused declaration type (17).</summary>
        public static readonly VertexElement VertexDeclarationEnd =
            new VertexElement(0xFF, 0, (DeclarationType)17, DeclarationMethod.Default, DeclarationUsage.Position, 0);
    }

    public class VertexDeclaration : IDisposable
    {
        public VertexDeclaration(Device device, VertexElement[] elements)
        {
            Declaration = elements;
        }

        public VertexElement[] Declaration { get; }
        public void Dispose() { }
    }

    public class Texture
    {
        public Texture(Device device, Bitmap image, Usage usage, Pool pool) { }
        public Texture(Device device, int width, int height, int numLevels, Usage usage, Format format, Pool pool) { }

        public Surface GetSurfaceLevel(int level) => new Surface();
    }

    public class Surface
    {
        internal Surface() { }
    }

    public struct Viewport
    {
        public int Width, Height;
        public float MaxZ;
    }

    public class RenderToSurface
    {
        public RenderToSurface(Device device, int width, int height, Format format, bool depthStencil, DepthFormat depthStencilFormat) { }

        public void BeginScene(Surface surface, Viewport viewport) { }
        public void EndScene(Filter mipFilter) { }
    }

    public class Mesh
    {
        private Mesh() { }

        public static Mesh Sphere(Device device, float radius, int slices, int stacks) => new Mesh();
        public void DrawSubset(int attributeID) { }
    }

    public class InvalidCallException : DirectXException
    {
        public InvalidCallException(string message) : base(message) { }
    }
}
