using System;
using System.Collections.Generic;
using AForge;

namespace LightgunMono
{
    /// <summary>
    /// The perspective transform between the camera image and the screen, taken as a CamWidth x CamHeight rectangle.
    /// ArrangedPoints are the screen's corners in the camera image as GetXYPercentagesMatrix and WorkOutCentreOfQuad
    /// arrange them: the corner at 0%,0%, the one at 100%,0% (along the first percentage), at 100%,100% and at 0%,100%.
    /// For a gun held upright these are the image's top left, top right, bottom right and bottom left of the screen.
    /// </summary>
    public static class Transforms
    {
        /// <summary>
        /// Where the camera point (CentreX, CentreY) falls on the screen, in percent of its width and height.
        /// </summary>
        public static double[] GetXYBack(List<IntPoint> ArrangedPoints, double CentreX, double CentreY, int CamWidth, int CamHeight)
        {
            // Inverting the screen-to-camera map turns a camera pixel into u and v, fractions of
            // the screen. Example: corners (0,0), (400,0), (400,300), (0,300) and the point
            // (200,150) give u = v = 0.5, returned as 50, 50.
            double[] Matrix = ScreenToCamera(ArrangedPoints);
            //solve CentreX = (a*u + b*v + c) / (g*u + h*v + 1) and CentreY = (d*u + e*v + f) / (g*u + h*v + 1) for u and v
            double RowOneU = Matrix[0] - Matrix[6] * CentreX;
            double RowOneV = Matrix[1] - Matrix[7] * CentreX;
            double RowOneResult = CentreX - Matrix[2];
            double RowTwoU = Matrix[3] - Matrix[6] * CentreY;
            double RowTwoV = Matrix[4] - Matrix[7] * CentreY;
            double RowTwoResult = CentreY - Matrix[5];
            // A zero determinant makes the double divisions below give infinity or NaN rather than
            // throw.
            double Determinant = RowOneU * RowTwoV - RowOneV * RowTwoU;
            double ScreenU = (RowOneResult * RowTwoV - RowOneV * RowTwoResult) / Determinant;
            double ScreenV = (RowOneU * RowTwoResult - RowOneResult * RowTwoU) / Determinant;
            return new double[] { ScreenU * 100, ScreenV * 100 };
        }

        /// <summary>
        /// The camera position of the screen point that lies OffsetX and OffsetY percent of the screen away from the screen point (CentreX, CentreY).
        /// </summary>
        public static double[] TransformSinglePoint(List<IntPoint> ArrangedPoints, double OffsetX, double OffsetY, double CentreX, double CentreY, int CamWidth, int CamHeight)
        {
            double[] Matrix = ScreenToCamera(ArrangedPoints);
            // CentreX and CentreY are in CamWidth and CamHeight units. Example: CentreX 320,
            // OffsetX 10 and CamWidth 640 give u = (320 + 64) / 640 = 0.6.
            double ScreenU = (CentreX + OffsetX / 100 * CamWidth) / CamWidth;
            double ScreenV = (CentreY + OffsetY / 100 * CamHeight) / CamHeight;
            double Divisor = Matrix[6] * ScreenU + Matrix[7] * ScreenV + 1;
            return new double[] { (Matrix[0] * ScreenU + Matrix[1] * ScreenV + Matrix[2]) / Divisor, (Matrix[3] * ScreenU + Matrix[4] * ScreenV + Matrix[5]) / Divisor };
        }

        /// <summary>
        /// a..h of the projective map from the screen's unit square (u across, v down) to the camera's quadrilateral.
        /// </summary>
        static double[] ScreenToCamera(List<IntPoint> ArrangedPoints)
        {
            // ArrangedPoints needs at least four points in the class's corner order. With fewer,
            // the indexer throws ArgumentOutOfRangeException.
            IntPoint TopLeft = ArrangedPoints[0];
            IntPoint TopRight = ArrangedPoints[1];
            IntPoint BottomRight = ArrangedPoints[2];
            IntPoint BottomLeft = ArrangedPoints[3];
            // SumX and SumY are zero for a parallelogram, so g and h are zero and the map is
            // affine. For the 400 x 300 rectangle above this gives a = 400, e = 300, and every
            // other entry 0.
            double SumX = TopLeft.X - TopRight.X + BottomRight.X - BottomLeft.X;
            double SumY = TopLeft.Y - TopRight.Y + BottomRight.Y - BottomLeft.Y;
            double RightX = TopRight.X - BottomRight.X;
            double RightY = TopRight.Y - BottomRight.Y;
            double BottomX = BottomLeft.X - BottomRight.X;
            double BottomY = BottomLeft.Y - BottomRight.Y;
            // The denominator is zero when the right and bottom edges are parallel, as in a
            // degenerate quad. g and h then become infinite or NaN.
            double Denominator = RightX * BottomY - BottomX * RightY;
            double g = (SumX * BottomY - BottomX * SumY) / Denominator;
            double h = (RightX * SumY - SumX * RightY) / Denominator;
            return new double[]
            {
                TopRight.X - TopLeft.X + g * TopRight.X, BottomLeft.X - TopLeft.X + h * BottomLeft.X, TopLeft.X,
                TopRight.Y - TopLeft.Y + g * TopRight.Y, BottomLeft.Y - TopLeft.Y + h * BottomLeft.Y, TopLeft.Y,
                g, h
            };
        }
    }
}
