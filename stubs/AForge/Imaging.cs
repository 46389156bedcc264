// Stand-in for AForge.NET's AForge.Imaging, which no package registry here serves.
// Only the members that Lightgun.cs calls, written from how it calls them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AForge.Imaging
{
    public enum ObjectsOrder
    {
        Size
    }

    public class Blob
    {
        public Rectangle Rectangle;
        internal int ID;
        internal int Area;
    }

    /// <summary>
    /// Finds the objects of an 8-bit image: every non-zero pixel belongs to one, and touching pixels
    /// (diagonals included) make one object.
    /// </summary>
    public class BlobCounter
    {
        public bool FilterBlobs = false;
        public int MinWidth = 1;
        public int MinHeight = 1;
        public bool CoupledSizeFiltering = false;
        public ObjectsOrder ObjectsOrder = ObjectsOrder.Size;

        int ImageWidth;
        int ImageHeight;
        int[] Labels;
        List<Blob> Blobs = new List<Blob>();

        public unsafe void ProcessImage(BitmapData image)
        {
            ImageWidth = image.Width;
            ImageHeight = image.Height;
            Labels = new int[ImageWidth * ImageHeight];
            Blobs = new List<Blob>();
            byte* Pixels = (byte*)image.Pointer;
            Stack<int> ToVisit = new Stack<int>();
            for (int y = 0; y < ImageHeight; y++)
            {
                for (int x = 0; x < ImageWidth; x++)
                {
                    // Only the first byte of each pixel is read and PixelWidth is ignored, unlike
                    // AForge, whose BlobCounter also reads 24- and 32-bit colour images.
                    if (Pixels[y * image.Stride + x] == 0 || Labels[y * ImageWidth + x] != 0) continue;
                    Blob NewBlob = new Blob();
                    NewBlob.ID = Blobs.Count + 1;
                    int Left = x, Right = x, Top = y, Bottom = y;
                    Labels[y * ImageWidth + x] = NewBlob.ID;
                    ToVisit.Push(y * ImageWidth + x);
                    while (ToVisit.Count > 0)
                    {
                        int Index = ToVisit.Pop();
                        int PixelX = Index % ImageWidth;
                        int PixelY = Index / ImageWidth;
                        NewBlob.Area++;
                        Left = System.Math.Min(Left, PixelX);
                        Right = System.Math.Max(Right, PixelX);
                        Top = System.Math.Min(Top, PixelY);
                        Bottom = System.Math.Max(Bottom, PixelY);
                        for (int NeighbourY = System.Math.Max(PixelY - 1, 0); NeighbourY <= System.Math.Min(PixelY + 1, ImageHeight - 1); NeighbourY++)
                        {
                            for (int NeighbourX = System.Math.Max(PixelX - 1, 0); NeighbourX <= System.Math.Min(PixelX + 1, ImageWidth - 1); NeighbourX++)
                            {
                                int NeighbourIndex = NeighbourY * ImageWidth + NeighbourX;
                                if (Labels[NeighbourIndex] == 0 && Pixels[NeighbourY * image.Stride + NeighbourX] != 0)
                                {
                                    Labels[NeighbourIndex] = NewBlob.ID;
                                    ToVisit.Push(NeighbourIndex);
                                }
                            }
                        }
                    }
                    NewBlob.Rectangle = new Rectangle(Left, Top, Right - Left + 1, Bottom - Top + 1);
                    Blobs.Add(NewBlob);
                }
            }
            if (FilterBlobs)
            {
                Blobs = Blobs.Where(b => !(CoupledSizeFiltering
                    ? b.Rectangle.Width < MinWidth && b.Rectangle.Height < MinHeight
                    : b.Rectangle.Width < MinWidth || b.Rectangle.Height < MinHeight)).ToList();
            }
            // Sorts by pixel count, unlike AForge, where ObjectsOrder.Size sorts by bounding
            // rectangle area and a separate Area order sorts by pixel count.
            if (ObjectsOrder == ObjectsOrder.Size) Blobs = Blobs.OrderByDescending(b => b.Area).ToList();
        }

        public Blob[] GetObjectsInformation()
        {
            return Blobs.ToArray();
        }

        /// <summary>
        /// The blob's outline: the leftmost and rightmost pixel of each of its rows and the topmost and
        /// bottommost pixel of each of its columns, each point once.
        /// </summary>
        public List<IntPoint> GetBlobsEdgePoints(Blob blob)
        {
            Rectangle Box = blob.Rectangle;
            HashSet<long> Seen = new HashSet<long>();
            List<IntPoint> EdgePoints = new List<IntPoint>();
            int[] ColumnTop = Enumerable.Repeat(-1, Box.Width).ToArray();
            int[] ColumnBottom = new int[Box.Width];
            for (int y = Box.Top; y < Box.Bottom; y++)
            {
                int RowLeft = -1, RowRight = -1;
                for (int x = Box.Left; x < Box.Right; x++)
                {
                    if (Labels[y * ImageWidth + x] != blob.ID) continue;
                    if (RowLeft == -1) RowLeft = x;
                    RowRight = x;
                    if (ColumnTop[x - Box.Left] == -1) ColumnTop[x - Box.Left] = y;
                    ColumnBottom[x - Box.Left] = y;
                }
                if (RowLeft == -1) continue;
                AddEdgePoint(EdgePoints, Seen, RowLeft, y);
                AddEdgePoint(EdgePoints, Seen, RowRight, y);
            }
            for (int x = 0; x < Box.Width; x++)
            {
                if (ColumnTop[x] == -1) continue;
                AddEdgePoint(EdgePoints, Seen, Box.Left + x, ColumnTop[x]);
                AddEdgePoint(EdgePoints, Seen, Box.Left + x, ColumnBottom[x]);
            }
            return EdgePoints;
        }

        static void AddEdgePoint(List<IntPoint> edgePoints, HashSet<long> seen, int x, int y)
        {
            if (seen.Add(((long)y << 32) | (uint)x)) edgePoints.Add(new IntPoint(x, y));
        }
    }
}
