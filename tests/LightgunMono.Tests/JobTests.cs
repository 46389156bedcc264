/*
 * Each test runs one job of the driver and checks it by what reaches the gun's port, the secondary
 * line or the console. Most tests follow one order: Driver.Settings points the ports at the
 * StandInGun processes, Connect opens them and sends the gun its settings, and Run plays rendered
 * frames through the camera and ends after a set number of frames. Screen.WriteFrames renders the
 * camera's view of a screen in perspective. Positions arrive as percentages scaled to 0..32767,
 * and AssertPosition compares them against the percent of the screen where the test aims.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace LightgunMono.Tests
{
    /// <summary>
    /// One test for each job of the driver, begun behind the licence and genuine-hardware checks.
    /// </summary>
    public class JobTests
    {
        // The driver takes a camera whose stored name has 12 letters or more as mounted upside down.
        public const string UpsideDownCamera = "LorlevikCam2023";
        /// <summary>
        /// At 11 letters this name is below the 12-letter threshold, so the driver treats this
        /// camera as upright and flips neither axis.
        /// </summary>
        public const string UprightCamera = "LorlevikCam";

        /// <summary>
        /// The factor 327.67 turns a percent into the 0..32767 range that the position commands
        /// use. The ±400 tolerance is about 1.2% of the screen. For example, 50% expects a value
        /// between 15983.5 and 16783.5.
        /// </summary>
        public static void AssertPosition(int[] Position, double PercentX, double PercentY)
        {
            Assert.InRange(Position[0], PercentX * 327.67 - 400, PercentX * 327.67 + 400);
            Assert.InRange(Position[1], PercentY * 327.67 - 400, PercentY * 327.67 + 400);
        }

        static string CentredScreen()
        {
            // A 400 x 300 screen with no keystone or skew. Its middle sits on the camera's aim
            // point (320, 240), so an upright gunsight offset is the only thing that moves the
            // result away from 50%, 50%.
            return Screen.WriteFrames(new[] { new Screen(400, 300, 0, 0, 0.5, 0.5) });
        }

        [Fact]
        public void StartRunsBothPlayersAndEndsWithoutAGun()
        {
            using (ConsoleCapture Output = new ConsoleCapture())
            {
                // Main runs on this thread and returns only after it has joined both player
                // threads. With no gun present, the console holds all the output by the next line.
                typeof(Lightgun).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
                string[] Lines = Output.Text.Split('\n').Select(l => l.Trim()).ToArray();
                Assert.Equal(2, Lines.Count(l => l.EndsWith("Couldn't find a lightgun at the target order")));
                // Main starts Player 2 only after Player 1's thread has ended without a gun, so
                // Player 1's exit must be logged before Player 2 picks its target.
                Assert.True(Array.IndexOf(Lines, "Exit Lightgun1") < Array.IndexOf(Lines, "Lightgun2 Target Lightgun Index 0"));
                Assert.Contains("Exit Lightgun2", Lines);
            }
        }

        [Fact]
        public void AimSendsWhereTheGunPointsOnAScreenSeenInPerspective()
        {
            using (StandInGun Gun = new StandInGun(UpsideDownCamera))
            {
                Driver.Settings("SerialPortWrite", Gun.Port);
                Driver Player = new Driver();
                Player.Connect();
                // Keystone 0.3 and skew 0.1 make the screen a true quadrilateral, and the aim
                // falls at 30% across and 40% down it.
                Player.Run(Screen.WriteFrames(new[] { new Screen(420, 300, 0.3, 0.1, 0.3, 0.4) }), 3);
                //the camera is upside down, and the gunsight lies 4.9% above it
                Driver.WaitUntil(() => Gun.Positions.Count == 3);
                // Turned upside down, 30% and 40% become 70% and 60%, and the sight offset then
                // gives 55.1%. In counts that is about 22937 and 18055.
                AssertPosition(Gun.Positions.Last(), 100 - 30, 100 - 40 - 4.9);
            }
        }

        [Fact]
        public void TwoPlayersUseTheirOwnSettingsAndGuns()
        {
            using (StandInGun Gun1 = new StandInGun(UpsideDownCamera))
            using (StandInGun Gun2 = new StandInGun(UpsideDownCamera))
            {
                // Only the P2 keys change, so any difference between the two guns must come from
                // Player 2 reading its own settings.
                Driver.Settings("SerialPortWrite", Gun1.Port, "SerialPortWriteP2", Gun2.Port, "CalibrateXP2", "10", "ButtonTriggerP2", "2");
                string Frames = CentredScreen();
                Driver Player1 = new Driver();
                Driver Player2 = new Driver(true);
                // Player 2 connects and runs on a second task while Player 1 runs here, so both
                // drivers share the frames folder and run at the same time, as Main runs them.
                Task Player2Run = Task.Run(() =>
                {
                    Player2.Connect();
                    Player2.Run(Frames, 5);
                });
                Player1.Connect();
                Player1.Run(Frames, 5);
                Player2Run.Wait();
                // The two guns must receive different values in the same settings command.
                Assert.Contains("60 0 100 0 255", Gun1.Received);
                Assert.Contains("60 0 100 0 254", Gun2.Received);
                // Positions travel through the gun process's output asynchronously, so the test
                // waits for all five to arrive before it reads the last one.
                Driver.WaitUntil(() => Gun2.Positions.Count == 5);
                AssertPosition(Gun1.Positions.Last(), 50, 50 - 4.9);
                //player 2 aims 10% of the image (16% of the screen) to the left, which the upside-down camera turns right
                AssertPosition(Gun2.Positions.Last(), 50 + 640 * 0.1 / 400 * 100, 50 - 4.9);
            }
        }

        [Fact]
        public void TestScreenEndsWhenTheGunPointsAtTheBottomRight()
        {
            using (StandInGun Gun = new StandInGun(UpsideDownCamera))
            using (ConsoleCapture Output = new ConsoleCapture())
            {
                Driver.Settings("SerialPortWrite", Gun.Port);
                Driver Player = new Driver();
                Player["boolEnableSDL"] = true;
                Player.Connect();
                // The aim falls near the screen's top left (3%, 2%), which the upside-down camera
                // turns to the bottom right. FrameCount 0 leaves Count untouched, so only the
                // driver's own test-screen check can end the loop.
                Player.Run(Screen.WriteFrames(new[] { new Screen(300, 220, 0.2, 0, 0.03, 0.02) }), 0);
                Assert.Equal(151, Player["Count"]);
                Assert.Contains("Lightgun1 calibration completed after pointing in the bottom right of the screen.", Output.Text);
            }
        }

        [Fact]
        public void TimedRunEndsAfter3600Frames()
        {
            using (StandInGun Gun = new StandInGun(UpsideDownCamera))
            using (ConsoleCapture Output = new ConsoleCapture())
            {
                Driver.Settings("SerialPortWrite", Gun.Port);
                Driver Player = new Driver();
                Player["boolOnlyRunForThirtySeconds"] = true;
                Player.Connect();
                // This is one frame with no screen in it, all black, so nothing is found, and only
                // the thirty-second limit (Count reaching 3601) can end the run.
                Player.Run(Screen.WriteFrames(new Screen[0]), 0);
                Assert.Equal(3601, Player["Count"]);
                Assert.Contains("Calibration utility exited after 30 seconds as designed.", Output.Text);
            }
        }

        [Fact]
        public void CalibrationFromTheGunSavesTheGunsightPointInTheGun()
        {
            using (StandInGun Gun = new StandInGun(UpsideDownCamera))
            using (ConsoleCapture Output = new ConsoleCapture())
            {
                Driver.Settings("SerialPortWrite", Gun.Port);
                Driver Player = new Driver();
                Player.Connect();
                Task Loop = Task.Run(() => Player.Run(CentredScreen(), 100));
                // Waiting for the first position means the frame loop is running before the gun
                // sends its calibration bytes.
                Gun.WaitFor(l => l.StartsWith("40 "));
                Gun.Send("200");
                Output.WaitFor("Entered Calibration Mode");
                Gun.Send("201");
                Loop.Wait();
                //the gunsight, 4.9% of the screen (300 of 480 pixels) above the camera's centre, saved as value * 100 + 10000
                int[] SavedX = Gun.Received.First(l => l.StartsWith("106 ")).Split(' ').Select(int.Parse).ToArray();
                int[] SavedY = Gun.Received.First(l => l.StartsWith("107 ")).Split(' ').Select(int.Parse).ToArray();
                // Each saved value comes back as a command byte, a high byte and a low byte, so
                // the value is high * 256 + low. The tolerance is ±0.2 percent.
                Assert.InRange(SavedX[1] * 256 + SavedX[2], 10000 - 20, 10000 + 20);
                // 4.9% of the screen's 300 pixels is 14.7 pixels, which is 3.06% of the camera's
                // 480. That gives 10000 + 306, with a tolerance of ±0.3 percent.
                Assert.InRange(SavedY[1] * 256 + SavedY[2], 10000 + 306 - 30, 10000 + 306 + 30);
                //aimed with the new calibration, the gunsight point is the screen's centre
                AssertPosition(Gun.Positions.Last(), 50, 50);
            }
        }

        [Fact]
        public void SecondaryOutputSendsPositionAndButtonsAndRepeatsATriggerPress()
        {
            using (StandInGun Gun = new StandInGun(UpsideDownCamera))
            {
                SecondaryLine Secondary = new SecondaryLine();
                Driver.Settings("SerialPortWrite", Gun.Port, "SerialPortSecondary", Secondary.Port);
                Driver Player = new Driver();
                Player.Connect();
                Task Loop = Task.Run(() => Player.Run(CentredScreen(), 40));
                Gun.WaitFor(l => l.StartsWith("40 "));
                Gun.Send("254,1,2,0");
                Loop.Wait();
                Driver.WaitUntil(() => Gun.Positions.Count == 40);
                // 41 messages of 6 bytes each is 246 bytes. The loop below keeps only whole 6-byte
                // messages and drops any partial tail.
                Driver.WaitUntil(() => Secondary.Received.Count >= 41 * 6);
                List<byte[]> Messages = new List<byte[]>();
                for (int i = 0; i + 6 <= Secondary.Received.Count; i += 6) Messages.Add(Secondary.Received.Skip(i).Take(6).ToArray());
                Assert.All(Messages, m => Assert.True(m[0] == 222 && m[5] == 223));
                // 50% of 255 is 127.5 and 45.1% of 255 is about 115, so the last message's
                // position bytes must lie within about two counts of those.
                Assert.InRange(Messages.Last()[1], 126, 130);
                Assert.InRange(Messages.Last()[2], 113, 117);
                // Bytes 3 and 4 carry the button values that the gun sent as 1 and 2.
                Assert.Equal(new byte[] { 1, 2 }, Messages.Last().Skip(3).Take(2));
                //one message a position, and the trigger press once more
                Assert.Equal(41, Messages.Count);
            }
        }

        [Theory]
        [InlineData(false, "60 0 100 0 255", "60 0 109 0 253", "182 0 0 0 0")]
        [InlineData(true, "60 0 100 0 1", "60 0 109 0 2", "182 1 0 0 0")]
        public void GunSettingsGoToTheGunAndItsStoredValuesAreRead(bool JoystickMode, string Trigger, string PumpAction, string Mode)
        {
            using (StandInGun Gun = new StandInGun(UpsideDownCamera))
            using (ConsoleCapture Output = new ConsoleCapture())
            {
                //the gun holds a calibration saved earlier: 2.5 and -1.5
                using (SerialPort Earlier = new SerialPort(Gun.Port))
                {
                    Earlier.Open();
                    // There are two framed messages, each 170, command, high, low, 0, 0, 187. The
                    // values 40 * 256 + 10 = 10250 and 38 * 256 + 122 = 9850 decode as (value -
                    // 10000) / 100, giving 2.5 and -1.5.
                    Earlier.Write(new byte[] { 170, 106, 40, 10, 0, 0, 187, 170, 107, 38, 122, 0, 0, 187 }, 0, 14);
                    // The port is closed only once the gun has logged both values, so the driver
                    // later reads the calibration already stored.
                    Gun.WaitFor(l => l.StartsWith("107 "));
                }
                Driver.Settings("SerialPortWrite", Gun.Port, "OffscreenReload", "1", "TriggerMod", "2", "JoystickModeTriggerMod", "2",
                    "IAgreeRecoilTermsInLicense", "1", "EnableRecoil", "1", "RecoilStrength", "60");
                Driver Player = new Driver();
                // The theory's two cases differ only in JoystickMode, which changes the trigger
                // values, the pump-action values and the mode command.
                Player["JoystickMode"] = JoystickMode;
                Player.Connect();
                Assert.Contains(Trigger, Gun.Received);
                Assert.Contains(PumpAction, Gun.Received);
                Assert.Contains(Mode, Gun.Received);
                Assert.Contains("60 0 120 0 2", Gun.Received);
                Assert.Contains("54 0 0 0 0", Gun.Received);
                Assert.Contains("167 60 0 0 0", Gun.Received);
                // The last 161 command must switch recoil on, because this test agrees to the
                // recoil terms.
                Assert.StartsWith("161 1 ", Gun.Received.Last(l => l.StartsWith("161 ")));
                Assert.Equal(UpsideDownCamera, Player["LightgunCameraName"]);
                Assert.Equal(2.5, Player["dblCalibrateX"]);
                Assert.Equal(-1.5, Player["dblCalibrateY"]);
                Assert.Contains("Lightgun1 Lightgun Firmware: v3.2", Output.Text);
                Player.Call("CloseSerial");
            }
        }

        [Fact]
        public void RecoilStaysOffUnlessItsTermsAreAgreed()
        {
            using (StandInGun Gun = new StandInGun(UpsideDownCamera))
            {
                Driver.Settings("SerialPortWrite", Gun.Port, "EnableRecoil", "1");
                Driver Player = new Driver();
                Player.Connect();
                // 161 0 must be the only recoil command sent: EnableRecoil alone is not enough.
                Assert.Equal(new[] { "161 0 0 0 0" }, Gun.Received.Where(l => l.StartsWith("161 ") || l.StartsWith("162 ")));
                Player.Call("CloseSerial");
            }
        }

        [Fact]
        public void SmoothSendsNoMovementsUnderOnePercent()
        {
            using (StandInGun Gun = new StandInGun(UpsideDownCamera))
            {
                Driver.Settings("SerialPortWrite", Gun.Port);
                Driver Player = new Driver();
                Player["boolSmooth"] = true;
                Player.Connect();
                // The screen never moves across the 12 frames, so only the few positions sent
                // before smoothing settles are expected.
                Player.Run(CentredScreen(), 12);
                Driver.WaitUntil(() => Gun.Positions.Count >= 5);
                // Waiting a little longer lets any late position arrive, so the exact count below
                // is checked only after output has stopped.
                System.Threading.Thread.Sleep(300);
                Assert.Equal(5, Gun.Positions.Count);
            }
        }

        [Fact]
        public void LowResourceHandlesNoFrameUntilTheTrigger()
        {
            using (StandInGun Gun = new StandInGun(UpsideDownCamera))
            {
                Driver.Settings("SerialPortWrite", Gun.Port);
                Driver Player = new Driver();
                Player["LowResource"] = true;
                Player.Connect();
                Task Loop = Task.Run(() => Player.Run(CentredScreen(), 100));
                // More than 20 frames pass with no position sent, because 3601 - 100 is where
                // Count starts for this run.
                Driver.WaitUntil(() => (int)Player["Count"] > 3601 - 100 + 20);
                Assert.Empty(Gun.Positions);
                Gun.Send("120");
                Loop.Wait();
                Gun.WaitFor(l => l.StartsWith("40 "));
                // After the trigger, the first position the driver sends uses command 41 rather
                // than 40.
                Assert.StartsWith("41 ", Gun.Received.First(l => l.StartsWith("40 ") || l.StartsWith("41 ")));
                AssertPosition(Gun.Positions.Last(), 50, 50 - 4.9);
            }
        }

        [Fact]
        public void GunHeldSidewaysAimsWithTheTurnedScreen()
        {
            using (StandInGun Gun = new StandInGun(UprightCamera))
            {
                Driver.Settings("SerialPortWrite", Gun.Port, "GangstaSetting", "2");
                Driver Player = new Driver();
                Player.Connect();
                // The screen is turned a quarter clockwise about the aim point, so the gunsight
                // offset moves to the other axis.
                Player.Run(Screen.WriteFrames(new[] { new Screen(320, 240, 0.2, 0, 0.4, 0.6, true) }), 3);
                //held sideways, the gunsight lies to the side of the camera
                Driver.WaitUntil(() => Gun.Positions.Count == 3);
                // The upright camera flips nothing, so 40% and 60% stay as they are and only the X
                // value takes the 4.9% offset.
                AssertPosition(Gun.Positions.Last(), 40 - 4.9, 60);
            }
        }

        [Fact]
        public void HandshakeRefusesAGunThatCannotAnswer()
        {
            using (StandInGun Gun = new StandInGun(UpsideDownCamera))
            {
                Driver Player = new Driver();
                // This skips Settings and Connect: the driver opens the port itself during the
                // handshake.
                Player["strSerialPortWrite"] = Gun.Port;
                Exception Refused = Assert.Throws<Exception>(() => Player.Call("HandshakeWithLightgun"));
                Assert.Equal("Cannot communicate with lightgun", Refused.Message);
                // The port opened by the failed handshake is closed, so that the next test can use
                // the gun's port.
                Player.Call("CloseSerial");
            }
        }
    }
}
