/*
 * Keeps per-vertex arrays (positions, normals, colors, two texture coordinate sets) and an
 * optional index array in memory, and draws them through the shared Direct3D device. Setting an
 * array only stores the reference, and an existing GPU buffer is kept until the matching Update
 * method marks that array dirty. Render first calls CheckBuffers. CheckBuffers uploads each
 * present array into a managed GPU buffer, disposes the normal, color or texture buffers whose
 * array became null, rebuilds the vertex declaration when a buffer changed, and recomputes the
 * primitive count. Render then binds each attribute to its own stream, from 0 for positions to 4
 * for the second texture set, and issues an indexed or non-indexed draw in the chosen primitive
 * mode.
 */
using System;
using System.Collections.Generic;
using Aardvark.Sdk;
using Microsoft.DirectX.Direct3D;
using Sharp3D.Math.Core;

namespace Aardvark.GPU.DX9 {

    public class DX9SimpleGeometricSet : ISimpleGeometricSet {

        /// <summary>
        /// GPU copies of the arrays below; each stays null until CheckBuffers first uploads its
        /// array, and is set back to null when a dirty flag drops it.
        /// </summary>
        [NonSerialized]
        private IndexBuffer m_iaBuffer;

        [NonSerialized]
        private VertexBuffer m_paBuffer;

        [NonSerialized]
        private VertexBuffer m_naBuffer;

        [NonSerialized]
        private VertexBuffer m_caBuffer;

        [NonSerialized]
        private VertexBuffer m_tc0aBuffer;

        [NonSerialized]
        private VertexBuffer m_tc1aBuffer;

        /// <summary>
        /// Maps streams 0 to 4 onto vertex semantics; it is rebuilt only when CheckBuffers creates
        /// or drops a buffer.
        /// </summary>
        [NonSerialized]
        private VertexDeclaration m_vertexDeclaration;

        /// <summary>
        /// Stored as the Direct3D enum and converted by the PrimitiveMode property; points are
        /// drawn until a mode is set.
        /// </summary>
        private PrimitiveType m_mode = PrimitiveType.PointList;

        [NonSerialized]
        private int m_primitiveCount;

        public void Render() {
            // Buffers are synced on each call, so the arrays may change between renders as long as
            // their Update methods are called.
            CheckBuffers();
            // The shared device is read on every render, so DX9Device.Device has to be set before
            // the first Render.
            Device device = DX9Device.Device;
            device.VertexDeclaration = m_vertexDeclaration;
            // No flexible vertex format is set, which leaves the stream layout to the declaration
            // assigned on the line above.
            device.VertexFormat = VertexFormats.None;
            // The stream numbers match the stream indices of the VertexElements built in
            // CheckBuffers, each at offset 0 because every stream holds one packed attribute.
            device.SetStreamSource(0, m_paBuffer, 0);
            if (this.HasNormals) {
                device.SetStreamSource(1, this.m_naBuffer, 0);
            }
            else {
                // Without a normal stream, lighting is disabled through the device's render state.
                device.RenderState.Lighting = false;
            }
            if (this.HasColors) {
                device.SetStreamSource(2, this.m_caBuffer, 0);
            }
            if (this.HasTexCoords0) {
                device.SetStreamSource(3, this.m_tc0aBuffer, 0);
            }
            if (this.HasTexCoords1) {
                device.SetStreamSource(4, this.m_tc1aBuffer, 0);
            }

            if (this.HasIndices) {
                device.Indices = m_iaBuffer;
                // The vertex range covers all positions starting at index 0, while the primitive
                // count came from the index count; for example, 6 indices as a triangle list give
                // 2 triangles.
                device.DrawIndexedPrimitives(m_mode, 0, 0, this.Positions.Length, 0, m_primitiveCount);
            }
            else {
                // The draw starts at vertex 0, and the primitive count came from Positions.Length.
                device.DrawPrimitives(m_mode, 0, m_primitiveCount);
            }
        }

        /// <summary>
        /// Converts between the SDK enum and Direct3D's PrimitiveType through the two MapMode
        /// overloads, and any value outside the six shared cases throws.
        /// </summary>
        public PrimitiveMode PrimitiveMode {
            get {
                return MapMode(m_mode);
            }
            set {
                m_mode = MapMode(value);
            }
        }

        /// <summary>
        /// Maps the six SDK modes one to one onto Direct3D types; an unlisted value throws instead
        /// of falling back to a default.
        /// </summary>
        private PrimitiveType MapMode(PrimitiveMode mode) {
            switch(mode) {
                case PrimitiveMode.PointList: return PrimitiveType.PointList;
                case PrimitiveMode.LineList: return PrimitiveType.LineList;
                case PrimitiveMode.LineStrip: return PrimitiveType.LineStrip;
                case PrimitiveMode.TriangleList: return PrimitiveType.TriangleList;
                case PrimitiveMode.TriangleStrip: return PrimitiveType.TriangleStrip;
                case PrimitiveMode.TriangleFan: return PrimitiveType.TriangleFan;
                default: throw new Exception("Undefined PrimitiveMode");
            }
        }

        /// <summary>
        /// Inverse of the overload above, used by the getter.
        /// </summary>
        private PrimitiveMode MapMode(PrimitiveType mode) {
            switch(mode) {
                case PrimitiveType.PointList: return PrimitiveMode.PointList;
                case PrimitiveType.LineList: return PrimitiveMode.LineList;
                case PrimitiveType.LineStrip: return PrimitiveMode.LineStrip;
                case PrimitiveType.TriangleList: return PrimitiveMode.TriangleList;
                case PrimitiveType.TriangleStrip: return PrimitiveMode.TriangleStrip;
                case PrimitiveType.TriangleFan: return PrimitiveMode.TriangleFan;
                default: throw new Exception("Undefined PrimitiveType");
            }
        }

        /// <summary>
        /// Its length is the vertex count for non-indexed draws and the vertex range passed to
        /// indexed draws.
        /// </summary>
        private V3f[] m_pa;

        /// <summary>
        /// The Positions setter does not touch this flag, so a newly assigned array reaches the GPU
        /// only after UpdatePositions is called.
        /// </summary>
        private Boolean m_paDirty;

        public V3f[] Positions {
            get {
                return m_pa;
            }
            set {
                m_pa = value;
            }
        }

        /// <summary>
        /// When this is null, CheckBuffers creates no position buffer and the declaration leaves
        /// out stream 0.
        /// </summary>
        public Boolean HasPositions {
            get {
                return m_pa != null;
            }
        }

        /// <summary>
        /// Call after changing the array's contents or assigning a new array; the next CheckBuffers
        /// disposes the old buffer and uploads the array again.
        /// </summary>
        public void UpdatePositions() {
            m_paDirty = true;
        }

        /// <summary>
        /// Normals are uploaded as one V3f per element to stream 1.
        /// </summary>
        private V3f[] m_na;

        private Boolean m_naDirty;

        public V3f[] Normals {
            get {
                return m_na;
            }
            set {
                m_na = value;
            }
        }

        /// <summary>
        /// Render also uses this flag to decide whether lighting is switched off.
        /// </summary>
        public Boolean HasNormals {
            get {
                return m_na != null;
            }
        }

        /// <summary>
        /// Works like UpdatePositions, for the normal buffer.
        /// </summary>
        public void UpdateNormals() {
            m_naDirty = true;
        }

        /// <summary>
        /// Colors are uploaded as C4b and declared as DeclarationType.Color on stream 2.
        /// </summary>
        private C4b[] m_ca;

        private Boolean m_caDirty;

        public C4b[] Colors {
            get {
                return m_ca;
            }
            set {
                m_ca = value;
            }
        }

        public Boolean HasColors {
            get {
                return m_ca != null;
            }
        }

        /// <summary>
        /// Works like UpdatePositions, for the color buffer.
        /// </summary>
        public void UpdateColors() {
            m_caDirty = true;
        }

        /// <summary>
        /// First texture coordinate set, bound to stream 3 with usage index 0.
        /// </summary>
        private V2f[] m_tc0a;

        private Boolean m_tc0aDirty;

        public V2f[] TexCoords0 {
            get {
                return m_tc0a;
            }
            set {
                m_tc0a = value;
            }
        }

        public Boolean HasTexCoords0 {
            get {
                return m_tc0a != null;
            }
        }

        /// <summary>
        /// Works like UpdatePositions, for the first texture buffer.
        /// </summary>
        public void UpdateTexCoords0() {
            m_tc0aDirty = true;
        }

        /// <summary>
        /// Second texture coordinate set, bound to stream 4 with usage index 1.
        /// </summary>
        private V2f[] m_tc1a;

        private Boolean m_tc1aDirty;

        public V2f[] TexCoords1 {
            get {
                return m_tc1a;
            }
            set {
                m_tc1a = value;
            }
        }

        public Boolean HasTexCoords1 {
            get {
                return m_tc1a != null;
            }
        }

        /// <summary>
        /// Works like UpdatePositions, for the second texture buffer.
        /// </summary>
        public void UpdateTexCoords1() {
            m_tc1aDirty = true;
        }

        /// <summary>
        /// Indices into the position array, uploaded as 32-bit values; when present, their count
        /// rather than the vertex count drives the primitive count.
        /// </summary>
        private Int32[] m_ia;

        private Boolean m_iaDirty;

        public Int32[] Indices {
            get {
                return m_ia;
            }
            set {
                m_ia = value;
            }
        }

        /// <summary>
        /// Chooses between DrawIndexedPrimitives and DrawPrimitives in Render.
        /// </summary>
        public Boolean HasIndices {
            get {
                return m_ia != null;
            }
        }

        public void UpdateIndices() {
            m_iaDirty = true;
        }

        /// <summary>
        /// Lazily (re)creates GPU buffers for each present attribute, rebuilds the vertex
        /// declaration when any buffer was created or dropped, then recomputes the primitive count
        /// on every call.
        /// </summary>
        private void CheckBuffers() {
            // This is set when a buffer is created or dropped during this call, and only then is
            // the declaration rebuilt, since the set of streams may have changed.
            Boolean createDeclaration = false;

            // Unlike the normal, color and texture blocks, this block has no else branch, so
            // setting Indices to null does not dispose the index buffer; HasIndices then routes
            // Render to the non-indexed draw.
            if(this.HasIndices) {
                // A dirty flag drops the old buffer, if one was made yet, so the block below
                // re-uploads the array.
                if(m_iaDirty) {
                    m_iaBuffer?.Dispose();
                    m_iaBuffer = null;
                    m_iaDirty = false;
                }

                if(m_iaBuffer == null) {
                    // The size is counted in Int32 elements, and the buffer is only written, never
                    // read back. The managed pool keeps a system-memory copy that Direct3D
                    // restores after a device reset.
                    m_iaBuffer = new IndexBuffer(typeof(Int32), this.Indices.Length, DX9Device.Device, Usage.WriteOnly, Pool.Managed);
                    // Locking with offset 0 and size 0 maps the whole buffer; the array is written
                    // in one call and unlocked before the using block disposes the stream.
                    using(var stream = m_iaBuffer.Lock(0, 0, LockFlags.None)) {
                        stream.Write(m_ia);
                        m_iaBuffer.Unlock();
                    }

                    createDeclaration = true;
                }
            }

            if(this.HasPositions) {
                if(m_paDirty) {
                    m_paBuffer?.Dispose();
                    m_paBuffer = null;
                    m_paDirty = false;
                }

                if(m_paBuffer == null) {
                    // One V3f element per position, uploaded the same way as the index buffer
                    // above.
                    m_paBuffer = new VertexBuffer(typeof(V3f), this.Positions.Length, DX9Device.Device, Usage.WriteOnly, VertexFormats.Position, Pool.Managed);
                    using(var stream = m_paBuffer.Lock(0, 0, LockFlags.None)) {
                        stream.Write(m_pa);
                        m_paBuffer.Unlock();
                    }

                    createDeclaration = true;
                }
            }

            if(this.HasNormals) {
                if(m_naDirty) {
                    m_naBuffer?.Dispose();
                    m_naBuffer = null;
                    m_naDirty = false;
                }

                if(m_naBuffer == null) {
                    m_naBuffer = new VertexBuffer(typeof(V3f), this.Normals.Length, DX9Device.Device, Usage.WriteOnly, VertexFormats.Normal, Pool.Managed);
                    using(var stream = m_naBuffer.Lock(0, 0, LockFlags.None)) {
                        stream.Write(m_na);
                        m_naBuffer.Unlock();
                    }

                    createDeclaration = true;
                }
            }
            else if(m_naBuffer != null) {
                // An attribute set to null since the last render drops its buffer, and the
                // declaration is rebuilt without its stream.
                m_naBuffer.Dispose();
                m_naBuffer = null;
                createDeclaration = true;
            }

            if(this.HasColors) {
                if(m_caDirty) {
                    m_caBuffer?.Dispose();
                    m_caBuffer = null;
                    m_caDirty = false;
                }

                if(m_caBuffer == null) {
                    m_caBuffer = new VertexBuffer(typeof(C4b), this.Colors.Length, DX9Device.Device, Usage.WriteOnly, VertexFormats.Diffuse, Pool.Managed);
                    using(var stream = m_caBuffer.Lock(0, 0, LockFlags.None)) {
                        stream.Write(m_ca);
                        m_caBuffer.Unlock();
                    }

                    createDeclaration = true;
                }
            }
            else if(m_caBuffer != null) {
                m_caBuffer.Dispose();
                m_caBuffer = null;
                createDeclaration = true;
            }

            if(this.HasTexCoords0) {
                if(m_tc0aDirty) {
                    m_tc0aBuffer?.Dispose();
                    m_tc0aBuffer = null;
                    m_tc0aDirty = false;
                }

                if(m_tc0aBuffer == null) {
                    m_tc0aBuffer = new VertexBuffer(typeof(V2f), this.TexCoords0.Length, DX9Device.Device, Usage.WriteOnly, VertexFormats.None, Pool.Managed);
                    using(var stream = m_tc0aBuffer.Lock(0, 0, LockFlags.None)) {
                        stream.Write(m_tc0a);
                        m_tc0aBuffer.Unlock();
                    }

                    createDeclaration = true;
                }
            }
            else if(m_tc0aBuffer != null) {
                m_tc0aBuffer.Dispose();
                m_tc0aBuffer = null;
                createDeclaration = true;
            }

            if(this.HasTexCoords1) {
                if(m_tc1aDirty) {
                    m_tc1aBuffer?.Dispose();
                    m_tc1aBuffer = null;
                    m_tc1aDirty = false;
                }

                if(m_tc1aBuffer == null) {
                    m_tc1aBuffer = new VertexBuffer(typeof(V2f), this.TexCoords1.Length, DX9Device.Device, Usage.WriteOnly, VertexFormats.Texture1, Pool.Managed);
                    using(var stream = m_tc1aBuffer.Lock(0, 0, LockFlags.None)) {
                        stream.Write(m_tc1a);
                        m_tc1aBuffer.Unlock();
                    }

                    createDeclaration = true;
                }
            }
            else if(m_tc1aBuffer != null) {
                m_tc1aBuffer.Dispose();
                m_tc1aBuffer = null;
                createDeclaration = true;
            }

            // Elements are added in stream order 0 to 4, each at offset 0 of its own stream, and
            // only for attributes present now, so the declaration matches the streams Render
            // binds.
            if(createDeclaration) {
                List<VertexElement> elements = new List<VertexElement>();

                if(this.HasPositions) {
                    elements.Add(new VertexElement(0, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Position, 0));
                }
                if(this.HasNormals) {
                    elements.Add(new VertexElement(1, 0, DeclarationType.Float3, DeclarationMethod.Default, DeclarationUsage.Normal, 0));
                }
                if(this.HasColors) {
                    elements.Add(new VertexElement(2, 0, DeclarationType.Color, DeclarationMethod.Default, DeclarationUsage.Color, 0));
                }
                if(this.HasTexCoords0) {
                    // Both texture sets use the TextureCoordinate semantic and are told apart by
                    // UsageIndex, which is 0 here and 1 for the second set.
                    var element = new VertexElement(3, 0, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0);
                    element.UsageIndex = 0;
                    elements.Add(element);
                }
                if(this.HasTexCoords1) {
                    var element = new VertexElement(4, 0, DeclarationType.Float2, DeclarationMethod.Default, DeclarationUsage.TextureCoordinate, 0);
                    element.UsageIndex = 1;
                    elements.Add(element);
                }

                // The end marker closes the element array, as Direct3D requires for a declaration.
                elements.Add(VertexElement.VertexDeclarationEnd);

                // The previous declaration is released before the new one replaces it.
                m_vertexDeclaration?.Dispose();
                m_vertexDeclaration = new VertexDeclaration(DX9Device.Device, elements.ToArray());
            }

            // With no indices, Positions must be non-null here, because its Length is read.
            Int32 vertexCount = HasIndices ? this.Indices.Length : this.Positions.Length;

            // For 6 vertices the count is 6 points, 3 lines in a list, 5 in a strip, 2 triangles
            // in a list, and 4 in a strip or fan. Integer division drops leftover vertices, so 7
            // vertices as a triangle list still give 2 triangles.
            switch(m_mode) {
                case PrimitiveType.PointList:
                    m_primitiveCount = vertexCount;
                    break;
                case PrimitiveType.LineList:
                    m_primitiveCount = vertexCount / 2;
                    break;
                case PrimitiveType.LineStrip:
                    m_primitiveCount = vertexCount - 1;
                    break;
                case PrimitiveType.TriangleList:
                    m_primitiveCount = vertexCount / 3;
                    break;
                case PrimitiveType.TriangleStrip:
                    m_primitiveCount = vertexCount - 2;
                    break;
                case PrimitiveType.TriangleFan:
                    m_primitiveCount = vertexCount - 2;
                    break;
                default:
                    throw new Exception();
            }
        }
    }
}
