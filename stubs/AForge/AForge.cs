// Stand-in for AForge.NET (namespace AForge), which no package registry here serves.
// Only the members that Lightgun.cs calls, written from how it calls them.
using System;
using System.Runtime.InteropServices;

namespace AForge
{
    public struct IntPoint
    {
        public int X;
        public int Y;
        public IntPoint(int x, int y)
        {
            X = x;
            Y = y;
        }
    }

    public struct Rectangle
    {
        public int Left;
        public int Top;
        public int Width;
        public int Height;
        public Rectangle(int x, int y, int width, int height)
        {
            Left = x;
            Top = y;
            Width = width;
            Height = height;
        }
        public int Right
        {
            get { return Left + Width; }
        }
        public int Bottom
        {
            get { return Top + Height; }
        }
    }

    public enum ImageLockMode
    {
        ReadWrite
    }

    /// <summary>
    /// Pixel memory that Lightgun can point anywhere, such as at a camera frame.
    /// </summary>
    public class BitmapData
    {
        public IntPtr Pointer;
        public int Width;
        public int Height;
        public int Stride;
        public int PixelWidth;
    }

    /// <summary>
    /// An image of Width x Height pixels that owns its pixel memory; LockBits pins it, UnlockBits releases it.
    /// </summary>
    public class Bitmap
    {
        public int Width;
        public int Height;
        public int PixelWidth;
        public int Stride;
        byte[] Pixels;
        GCHandle PixelsHandle;

        public Bitmap(int width, int height, int bytesPerPixel)
        {
            Width = width;
            Height = height;
            PixelWidth = bytesPerPixel;
            Stride = width * bytesPerPixel;
            Pixels = new byte[width * height * bytesPerPixel];
        }
        public BitmapData LockBits(Rectangle rect, ImageLockMode mode)
        {
            if (!PixelsHandle.IsAllocated) PixelsHandle = GCHandle.Alloc(Pixels, GCHandleType.Pinned);
            BitmapData Data = new BitmapData();
            Data.Pointer = PixelsHandle.AddrOfPinnedObject() + rect.Top * Stride + rect.Left * PixelWidth;
            Data.Width = rect.Width;
            Data.Height = rect.Height;
            Data.Stride = Stride;
            Data.PixelWidth = PixelWidth;
            return Data;
        }
        public void UnlockBits(BitmapData data)
        {
            if (PixelsHandle.IsAllocated) PixelsHandle.Free();
        }
    }
}
