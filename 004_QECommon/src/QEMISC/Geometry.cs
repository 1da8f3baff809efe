using System.Runtime.InteropServices;

namespace QEMISC
{
    [StructLayout(LayoutKind.Sequential)]
    public struct POINT
    {
        public double X;
        public double Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SIZE
    {
        public double Width;
        public double Height;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public POINT Origin;
        public SIZE Size;
    }
}
