// Stand-in for Unity's Screen, Resolution and RefreshRate (UnityEngine): a virtual display with a few 60 Hz modes.
namespace UnityEngine
{
    public struct RefreshRate
    {
        public uint numerator;
        public uint denominator;
        public double value { get { return denominator == 0 ? 0.0 : (double)numerator / denominator; } }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public RefreshRate refreshRateRatio;
    }

    public sealed class Screen
    {
        private static readonly Resolution[] modes = { Mode(1280, 720), Mode(1600, 900), Mode(1920, 1080) };
        private static Resolution current = modes[modes.Length - 1];

        public static bool fullScreen = true;

        public static Resolution[] resolutions { get { return (Resolution[])modes.Clone(); } }
        public static Resolution currentResolution { get { return current; } }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            // This takes effect at once here, in any mode. Unity switches only when the frame
            // ends, and in windowed mode its currentResolution reports the desktop.
            current = new Resolution { width = width, height = height, refreshRateRatio = current.refreshRateRatio };
            fullScreen = fullscreen;
        }

        private static Resolution Mode(int w, int h)
        {
            return new Resolution { width = w, height = h, refreshRateRatio = new RefreshRate { numerator = 60, denominator = 1 } };
        }
    }
}
