/*
 * Checks the perspective maths and the screen-border search against screens drawn by Screen at
 * known positions. The transform tests build corner lists from Screen.Map and check that
 * Transforms.GetXYBack returns the percentages a point was placed at, and that
 * TransformSinglePoint undoes it. The border tests register the StandInGun's port in the settings
 * before a Driver is created and connected. They then run two written frames, wait for two
 * reported positions and check the last one along with a Driver flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AForge;
using Xunit;

namespace LightgunMono.Tests
{
    /// <summary>
    /// The rules that the jobs rest on: the perspective transform, and finding the screen's border.
    /// </summary>
    public class RuleTests
    {
        // Corners in the order that GetXYPercentagesMatrix arranges them for a gun held upright.
        static List<IntPoint> Corners(Screen Seen)
        {
            // Maps the unit square's corners through Seen and rounds them to whole pixels, so the
            // corners carry up to half a pixel of error.
            return new[] { Seen.Map(0, 0), Seen.Map(1, 0), Seen.Map(1, 1), Seen.Map(0, 1) }
                .Select(p => new IntPoint((int)Math.Round(p[0]), (int)Math.Round(p[1]))).ToList();
        }

        static void AssertPercentages(double[] Percentages, double X, double Y)
        {
            // A tolerance of 0.3 percentage points absorbs the rounding of the corners.
            Assert.InRange(Percentages[0], X - 0.3, X + 0.3);
            Assert.InRange(Percentages[1], Y - 0.3, Y + 0.3);
        }

        [Fact]
        public void ScreenSeenHeadOnGivesItsCentreAndCorners()
        {
            List<IntPoint> HeadOn = Corners(new Screen(400, 300, 0, 0, 0.5, 0.5));
            AssertPercentages(Transforms.GetXYBack(HeadOn, 320, 240, 640, 480), 50, 50);
            AssertPercentages(Transforms.GetXYBack(HeadOn, HeadOn[0].X, HeadOn[0].Y, 640, 480), 0, 0);
            AssertPercentages(Transforms.GetXYBack(HeadOn, HeadOn[2].X, HeadOn[2].Y, 640, 480), 100, 100);
        }

        [Fact]
        public void ScreenSeenInPerspectiveGivesThePointsTruePercentages()
        {
            Screen Seen = new Screen(420, 300, 0.3, 0.1, 0.3, 0.4);
            double[] Point = Seen.Map(0.7, 0.2);
            AssertPercentages(Transforms.GetXYBack(Corners(Seen), Point[0], Point[1], 640, 480), 70, 20);
            //off the screen, below 0 or above 100
            Point = Seen.Map(1.2, -0.1);
            AssertPercentages(Transforms.GetXYBack(Corners(Seen), Point[0], Point[1], 640, 480), 120, -10);
        }

        [Fact]
        public void TransformSinglePointAndGetXYBackUndoEachOtherAtAnyScale()
        {
            List<IntPoint> Seen = Corners(new Screen(420, 300, 0.3, 0.1, 0.3, 0.4));
            // Offsets of 20 and -10 from the centre 320,240 come back as 70 and 40 percent, that
            // is 50+20 and 50-10.
            double[] Camera = Transforms.TransformSinglePoint(Seen, 20, -10, 320, 240, 640, 480);
            AssertPercentages(Transforms.GetXYBack(Seen, Camera[0], Camera[1], 640, 480), 70, 40);
            // Doubling the corners and the image size must double the camera point, yet give the
            // same percentages.
            List<IntPoint> Doubled = Seen.Select(p => new IntPoint(p.X * 2, p.Y * 2)).ToList();
            double[] DoubledCamera = Transforms.TransformSinglePoint(Doubled, 20, -10, 640, 480, 1280, 960);
            AssertPercentages(DoubledCamera, Camera[0] * 2, Camera[1] * 2);
            AssertPercentages(Transforms.GetXYBack(Doubled, Camera[0] * 2, Camera[1] * 2, 640, 480), 70, 40);
        }

        [Fact]
        public void BorderRunningOffTheImageIsMeasuredAgainstTheLastFullScreen()
        {
            using (StandInGun Gun = new StandInGun(JobTests.UpsideDownCamera))
            {
                // The port is set before the Driver is built and connected.
                Driver.Settings("SerialPortWrite", Gun.Port);
                Driver Player = new Driver();
                Player.Connect();
                //the whole screen, then the gun closer to its top left, so that its border runs off the image's edges
                string Frames = Screen.WriteFrames(new[] { new Screen(600, 440, 0, 0, 0.5, 0.5) }, new[] { new Screen(600, 440, 0, 0, 0.3, 0.3) });
                Player.Run(Frames, 2);
                // Blocks until the gun has received one position per frame.
                Driver.WaitUntil(() => Gun.Positions.Count == 2);
                // The second frame's border runs off the image, so it must not count as a full
                // match.
                Assert.False((bool)Player["boolGotFullMatch"]);
                // The expected values are the 30 percent placement counted back from 100.
                JobTests.AssertPosition(Gun.Positions.Last(), 100 - 30, 100 - 30 - 4.9);
            }
        }

        [Fact]
        public void ReducedSearchWindowFollowsTheScreenAndIgnoresWhatLiesOutside()
        {
            using (StandInGun Gun = new StandInGun(JobTests.UpsideDownCamera))
            {
                Driver.Settings("SerialPortWrite", Gun.Port);
                Driver Player = new Driver();
                Player.Connect();
                //the screen, then the screen moved a little with a bigger bright frame beside it, outside the window
                Screen Bigger = new Screen(160, 460, 0, 0, 0.5, 0.5, false, 550, 240);
                string Frames = Screen.WriteFrames(new[] { new Screen(200, 150, 0, 0, 0.5, 0.5) }, new[] { new Screen(200, 150, 0, 0, 0.4, 0.6), Bigger });
                Player.Run(Frames, 2);
                Driver.WaitUntil(() => Gun.Positions.Count == 2);
                // This flag must be true after the second frame, which is found within the reduced
                // window.
                Assert.True((bool)Player["boolGotNewLastreadings"]);
                JobTests.AssertPosition(Gun.Positions.Last(), 100 - 40, 100 - 60 - 4.9);
            }
        }
    }
}
