// A stand-in for Managed DirectX 9 that keeps state and draws nothing; its audio plays nothing.
using System.IO;

namespace Microsoft.DirectX.AudioVideoPlayback
{
    public class Audio
    {
        /// <summary>Throws FileNotFoundException for a missing file, as loading it would fail.</summary>
        public Audio(string fileName)
        {
            if (!File.Exists(fileName))
                throw new FileNotFoundException("Audio file not found.", fileName);
        }

        public void Play() { }
    }
}
