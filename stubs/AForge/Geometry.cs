// Stand-in for AForge.NET's AForge.Math.Geometry, which no package registry here serves.
// Only the members that Lightgun.cs calls, written from how it calls them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace AForge.Math.Geometry
{
    public enum PolygonSubType
    {
        Unknown,
        Trapezoid,
        Parallelogram,
        Rectangle,
        Rhombus,
        Square
    }

    public class SimpleShapeChecker
    {
        // A corner or an edge point may stray this share of the shape's mean size (at least a pixel) from a side.
        const double RelativeDistortionLimit = 0.03;
        const double AngleLimitDegrees = 7;
        const double RelativeLengthLimit = 0.1;

        /// <summary>
        /// The corners are the vertices of the points' convex hull less those that lie within the tolerance of
        /// the line between their neighbours; true when the edge points lie within it of the polygon's sides on
        /// average, as do those of a border that runs off the image once the image's corner is added to them.
        /// </summary>
        public bool IsConvexPolygon(List<IntPoint> edgePoints, out List<IntPoint> corners)
        {
            corners = new List<IntPoint>();
            if (edgePoints.Count < 3) return false;
            double MeanSize = (edgePoints.Max(p => p.X) - edgePoints.Min(p => p.X) + edgePoints.Max(p => p.Y) - edgePoints.Min(p => p.Y)) / 2.0;
            // The floor here is 1 pixel, where AForge's SimpleShapeChecker defaults its minimum
            // acceptable distortion to 0.5, so small shapes are allowed more error in this stub.
            double Tolerance = System.Math.Max(1, MeanSize * RelativeDistortionLimit);

            List<IntPoint> OrderedPoints = edgePoints.OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            List<IntPoint> Hull = new List<IntPoint>();
            for (int Pass = 0; Pass < 2; Pass++)
            {
                int Start = Hull.Count;
                foreach (IntPoint Point in OrderedPoints)
                {
                    while (Hull.Count >= Start + 2 && Cross(Hull[Hull.Count - 2], Hull[Hull.Count - 1], Point) <= 0) Hull.RemoveAt(Hull.Count - 1);
                    Hull.Add(Point);
                }
                Hull.RemoveAt(Hull.Count - 1);
                OrderedPoints.Reverse();
            }

            while (Hull.Count > 3)
            {
                int Flattest = -1;
                double FlattestDistance = Tolerance;
                for (int i = 0; i < Hull.Count; i++)
                {
                    double Distance = DistanceToLine(Hull[i], Hull[(i + Hull.Count - 1) % Hull.Count], Hull[(i + 1) % Hull.Count]);
                    if (Distance < FlattestDistance)
                    {
                        Flattest = i;
                        FlattestDistance = Distance;
                    }
                }
                if (Flattest == -1) break;
                Hull.RemoveAt(Flattest);
            }
            corners = Hull;
            if (corners.Count < 3) return false;

            double TotalDistance = 0;
            foreach (IntPoint Point in edgePoints)
            {
                double Nearest = double.MaxValue;
                for (int i = 0; i < corners.Count; i++)
                {
                    Nearest = System.Math.Min(Nearest, DistanceToSegment(Point, corners[i], corners[(i + 1) % corners.Count]));
                }
                TotalDistance += Nearest;
            }
            return TotalDistance / edgePoints.Count <= Tolerance;
        }

        /// <summary>
        /// Classifies a quadrilateral by its sides' directions and lengths.
        /// </summary>
        public PolygonSubType CheckPolygonSubType(List<IntPoint> corners)
        {
            // Three corners give Unknown here, unlike AForge, whose PolygonSubType also has
            // triangle subtypes that CheckPolygonSubType returns for triangles.
            if (corners.Count != 4) return PolygonSubType.Unknown;
            double[][] Sides = new double[4][];
            for (int i = 0; i < 4; i++)
            {
                Sides[i] = new double[] { corners[(i + 1) % 4].X - corners[i].X, corners[(i + 1) % 4].Y - corners[i].Y };
            }
            double AngleLimit = System.Math.Sin(AngleLimitDegrees * System.Math.PI / 180);
            bool FirstPairParallel = System.Math.Abs(SineBetween(Sides[0], Sides[2])) <= AngleLimit;
            bool SecondPairParallel = System.Math.Abs(SineBetween(Sides[1], Sides[3])) <= AngleLimit;
            if (!FirstPairParallel && !SecondPairParallel) return PolygonSubType.Unknown;
            if (!FirstPairParallel || !SecondPairParallel) return PolygonSubType.Trapezoid;

            double FirstLength = Length(Sides[0]);
            double SecondLength = Length(Sides[1]);
            bool RightAngled = System.Math.Abs(Sides[0][0] * Sides[1][0] + Sides[0][1] * Sides[1][1]) / (FirstLength * SecondLength) <= AngleLimit;
            bool EqualSides = System.Math.Abs(FirstLength - SecondLength) <= RelativeLengthLimit * System.Math.Max(FirstLength, SecondLength);
            if (RightAngled && EqualSides) return PolygonSubType.Square;
            if (RightAngled) return PolygonSubType.Rectangle;
            if (EqualSides) return PolygonSubType.Rhombus;
            return PolygonSubType.Parallelogram;
        }

        static double Cross(IntPoint a, IntPoint b, IntPoint c)
        {
            return (double)(b.X - a.X) * (c.Y - a.Y) - (double)(b.Y - a.Y) * (c.X - a.X);
        }

        static double Length(double[] side)
        {
            return System.Math.Sqrt(side[0] * side[0] + side[1] * side[1]);
        }

        static double SineBetween(double[] a, double[] b)
        {
            return (a[0] * b[1] - a[1] * b[0]) / (Length(a) * Length(b));
        }

        static double DistanceToLine(IntPoint point, IntPoint a, IntPoint b)
        {
            double LineLength = System.Math.Sqrt((double)(b.X - a.X) * (b.X - a.X) + (double)(b.Y - a.Y) * (b.Y - a.Y));
            if (LineLength == 0) return System.Math.Sqrt((double)(point.X - a.X) * (point.X - a.X) + (double)(point.Y - a.Y) * (point.Y - a.Y));
            return System.Math.Abs(Cross(a, b, point)) / LineLength;
        }

        static double DistanceToSegment(IntPoint point, IntPoint a, IntPoint b)
        {
            double DeltaX = b.X - a.X, DeltaY = b.Y - a.Y;
            double LengthSquared = DeltaX * DeltaX + DeltaY * DeltaY;
            double Along = LengthSquared == 0 ? 0 : System.Math.Max(0, System.Math.Min(1, ((point.X - a.X) * DeltaX + (point.Y - a.Y) * DeltaY) / LengthSquared));
            double NearestX = a.X + Along * DeltaX - point.X, NearestY = a.Y + Along * DeltaY - point.Y;
            return System.Math.Sqrt(NearestX * NearestX + NearestY * NearestY);
        }
    }
}
