using System;

namespace Aardvark.Sdk {
    /// <summary>
    /// What the kernel and the cameras use of the window the scene is drawn in.
    /// </summary>
    public interface IRenderForm {
        float AspectRatio { get; }
        void PreRender();
        void PostRender();
        event EventHandler RenderingRequired;
    }

    public interface ISimpleGeometricSet {
    }

    public enum PrimitiveMode {
        PointList,
        LineList,
        LineStrip,
        TriangleList,
        TriangleStrip,
        TriangleFan
    }
}

namespace Aardvark.Sdk.UI {
    public class MatrixStack {
    }
}
