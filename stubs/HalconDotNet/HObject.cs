// Stand-in for HALCON's iconic objects (HObject, HImage in HalconDotNet), which no registry here
// serves. An object holds zero or more elements: images, regions or XLD contours.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace HalconDotNet
{
    [Serializable]
    public class HObject : IDisposable
    {
        // Null while the object is not initialized or after Dispose: operators then throw.
        List<object> elements;
        [NonSerialized] List<GCHandle> pins;

        public HObject() { }
        internal HObject(List<object> elements) { this.elements = elements; }
        ~HObject() { Unpin(); }

        internal List<object> Elements =>
            elements ?? throw new InvalidOperationException("HALCON object not initialized or disposed");

        internal void Set(List<object> e) { Unpin(); elements = e; }

        // Keeps a plane at a fixed address until the object is disposed.
        internal IntPtr Pin(byte[] plane)
        {
            GCHandle h = GCHandle.Alloc(plane, GCHandleType.Pinned);
            (pins ?? (pins = new List<GCHandle>())).Add(h);
            return h.AddrOfPinnedObject();
        }

        void Unpin()
        {
            if (pins == null) return;
            foreach (GCHandle h in pins) h.Free();
            pins = null;
        }

        public void Dispose()
        {
            Unpin();
            elements = null;
        }

        // index counts from 1; num -1 takes all elements from index on.
        public HObject CopyObj(int index, int num)
        {
            List<object> e = Elements;
            return new HObject(e.GetRange(index - 1, num < 0 ? e.Count - index + 1 : num));
        }
    }

    [Serializable]
    public class HImage : HObject
    {
        public HImage() { }
        public HImage(HImage image) : base(new List<object>(image.Elements)) { }

        public void GenImage1(string type, int width, int height, IntPtr pixelPointer)
        {
            HOperatorSet.GenImage1(out HObject image, type, width, height, pixelPointer);
            Set(image.Elements);
        }
    }

    // A region: the pixels set in a mask over a box, or, when Inverted, every pixel outside them
    // (a complement, which has no bounds while regions are not clipped).
    [Serializable]
    internal sealed class RegionData
    {
        internal readonly int R0, C0, H, W;
        internal readonly bool[] M;
        internal bool Inverted;

        internal RegionData(int r0, int c0, int r1, int c1, Func<int, int, bool> inside)
        {
            R0 = r0; C0 = c0; H = Math.Max(0, r1 - r0 + 1); W = Math.Max(0, c1 - c0 + 1);
            M = new bool[H * W];
            for (int r = 0; r < H; r++)
                for (int c = 0; c < W; c++)
                    M[r * W + c] = inside(r + R0, c + C0);
        }

        internal bool Contains(int r, int c) =>
            (r >= R0 && r < R0 + H && c >= C0 && c < C0 + W && M[(r - R0) * W + c - C0]) != Inverted;

        internal IEnumerable<(int r, int c)> Pixels()
        {
            for (int r = 0; r < H; r++)
                for (int c = 0; c < W; c++)
                    if (M[r * W + c]) yield return (r + R0, c + C0);
        }
    }

    // An image: byte planes of Width*Height pixels without padding, and its domain.
    [Serializable]
    internal sealed class ImageData
    {
        internal int Width, Height;
        internal byte[][] Planes;
        internal RegionData Domain;

        internal ImageData(int width, int height, byte[][] planes, RegionData domain = null)
        {
            Width = width; Height = height; Planes = planes;
            Domain = domain ?? new RegionData(0, 0, height - 1, width - 1, (r, c) => true);
        }

        internal byte this[int r, int c] => Planes[0][r * Width + c];
    }

    // An XLD contour: a polygon of subpixel points.
    [Serializable]
    internal sealed class ContourData
    {
        internal double[] Rows, Cols;
        internal ContourData(double[] rows, double[] cols) { Rows = rows; Cols = cols; }
    }
}
