/*
 * Static holder for the shared Direct3D device that geometry sets use for buffers and drawing.
 */
using Microsoft.DirectX.Direct3D;

namespace Aardvark.GPU.DX9 {

    public static class DX9Device {

        private static Device s_device;

        public static Device Device { get { return s_device; } set { s_device = value; } }
    }
}
