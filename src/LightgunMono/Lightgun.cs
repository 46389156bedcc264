/*
 * Drives one camera-based lightgun on Linux. It finds the gun's USB serial port among /dev/ttyACM
 * devices, runs a two-stage SHA-256 challenge exchange with it, and pushes configuration packets
 * for buttons, recoil, calibration and modes. It then opens the matching video device and
 * processes frames in a loop. Each frame is turned into a half-resolution colour mask, AForge blob
 * detection finds the largest convex quadrilateral (the screen border), and the aim point is
 * expressed as 0–100 percentages inside that quad. Those percentages go out as 7-byte position
 * packets on the primary port, optionally as 6-byte packets on a secondary port, and to an SDL
 * crosshair window. Instance fields carry state between frames: the last search window, the last
 * full-border size, calibration flags raised by bytes from the gun, and the last button states.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.IO.Ports;
using System.Linq;
using System.Configuration;
using System.Threading;
using System.Security.Cryptography;
using AForge;
using AForge.Imaging;
using AForge.Math.Geometry;

namespace LightgunMono
{
    /// <summary>
    /// All per-gun state lives in instance fields, so one instance serves one gun. Player2,
    /// LightgunGunName and OtherLightgunIndex are read during LightgunStart, so they only take
    /// effect if set before that call. They change the config key suffix, the camera search
    /// direction and which serial port is skipped.
    /// </summary>
    public class Lightgun
    {
        /// <summary>
        /// Byte offsets inside one 3-byte pixel of the camera frame. The frame buffer stores each
        /// pixel as blue, green, red, so RedChannel is the third byte.
        /// </summary>
        private const int BlueChannel = 0;
        private const int GreenChannel = 1;
        private const int RedChannel = 2;

        bool MousePressed = false;
        bool boolEnableColourMatch = true; 
        string strCameraVideoEncodingMjpegOrYUYV = "MJPEG"; //"YUYV" or "MJPEG"
        int MouseButtons = 0;
        int LastMouseX = 0;
        int LastMouseY = 0;
        /// <summary>
        /// Orientation state. Both start as "upside down". CameraSettings switches them to false/+1
        /// when the camera name is 1 to 11 characters long. The int form is multiplied into every
        /// calibration offset so the centre shift follows the orientation. The bool form decides
        /// whether percentages are mirrored (100 − value) and which sign the gunsight offset takes.
        /// </summary>
        bool boolCameraIsUpsideDown = true;
        int intCameraIsUpsideDown = -1;

        SerialPort Serial_tty;
        SerialPort Serial_tty_secondary;

        /// <summary>
        /// ProcessImage builds the mask and creates FilteredImage and greyData inside the branch
        /// taken when this is 1; the blob search after that branch uses both objects.
        /// </summary>
        int intAlgorithm = 1;
        /// <summary>
        /// Brightness floor for a colour match: a pixel can only match if at least one of its blue,
        /// green or red bytes is above its floor. This keeps dark pixels out of the mask even when
        /// they lie close to the target colour.
        /// </summary>
        int intMinBrightnessR = 64;
        int intMinBrightnessG = 64;
        int intMinBrightnessB = 64;

        /// <summary>
        /// Set once a frame has been obtained and before processing; ProcessImage uses it only to
        /// print elapsed-time diagnostics.
        /// </summary>
        DateTime dtStart;

        /// <summary>
        /// When true, a blob whose bounding box touches two frame edges at a corner gets that frame
        /// corner added to its edge points. A border partly outside the view then still closes into
        /// a quadrilateral.
        /// </summary>
        bool boolCloseMode = true;
        string strSerialPortWrite;
        /// <summary>
        /// Compared with the empty string in several places to decide whether a secondary serial
        /// port is opened, told about, and written to in MoveMouse.
        /// </summary>
        string strSerialPortSecondary;
        string strVideoDevice;
        /// <summary>
        /// Calibration strings from config; an empty string makes SetupLightgunSettings read the
        /// value stored in the gun instead.
        /// </summary>
        string strCalibrateX;
        string strCalibrateY;
        /// <summary>
        /// Aim-point offsets in percent of image size. ImageCentre = half size + (value/100) × size
        /// × orientation sign. For example, 2.5 on a 320-wide mask with sign −1 moves the centre
        /// from 160 to 152.
        /// </summary>
        double dblCalibrateX;
        double dblCalibrateY;
        string strOffsetX;
        string strOffsetY;
        string strOffsetXRatio;
        string strOffsetYRatio;
        string strOffsetGunsightY;
        /// <summary>
        /// Target colour and match radius as read from config. They are split into integers in
        /// ReadConfigValues and copied into the ColourSearch fields that the pixel tests use.
        /// </summary>
        string strColourMatchRGB;
        int intColourMatchRed;
        int intColourMatchGreen;
        int intColourMatchBlue;
        string strColourMatchRange;
        /// <summary>
        /// Picks the corner order used when the detected quad is taller than it is wide, in
        /// WorkOutCentreOfQuad and GetXYPercentagesMatrix. The two methods test it against
        /// different strings: "0" in the first, "" in the second.
        /// </summary>
        string strGangstaSetting;
        string strCameraRes;
        /// <summary>
        /// While false, the handshake, gun settings, secondary port setup and position packets all
        /// go through Serial_tty, and the port is closed after the camera loop.
        /// </summary>
        bool boolUInput = false;
        bool boolGPIO = false;
        bool boolSaveEachFrameToFile;
        /// <summary>
        /// Chooses command 54 (true) or 55 (false) as the first settings packet sent to the gun.
        /// </summary>
        bool boolOffscreenReload;
        /// <summary>
        /// When true, a full border match shrinks the next frame's search to a window around the
        /// last border. Corner coordinates found in that window are then shifted back by the window
        /// origin.
        /// </summary>
        bool boolReduceWindow = true;
        bool boolEnableSDL = false;
        /// <summary>
        /// When true, a quad only counts as a candidate if the aim point falls inside it: X within
        /// 0–100 and Y within 0–100 shifted by the gunsight offset.
        /// </summary>
        bool boolMatchOnlyWherePointing = false;
        /// <summary>
        /// Search window from the last full match, in half-resolution mask coordinates, with
        /// margins already added. It is −1 until the first valid window is stored, and it is used
        /// only while boolGotNewLastreadings is true.
        /// </summary>
        int intLastLeftSideFound = -1;
        int intLastWidthFound = -1;
        int intLastTopSideFound = -1;
        int intLastHeightFound = -1;
        /// <summary>
        /// Holds up to 50 recent frame times in milliseconds, used for the average frame rate.
        /// </summary>
        Queue<int> FrameRateQueue = new Queue<int>();
        /// <summary>
        /// Up to five most recently sent X/Y percentages. Anti-jitter compares each new reading
        /// against them before sending.
        /// </summary>
        Queue<double> Last5X = new Queue<double>();
        Queue<double> Last5Y = new Queue<double>();

        /// <summary>
        /// Camera resolution parsed from "width,height" in the CameraRes setting. The
        /// full-resolution bitmap uses these values, and the mask is half of each.
        /// </summary>
        UInt32 intCameraResX;
        UInt32 intCameraResY;
        /// <summary>
        /// Blob size floor in mask pixels given to the BlobCounter; it is set to 20 in
        /// ReadConfigValues.
        /// </summary>
        Int32 intMinimumBlobSize;
        bool boolEnableBrightMode;
        /// <summary>
        /// Anti-jitter is switched on only by a "smooth" argument. The threshold is 1 percentage
        /// point: a reading is sent only if it differs from at least one of the last five sent
        /// values by more than that.
        /// </summary>
        bool boolEnableAntiJitter;
        double dblAntiJitterPercentage;
        /// <summary>
        /// True after a frame produced a valid search window. The next frame then filters only that
        /// window and offsets its corner points; it is cleared whenever a frame gives no valid
        /// window.
        /// </summary>
        bool boolGotNewLastreadings = false;
        /// <summary>
        /// Set by any argument containing "30". It makes the frame loop count frames and stop after
        /// 3600, unless the gun is in calibration mode.
        /// </summary>
        bool boolOnlyRunForThirtySeconds = false;
        /// <summary>
        /// Full-match bookkeeping. boolGotFullMatch is cleared when the chosen blob touches a frame
        /// corner. The width and height come from the last blob that touched none. The saved size
        /// is used to rescale percentages while the border is only partly visible.
        /// </summary>
        bool boolGotFullMatch = false;
        int intLastFullMatchWidth = 0;
        int intLastFullMatchHeight = 0;
        /// <summary>
        /// Colour match radius. A pixel matches when the squared RGB distance to the target is at
        /// most FilterRadiusSquared. For example, a range of 40 gives 1600.
        /// </summary>
        Int16 FilterRadius;
        int ColourSearchRed;
        int ColourSearchGreen;
        int ColourSearchBlue;
        int FilterRadiusSquared;
        /// <summary>
        /// When true, the chosen corners are doubled to full-resolution coordinates and each one is
        /// nudged by up to one pixel using CheckAPixel on the full frame.
        /// </summary>
        bool boolAnalyseCorners = true;
        bool boolThinSdlBorder = false;
        bool boolSmooth = false;
        int intMinRgbBrightness;
        /// <summary>
        /// Verbosity level from config; ReadConfigValues lowers any value above 1 to 1.
        /// </summary>
        int intConsoleOutputVerbose0to2;
        /// <summary>
        /// Name read from the gun in SetupLightgunSettings. It is used to find the video device
        /// and, through its length and last letter, to choose exposure, brightness and orientation.
        /// </summary>
        string LightgunCameraName = "";
        double dblAverageFrameRate = 0;
        double LastGangstaX=0, LastGangstaY=0;
        /// <summary>
        /// Which corner order GetXYPercentagesMatrix used last: 0 is the normal order, 2 and 1 are
        /// the two rotated orders. MoveMouse reads it to decide whether the gunsight offset is
        /// applied to Y, subtracted from X, or added to X.
        /// </summary>
        int GangstaActive = 0;
        bool boolPreviousFrameWasGangsta = false;
        bool boolAutoGangstaRight = true;

        /// <summary>
        /// Selects the frame-read mode passed to CameraInterface.GetFrame (1 when set and no skip
        /// is pending, 0 otherwise). When false, ProcessImage also unlocks the full-resolution
        /// bitmap after blob detection.
        /// </summary>
        bool DecompressJpegInC = true;
        int FrameTime;
        string strLicense;
        /// <summary>
        /// Key table built by SetUpButtonMapping. Config button values are indexes into this list,
        /// and the ButtonValue at that index is what gets sent to the gun.
        /// </summary>
        List<ButtonAssignment> Buttons;

        /// <summary>
        /// Camera handle filled by CameraInterface.StartCamera and passed to every frame read,
        /// control setting and StopCamera call.
        /// </summary>
        IntPtr cap;
        /// <summary>
        /// Full-resolution frame descriptor allocated once in MainLoopMiddle. For every frame its
        /// data Pointer is redirected to that frame's buffer, and the pixel filters and CheckAPixel
        /// read through it.
        /// </summary>
        AForge.Bitmap bm;
        AForge.BitmapData bmData;
        /// <summary>
        /// Ends the frame loop. Only MoveMouse sets it, in SDL mode, when the aim reaches the
        /// bottom-right corner.
        /// </summary>
        bool ExitApp = false;
        /// <summary>
        /// Recoil settings from config. AssignRecoil sends them to the gun only when
        /// IAgreeRecoilTerms is true; otherwise SwitchOffRecoil is sent.
        /// </summary>
        bool IAgreeRecoilTerms = false;
        bool EnableRecoil = false;
        bool RecoilTrigger = false;
        bool RecoilTriggerOffscreen = false;
        bool RecoilPumpActionOnEvent = false;
        bool RecoilPumpActionOffEvent = false;
        bool RecoilFrontLeft = false;
        bool RecoilFrontRight = false;
        bool RecoilBackLeft = false;
        bool RecoilBackRight = false;
        bool TriggerRecoilNormalOrRepeat = false;
        int RecoilStrength = 100;
        int AutoRecoilStrength = 80;
        int AutoRecoilStartDelay = 5;
        int AutoRecoilDelayBetweenPulses = 13;
        /// <summary>
        /// Sent to the gun as command 180 with 1 or 0 in SetupLightgunSettings.
        /// </summary>
        bool EnableCalibration = false;

        /// <summary>
        /// Calibration flags raised by bytes read from the gun: 200 enters calibration mode, 201
        /// requests a save and leaves the mode, 202 leaves without saving. boolPerformCalibration
        /// is consumed at the start of the next ProcessImage.
        /// </summary>
        private bool boolPerformCalibration = false;
        private bool boolInCalibrationMode = false;
        /// <summary>
        /// Candidate calibration offsets in percent, recomputed on every full border match. They
        /// are applied only when a 201 byte arrives and both lie strictly between −20 and 20.
        /// </summary>
        private double NewCalibrationX = 0;
        private double NewCalibrationY = 0;

        public class IntPointDouble
        {
            public double X;
            public double Y;
            public IntPointDouble(double x,double y)
            {
                X = x;
                Y = y;
            }
        }


        Int32 LastMouseButtonStatesOne=0;
        Int32 LastMouseButtonStatesTwo=0;

        /// <summary>
        /// Output mapping applied in MoveMouse: each percentage is multiplied by its ratio and then
        /// has its offset added, before the gunsight shift and clamping.
        /// </summary>
        double dblXOffset = 0;
        double dblYOffset = 0;
        double dblXRatio = 1;
        double dblYRatio = 1;
        /// <summary>
        /// Gunsight shift in percentage points, parsed from the fixed "4.9" in ReadConfigValues. It
        /// is used in the match filter, the calibration sight point and MoveMouse.
        /// </summary>
        double dblYOffsetGunsight = 0;

        /// <summary>
        /// When true, a confirmed calibration is also written back to the gun with commands 106 and
        /// 107.
        /// </summary>
        bool AutoSaveCalibrationInLightgun = true;
        /// <summary>
        /// Camera control values. Exposure strings may be empty and are then filled in by
        /// CameraSettings; saturation, hue and white balance are fixed in ReadConfigValues.
        /// </summary>
        string strExposureAuto;
        string strExposure;
        string CameraName = "";
        int CameraBrightness;
        int CameraContrast;
        int CameraSaturation;
        int CameraHue;
        int CameraWhiteBalanceAuto;
        int CameraWhiteBalance;
        bool TestMode = false;
        
        /// <summary>
        /// Button bytes taken from a 254 packet read from the gun. They are forwarded unchanged in
        /// the secondary-port packet.
        /// </summary>
        int ButtonState1 = 0;
        int ButtonState2 = 0;
        /// <summary>
        /// Button states from the previous MoveMouse call; they are compared with the current ones
        /// to detect trigger press and release edges.
        /// </summary>
        int LastButtonState1 = 0;
        int LastButtonState2 = 0;
        byte[] LastExportData = new byte[6];
        int PS2toggle = 0;
        /// <summary>
        /// Controls the repeated secondary packet on a trigger press. −1 disables the repeat, 0
        /// resends immediately, and a positive value sleeps that many milliseconds first. It stays
        /// 0 when the config key is missing.
        /// </summary>
        int PS2FlashDelay=0;
        /// <summary>
        /// Consecutive frames without a valid search window, counted only outside LowResource mode.
        /// It drives the frame skipping set at the end of ProcessImage.
        /// </summary>
        int NoBorderDetectedCount = 0;
        /// <summary>
        /// Frames still to skip. While above 0, MainLoopMiddle decrements it and sleeps 10 ms
        /// instead of processing, and frames are read with mode 0.
        /// </summary>
        int SkipNextFrame = 0;
        /// <summary>
        /// Resource modes from command-line arguments. LowResource changes how frames are read, how
        /// gun bytes are polled, and whether processing waits for the trigger; it is also sent to
        /// the gun as command 183. MediumResource adds one extra mode-0 read before each frame.
        /// </summary>
        bool LowResource = false;
        bool MediumResource = false;
        bool JoystickMode = false;
        bool RecoilToggle = true;
        /// <summary>
        /// While true, trigger-enable events only mark TriggerJustEnabled. When false,
        /// TriggerEnabled is cleared after each check, so each 120 byte lets only one pass through
        /// the low-resource gate.
        /// </summary>
        bool ContinueToMoveOnTrigger = true;
        /// <summary>
        /// Set by byte 120 and cleared by byte 121 from the gun, read only in the LowResource
        /// polling loop; it gates frame processing in that mode.
        /// </summary>
        bool TriggerEnabled = false;
        int FrameCounter = 0;
        /// <summary>
        /// True from a trigger-enable byte until the next processed frame. It changes the
        /// low-resource frame source, clears the stored window, and switches the position command
        /// from 40 to 41.
        /// </summary>
        bool TriggerJustEnabled = false;
        int NumberOfLightguns = 0;
        /// <summary>
        /// Selects the "P2" config key suffix, a descending camera search, the Player 2 SDL
        /// crosshair, and the exit message text.
        /// </summary>
        public bool Player2 = false;
        public string LightgunGunName = "Lightgun1";

        /// <summary>
        /// When true, the SDL window is not refreshed with crosshairs. MoveMouse draws one plain
        /// refresh on first use and afterwards only updates the mouse cursor.
        /// </summary>
        public bool OnlyLightgunInSdl = false;
        public bool OnlyLightgunInSdlFirstRun = true;
        /// <summary>
        /// LightgunFoundIndex records the ttyACM number this instance connected to.
        /// OtherLightgunIndex is a ttyACM number that the port scan skips, so a second instance can
        /// avoid the first one's port.
        /// </summary>
        public int LightgunFoundIndex = -1;
        public int OtherLightgunIndex = -1;

        /// <summary>
        /// Frame counter, incremented only in SDL or 30-second mode. The loop ends once it passes
        /// 3600, and MoveMouse requires it above 150 before the exit gesture counts.
        /// </summary>
        int Count = 0;
        public Lightgun()
        {
        }
        /// <summary>
        /// Runs the whole life of one gun: parse flags, read config, find and claim a serial port,
        /// handshake and configure the gun, run the camera loop until it ends, then close the
        /// ports. Any exception is caught here, printed, and followed by closing the ports, so the
        /// method returns normally either way.
        /// </summary>
        public void LightgunStart(string[] args,int LightgunIndex)
        {
            string PlayerText;
            try
            {
                // Flags are matched as case-insensitive substrings, except "30", which is matched
                // as-is. One argument can set several flags; for example "sdl-thin" turns on both
                // SDL and the thin border.
                if (args.Length > 0)
                {
                    for (int i = 0; i < args.Length; i++)
                    {
                        if (args[i].ToLower().Contains("sdl")) boolEnableSDL = true;
                        if (args[i].Contains("30")) boolOnlyRunForThirtySeconds = true;
                        if (args[i].ToLower().Contains("thin")) boolThinSdlBorder = true;
                        if (args[i].ToLower().Contains("smooth")) boolSmooth = true;
                        if (args[i].ToLower().Contains("lowresource")) LowResource = true;
                        if (args[i].ToLower().Contains("mediumresource")) MediumResource = true;
                        if (args[i].ToLower().Contains("joystick")) JoystickMode = true;
                    }
                }
                // Config must be read before the port scan, because Player2 chooses the key
                // suffix. The scan then overwrites strSerialPortWrite with the port it finds.
                ReadConfigValues();

                int TargetLightgunIndex = LightgunIndex;
                int CurrentLightgunIndex = 0;

                Console.WriteLine(LightgunGunName + " Target Lightgun Index " + TargetLightgunIndex.ToString());
                bool boolGotLightguntoConnect = false;
                // Scans ttyACM0 to ttyACM19. It skips OtherLightgunIndex, and counts only devices
                // that exist and whose USB product matches. Setting i to 20 ends the scan at the
                // first accepted port.
                for (int i = 0; i < 20; i++)
                {
                    if(i!= OtherLightgunIndex)
                    {
                        if (CheckIfSerialDeviceExists(i))
                        {
                            if (CheckIfSerialIsLorlevikLightgun(i))
                            {
                                // Normally the Nth matching gun is taken, where N is
                                // LightgunIndex. For example, with target 1 and guns on ttyACM0
                                // and ttyACM2, ttyACM0 raises the count to 1 and ttyACM2 is taken.
                                // Once OtherLightgunIndex is set, the first matching gun not on
                                // that port is taken, whatever the target.
                                if (CurrentLightgunIndex == TargetLightgunIndex || OtherLightgunIndex > -1)
                                {
                                    strSerialPortWrite = "/dev/ttyACM" + i.ToString();
                                    Console.WriteLine(LightgunGunName + " Found Lightgun at /dev/ttyACM" + i.ToString());
                                    LightgunFoundIndex = i;
                                    i = 20;
                                    boolGotLightguntoConnect = true;
                                }
                                else
                                {
                                    CurrentLightgunIndex++;
                                }
                            }
                        }
                    }
                }
                // Nothing was accepted, so a message is thrown; the catch below prints it.
                if (boolGotLightguntoConnect == false)
                {
                    throw new Exception(LightgunGunName + " Couldn't find a lightgun at the target order");
                }


                // Order matters: the handshake opens Serial_tty, the settings packets need that
                // open port, and the secondary port is opened only when one is configured.
                if (boolUInput == false)
                {
                    HandshakeWithLightgun();
                    SetupLightgunSettings();
                    if(strSerialPortSecondary!="")SetupSecondarySerial();
                }
                // Blocks for the whole frame loop. The serial ports are closed only after it
                // returns.
                StartCamera();
                if (boolUInput == false)
                {
                    CloseSerial();
                }
                // Runs after a normal return from the camera loop; the catch path skips it.
                FillLicense();
                

            }
            catch (Exception ex)
            {
                // Covers failures from port search, handshake, settings, frame reading and camera
                // start alike. The ports are closed only if the primary port object was created.
                Console.WriteLine(ex.Message);
                if (Serial_tty != null) CloseSerial();
            }
            // Printed on every exit, normal or after an exception.
            PlayerText = "Exit Lightgun1";
            if (Player2) PlayerText = "Exit Lightgun2";
            Console.WriteLine(PlayerText);
        }
        /// <summary>
        /// Greps the PRODUCT line from the tty device's uevent file and returns true when it
        /// contains one of four USB vendor/product substrings. An absent device gives empty output
        /// and therefore false.
        /// </summary>
        bool CheckIfSerialIsLorlevikLightgun(int SerialNumber)
        {
            bool GotIt = false;
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "grep";
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "PRODUCT= /sys/class/tty/ttyACM" + SerialNumber.ToString() + "/device/uevent";
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            string Result = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();
            // Each check stands alone, so any one of the four substrings is enough.
            if (Result.Contains("16c0/f01")) GotIt = true;
            if (Result.Contains("16c0/f02")) GotIt = true; //for 2022 models
            if (Result.Contains("16c0/f38")) GotIt = true; //for 2023 models (Guns)
            if (Result.Contains("16c0/f39")) GotIt = true; //for 2023 models (Joystick)

            return GotIt;
        }
        int CountNumberOfLorlevikLightgunsConnected()
        {
            bool GotIt = false;
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "sh";
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "-c \"udevadm info --query=all /dev/tty* | grep 'ID_USB_MODEL_ENC'\"";
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            string Result = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();


            return Regex.Matches(Result, "LorlevikLightgun").Count;

        }
        /// <summary>
        /// Lists /sys/class/tty and tests whether "ttyACM" plus the number appears anywhere in the
        /// listing.
        /// </summary>
        bool CheckIfSerialDeviceExists(int SerialNumber)
        {
            bool GotIt = false;
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "ls";
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "/sys/class/tty";
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            string Result = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();

            return Result.Contains("ttyACM" + SerialNumber.ToString());

        }
      
        int CountNumberOfSerialDevices()
        {
            bool GotIt = false;
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "grep";
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "PRODUCT= /sys/class/tty/ttyACM*/device/uevent";
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            String tempStr;
            int Count = 0;
            if (process.StandardOutput.EndOfStream == false)
            {
                tempStr = process.StandardOutput.ReadLine();
                Count++;
            }
            process.WaitForExit();
            process.Close();

            return Count;
        }
        void CheckForLorlevikLightgun2New()
        {
            bool Error = true;
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "sh";
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "-c \"udevadm info --query=all /dev/video* \"";
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            String tempStr = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();


            if (!tempStr.Contains("LorlevikCam")) Error = false;
            if (Error == false) throw new Exception("Error please connect Lorlevik Lightgun. E2");

        }
        void CheckForLorlevikLightgun2Old()
        {
            bool Error = true;

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "v4l2-ctl";
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "-d " + strVideoDevice + " --list-devices";
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            String tempStr = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();


            if (!tempStr.Contains("LorlevikCam")) Error = false;
            if (Error == false) throw new Exception("Error please connect Lorlevik Lightgun. E2");

        }
        /// <summary>
        /// Lists /dev/v4l/by-id and throws unless the listing contains the expected name fragment.
        /// Error becomes false exactly when the fragment is absent, and that is the case that
        /// throws.
        /// </summary>
        void CheckForLorlevikLightgun2()
        {
            bool Error = true;

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "ls";
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "/dev/v4l/by-id";
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            String tempStr = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();


            if (!tempStr.Contains("Lorlevik")) Error = false;
            if (Error == false) throw new Exception("Error please connect Lorlevik Lightgun. E2");

        }
        bool CheckForPlatform()
        {
            bool Result = true;

            //cat /proc/cpuinfo
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "cat";
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "/proc/cpuinfo";
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            String tempStr = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();

            if (!tempStr.Contains("Raspberry Pi Zero 2")) Result = false;
            return Result;

        }
        bool CheckForPlatform2()
        {
            bool Result = false;

            //cat /proc/cpuinfo
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "cat";
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "/proc/cpuinfo";
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            String tempStr = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();

            if (tempStr.Contains("Altera SOCFPGA")) Result = true;
            if (tempStr.Contains("Raspberry Pi 2 Model B Rev 1.1")) Result = true;
            return Result;

        }
        void CheckForLorlevikLightgun4()
        {
            bool Error = true;

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "v4l2-ctl";
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "-d " + strVideoDevice + " --list-ctrls";
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            String tempStr = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();
            if (tempStr.Contains("gain")) Error = false;
            if (!tempStr.Contains("zoom")) Error = false;
            if (!tempStr.Contains("compensation")) Error = false;
            if (!tempStr.Contains("min=0 max=255 step=1 default=")) Error = false;
            if (!tempStr.Contains("min=0 max=127 step=1 default=")) Error = false;
            if (!tempStr.Contains("min=19 max=5000 step=1 default=")) Error = false;
            if (!tempStr.Contains("min=2800 max=6500 step=1 default=")) Error = false;
            if (!tempStr.Contains("min=0 max=127 step=1 default=")) Error = false;
            if (!tempStr.Contains("min=-15 max=15 step=1 default=")) Error = false;
            if (!tempStr.Contains("min=1 max=10 step=1 default=")) Error = false;
            if (Error == false)
            {
                //Check for Rev2 hardware
                Error = true;
                if (!tempStr.Contains("gain")) Error = false;
                if (tempStr.Contains("zoom")) Error = false;
                if (!tempStr.Contains("compensation")) Error = false;
                if (!tempStr.Contains("min=-64 max=64 step=1 default=")) Error = false;
                if (!tempStr.Contains("min=0 max=95 step=1 default=")) Error = false;
                if (!tempStr.Contains("min=10 max=626 step=1 default=")) Error = false;
                if (!tempStr.Contains("min=2800 max=6500 step=1 default=")) Error = false;
                if (!tempStr.Contains("min=1 max=8 step=1 default=")) Error = false;
                if (!tempStr.Contains("min=64 max=300 step=1 default=")) Error = false;
                if (!tempStr.Contains("min=1 max=7 step=1 default=")) Error = false;
            }
            if(Error==false)
            {
                //Check for Rev3 hardware
                Error = true;
                if (!tempStr.Contains("gain")) Error = false;
                if (tempStr.Contains("zoom")) Error = false;
                if (!tempStr.Contains("compensation")) Error = false;
                if (!tempStr.Contains("min=0 max=255 step=1 default=")) Error = false;
                if (!tempStr.Contains("min=0 max=255 step=1 default=")) Error = false;
                if (!tempStr.Contains("min=-180 max=180 step=1 default=")) Error = false;
                if (!tempStr.Contains("min=2800 max=6500 step=1 default=")) Error = false;
                if (!tempStr.Contains("min=0 max=7 step=1 default=")) Error = false;
                if (!tempStr.Contains("min=0 max=12 step=1 default=")) Error = false;
                if (!tempStr.Contains("min=10 max=2500 step=1 default=18")) Error = false;
            }
            if (Error == false) throw new Exception("Error please connect Lorlevik Lightgun. E4");

        }
        void CheckForH6()
        {
            bool Error = true;

            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "ls";
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "/dev/input/by-path";
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            String tempStr = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();


            if (!tempStr.Contains("axp80")) Error = false;
            if (Error == false) throw new Exception("Error please connect Lorlevik Lightgun. E5");

        }

        /// <summary>
        /// Loads all settings from the application config. With Player2 set, many keys get a "P2"
        /// suffix, while offsets, colour match, resolution and a few flags are shared by both
        /// players. A missing key yields null: Convert turns a null string into 0, and the == "1"
        /// flag tests give false.
        /// </summary>
        void ReadConfigValues()
        {
            string playertext = "";
            if (Player2) playertext = "P2";

            // Per-player keys. For Player 2, "VideoDevice" is read as "VideoDeviceP2", and so on.
            strSerialPortWrite = ConfigurationManager.AppSettings["SerialPortWrite" + playertext];
            strSerialPortSecondary = ConfigurationManager.AppSettings["SerialPortSecondary" + playertext];
            strVideoDevice = ConfigurationManager.AppSettings["VideoDevice" + playertext];
            strCalibrateX = ConfigurationManager.AppSettings["CalibrateX" + playertext];
            strCalibrateY = ConfigurationManager.AppSettings["CalibrateY" + playertext];
            // Shared keys without a player suffix, so both guns use the same output offsets and
            // ratios.
            strOffsetX = ConfigurationManager.AppSettings["OffsetX"];
            strOffsetY = ConfigurationManager.AppSettings["OffsetY"];
            strOffsetXRatio = ConfigurationManager.AppSettings["OffsetXRatio"];
            strOffsetYRatio = ConfigurationManager.AppSettings["OffsetYRatio"];
            // The gunsight offset does not come from config; it is always parsed from this
            // literal.
            strOffsetGunsightY = "4.9";
            dblXOffset = Convert.ToDouble(strOffsetX);
            dblYOffset = Convert.ToDouble(strOffsetY);
            dblXRatio = Convert.ToDouble(strOffsetXRatio);
            dblYRatio = Convert.ToDouble(strOffsetYRatio);
            if (strOffsetGunsightY != "") dblYOffsetGunsight = Convert.ToDouble(strOffsetGunsightY);
            strExposureAuto = ConfigurationManager.AppSettings["CameraExposureAuto" + playertext];
            strExposure = ConfigurationManager.AppSettings["CameraExposure" + playertext];
            CameraBrightness = Convert.ToInt16(ConfigurationManager.AppSettings["CameraBrightness" + playertext]);
            CameraContrast = Convert.ToInt16(ConfigurationManager.AppSettings["CameraContrast" + playertext]);
            // Saturation, hue and white balance are fixed here and applied in CameraSettings;
            // config cannot change them.
            CameraSaturation = 40;
            CameraHue = 0;
            CameraWhiteBalanceAuto = 0;
            CameraWhiteBalance = 4500;
            strColourMatchRGB = ConfigurationManager.AppSettings["ColourMatchRGB"];
            strColourMatchRange = ConfigurationManager.AppSettings["ColourMatchRange"];
            strGangstaSetting = ConfigurationManager.AppSettings["GangstaSetting" + playertext];
            strCameraRes = ConfigurationManager.AppSettings["CameraRes"];
            // Only the exact string "1" enables offscreen reload; any other value, or a missing
            // key, disables it.
            boolOffscreenReload = (ConfigurationManager.AppSettings["OffscreenReload" + playertext] == "1");
            // CameraRes must hold "width,height". For example, "640,480" gives 640 and 480, and
            // the mask becomes 320×240.
            intCameraResX = Convert.ToUInt16(strCameraRes.Split(',')[0]);
            intCameraResY = Convert.ToUInt16(strCameraRes.Split(',')[1]);
            // The colour string is split as blue, red, green. For example, "10,200,30" gives blue
            // 10, red 200, green 30.
            intColourMatchBlue = Convert.ToInt16(strColourMatchRGB.Split(',')[0]);
            intColourMatchRed = Convert.ToInt16(strColourMatchRGB.Split(',')[1]);
            intColourMatchGreen = Convert.ToInt16(strColourMatchRGB.Split(',')[2]);
            // Blob size and anti-jitter settings are fixed here; only the "smooth" argument turns
            // anti-jitter on.
            intMinimumBlobSize = 20;
            boolEnableAntiJitter = false;
            dblAntiJitterPercentage = 1;
            if (boolSmooth) boolEnableAntiJitter = true;
            //calculations
            ColourSearchRed = intColourMatchRed;
            ColourSearchGreen = intColourMatchGreen;
            ColourSearchBlue = intColourMatchBlue;
            // The range is an integer radius and is squared once here, so the per-pixel test needs
            // no square root. For example, 40 becomes 1600.
            FilterRadius = Convert.ToInt16(strColourMatchRange);
            FilterRadiusSquared = FilterRadius * FilterRadius;
            intConsoleOutputVerbose0to2 = Convert.ToInt16(ConfigurationManager.AppSettings["ConsoleOutputVerbose0to2"]);
            // Verbosity is capped at 1.
            if (intConsoleOutputVerbose0to2 > 1) intConsoleOutputVerbose0to2 = 1;
            // Shared setting; only "1" enables the point-inside-quad filter.
            boolMatchOnlyWherePointing = ConfigurationManager.AppSettings["MatchOnlyWherePointing"] == "1";


            // Each recoil flag is true only for the exact string "1" under the player-suffixed
            // key.
            IAgreeRecoilTerms = ConfigurationManager.AppSettings["IAgreeRecoilTermsInLicense" + playertext] == "1";
            EnableRecoil = ConfigurationManager.AppSettings["EnableRecoil" + playertext] == "1";
            RecoilTrigger = ConfigurationManager.AppSettings["RecoilTrigger" + playertext] == "1";
            RecoilTriggerOffscreen = ConfigurationManager.AppSettings["RecoilTriggerOffscreen" + playertext] == "1";
            RecoilPumpActionOnEvent = ConfigurationManager.AppSettings["RecoilPumpActionOnEvent" + playertext] == "1";
            RecoilPumpActionOffEvent = ConfigurationManager.AppSettings["RecoilPumpActionOffEvent" + playertext] == "1";
            RecoilFrontLeft = ConfigurationManager.AppSettings["RecoilFrontLeft" + playertext] == "1";
            RecoilFrontRight = ConfigurationManager.AppSettings["RecoilFrontRight" + playertext] == "1";
            RecoilBackLeft = ConfigurationManager.AppSettings["RecoilBackLeft" + playertext] == "1";
            RecoilBackRight = ConfigurationManager.AppSettings["RecoilBackRight" + playertext] == "1";
            TriggerRecoilNormalOrRepeat = ConfigurationManager.AppSettings["TriggerRecoilNormalOrRepeat" + playertext] == "1";
            // Recoil values are clamped so they fit the single bytes sent in AssignRecoil. For
            // example, RecoilStrength 150 becomes 100 and AutoRecoilStrength −5 becomes 0.
            RecoilStrength = Convert.ToInt16(ConfigurationManager.AppSettings["RecoilStrength" + playertext]);
            if (RecoilStrength > 100) RecoilStrength = 100;
            if (RecoilStrength < 0) RecoilStrength = 0;
            AutoRecoilStrength = Convert.ToInt16(ConfigurationManager.AppSettings["AutoRecoilStrength" + playertext]);
            if (AutoRecoilStrength > 200) AutoRecoilStrength = 200;
            if (AutoRecoilStrength < 0) AutoRecoilStrength = 0;
            AutoRecoilStartDelay = Convert.ToInt16(ConfigurationManager.AppSettings["AutoRecoilStartDelay" + playertext]);
            if (AutoRecoilStartDelay > 200) AutoRecoilStartDelay = 200;
            if (AutoRecoilStartDelay < 0) AutoRecoilStartDelay = 0;
            AutoRecoilDelayBetweenPulses = Convert.ToInt16(ConfigurationManager.AppSettings["AutoRecoilDelayBetweenPulses" + playertext]);
            if (AutoRecoilDelayBetweenPulses > 200) AutoRecoilDelayBetweenPulses = 200;
            if (AutoRecoilDelayBetweenPulses < 0) AutoRecoilDelayBetweenPulses = 0;

            // Shared calibration settings without a player suffix.
            EnableCalibration = ConfigurationManager.AppSettings["EnableCalibration"] == "1";
            AutoSaveCalibrationInLightgun = ConfigurationManager.AppSettings["AutoSaveCalibrationInLightgun"] == "1";

            TestMode = ConfigurationManager.AppSettings["Test"] == "1";
            // Read only when the key exists, so a missing key keeps the default 0 (immediate
            // resend on trigger press).
            if (ConfigurationManager.AppSettings["PS2FlashDelay" + playertext] != null)
            {
                PS2FlashDelay = Convert.ToInt32(ConfigurationManager.AppSettings["PS2FlashDelay" + playertext]);

            }

        }
        /// <summary>
        /// Sends the startup configuration as fixed 7-byte packets (first byte 170, last byte 187,
        /// command in byte 1, arguments in bytes 2–5). The order is: reload mode, camera name
        /// query, button map, recoil, calibration enable, stored calibration values, firmware
        /// version, secondary mode, and three mode toggles. Replies are read after fixed sleeps,
        /// and stale input is drained before each query so replies line up with their requests.
        /// </summary>
        void SetupLightgunSettings()
        {

            // One packet buffer is reused for every command here. Bytes set by one command stay in
            // the buffer for later commands unless they are overwritten.
            byte[] Data = new byte[7];
            Data[0] = Convert.ToByte(170);
            Data[1] = Convert.ToByte(0);
            Data[2] = Convert.ToByte(0);
            Data[3] = Convert.ToByte(0);
            Data[4] = Convert.ToByte(0);
            Data[5] = Convert.ToByte(0);
            Data[6] = Convert.ToByte(187);
            // True sends command 54, false sends 55; bytes 2–5 are 0.
            if (boolOffscreenReload)
            {
                Data[1] = Convert.ToByte(54);
                Serial_tty.Write(Data, 0, 7);
            }
            else
            {
                Data[1] = Convert.ToByte(55);
                Serial_tty.Write(Data, 0, 7);
            }
            //Lets get the camera name
            char[] CameraName = new Char[15];
            Thread.Sleep(10);
            // Discards any reply to the previous command so that the next 15 bytes read belong to
            // the name query.
            while (Serial_tty.BytesToRead > 0)
            {
                Serial_tty.ReadByte();
                Thread.Sleep(10);

            }

            // Asks for the stored camera name and waits 50 ms for the reply.
            Data[1] = Convert.ToByte(102);
            Serial_tty.Write(Data, 0, 7);
            Thread.Sleep(50);
            // The name is read only if at least 15 bytes arrived; otherwise the char array stays
            // at its default value.
            if (Serial_tty.BytesToRead > 14)
            {
                for (int i = 0; i < 15; i++)
                {
                    CameraName[i] = Convert.ToChar(Serial_tty.ReadByte());
                }
            }

            // Trailing whitespace is trimmed. The result drives the camera search and exposure
            // choices, so a missing or different name changes both.
            LightgunCameraName = new string(CameraName).TrimEnd();
            Console.WriteLine(LightgunGunName + " StoredCameraName: " + LightgunCameraName);
            if (strVideoDevice != "") Console.WriteLine("Camera Name Manually Set: " + strVideoDevice);
            //This is where we read in the key to button assignments from lightgun to our array
            SetUpButtonMapping();
            AssignButtons();
            if (intConsoleOutputVerbose0to2 > 0) Console.WriteLine("Assigned buttons.");

            // Recoil settings are sent only when the recoil terms setting is "1"; otherwise recoil
            // is switched off in the gun.
            if (IAgreeRecoilTerms == true)
            {
                AssignRecoil();
                Console.WriteLine(LightgunGunName + " Assigned Recoil.");

            }
            else
            {
                SwitchOffRecoil();
                Console.WriteLine(LightgunGunName + " Recoil Off");

            }
            // Command 180 carries 1 or 0 in byte 2. Byte 2 is not reset afterwards, so it is still
            // set in the following packets.
            if (EnableCalibration)
            {
                Data[1] = Convert.ToByte(180);
                Data[2] = Convert.ToByte(1);
                Serial_tty.Write(Data, 0, 7);
            }
            else
            {
                Data[1] = Convert.ToByte(180);
                Data[2] = Convert.ToByte(0);
                Serial_tty.Write(Data, 0, 7);
            }
            // A configured value takes priority; only an empty string asks the gun for its stored
            // value.
            if (strCalibrateX != "")
            {
                dblCalibrateX = Convert.ToDouble(strCalibrateX);
            }
            else
            {
                //Clear the buffer
                Thread.Sleep(100);
                while (Serial_tty.BytesToRead > 0)
                {
                    Serial_tty.ReadByte();
                }

                // Command 104 requests the stored X calibration; the input buffer was drained just
                // before so the two reply bytes are the first ones read.
                Data[1] = Convert.ToByte(104);
                Serial_tty.Write(Data, 0, 7);



                int Left = 0;
                int Right = 0;
                Thread.Sleep(150);

                // High byte, then low byte, each read only if something arrived. A missing byte
                // stays 0.
                if (Serial_tty.BytesToRead > 0) Left = Serial_tty.ReadByte();
                Thread.Sleep(50);
                if (Serial_tty.BytesToRead > 0) Right = Serial_tty.ReadByte();
                // Decoded as (high × 256 + low − 10000) / 100. For example, 39 and 66 give 10050,
                // then 50, then 0.5. Two missing bytes give −100, which is outside ±99 and is
                // replaced by 0.
                double tmp = Left * 256;
                tmp = tmp + Right;
                tmp = tmp - 10000;
                if (tmp != 0) tmp = tmp / 100;
                if (tmp > 99) tmp = 0;
                if (tmp < -99) tmp = 0;
                dblCalibrateX = tmp;
                Console.WriteLine(LightgunGunName + " CalibrationX from gun: " + tmp.ToString());
            }
            // Same exchange for Y using command 105, with the same decoding and range check.
            if (strCalibrateY != "")
            {
                dblCalibrateY = Convert.ToDouble(strCalibrateY);
            }
            else
            {
                while (Serial_tty.BytesToRead > 0)
                {
                    Serial_tty.ReadByte();


                }
                Data[1] = Convert.ToByte(105);
                Serial_tty.Write(Data, 0, 7);

                int Up = 0;
                int Down = 0;
                Thread.Sleep(150);

                if (Serial_tty.BytesToRead > 0) Up = Serial_tty.ReadByte();
                Thread.Sleep(50);
                if (Serial_tty.BytesToRead > 0) Down = Serial_tty.ReadByte();
                double tmp2 = Up * 256;
                tmp2 = tmp2 + Down;
                tmp2 = tmp2 - 10000;
                if (tmp2 != 0) tmp2 = tmp2 / 100;
                if (tmp2 > 99) tmp2 = 0;
                if (tmp2 < -99) tmp2 = 0;
                dblCalibrateY = tmp2;
                Console.WriteLine(LightgunGunName + " CalibrationY from gun: " + tmp2.ToString());
            }

            while (Serial_tty.BytesToRead > 0) Serial_tty.ReadByte();

            // Command 101 returns the firmware major and minor bytes, which are only printed.
            Data[1] = Convert.ToByte(101);
            Serial_tty.Write(Data, 0, 7);

            Thread.Sleep(50);
            // This port has no ReadTimeout set, so each ReadByte waits until a byte arrives.
            int Major = Serial_tty.ReadByte(); //FirmwareMajor
            int Minor = Serial_tty.ReadByte(); //FirmwareMinor
            Console.WriteLine(LightgunGunName + " Lightgun Firmware: v" + Major.ToString() + "." + Minor.ToString());

            // Command 50 when a secondary port is configured, 51 otherwise.
            if (strSerialPortSecondary != "")
            {
                Data[1] = Convert.ToByte(50);
                Serial_tty.Write(Data, 0, 7);
                Console.WriteLine(LightgunGunName + " Sending serial data to: " + strSerialPortSecondary);

            }
            else
            {
                Data[1] = Convert.ToByte(51);
                Serial_tty.Write(Data, 0, 7);
            }
            Thread.Sleep(5);
            // Commands 181, 182 and 183 each carry a 1/0 flag in byte 2, with a 5 ms pause after
            // each.
            if (RecoilToggle)
            {
                Data[1] = Convert.ToByte(181);
                Data[2] = Convert.ToByte(1);
                Serial_tty.Write(Data, 0, 7);
            }
            else
            {
                Data[1] = Convert.ToByte(181);
                Data[2] = Convert.ToByte(0);
                Serial_tty.Write(Data, 0, 7);
            }
            Thread.Sleep(5);
            if (JoystickMode)
            {
                Data[1] = Convert.ToByte(182);
                Data[2] = Convert.ToByte(1);
                Serial_tty.Write(Data, 0, 7);
                Console.WriteLine(LightgunGunName + " Joystick Mode Enabled");
            }
            else
            {
                Data[1] = Convert.ToByte(182);
                Data[2] = Convert.ToByte(0);
                Serial_tty.Write(Data, 0, 7);
                Console.WriteLine(LightgunGunName + " Joystick Mode Not Enabled");
            }
            Thread.Sleep(5);
            if (LowResource)
            {
                Data[1] = Convert.ToByte(183);
                Data[2] = Convert.ToByte(1);
                Serial_tty.Write(Data, 0, 7);
                Console.WriteLine(LightgunGunName + " Low Resource Mode Enabled");
            }
            else
            {
                Data[1] = Convert.ToByte(183);
                Data[2] = Convert.ToByte(0);
                Serial_tty.Write(Data, 0, 7);
            }
            Thread.Sleep(5);
        }
        /// <summary>
        /// Closes the primary port and, if it was opened, the secondary one. Serial_tty must
        /// already exist; the catch in LightgunStart checks that before calling.
        /// </summary>
        void CloseSerial()
        {
            Serial_tty.Close();
            if (Serial_tty_secondary != null) Serial_tty_secondary.Close();
        }
        /// <summary>
        /// Opens the secondary output port at 57600 baud, 8 data bits, no parity, one stop bit,
        /// with DTR and RTS on. Reads and writes time out after one second.
        /// </summary>
        void SetupSecondarySerial()
        {
            Serial_tty_secondary = new SerialPort();

            Serial_tty_secondary.PortName = strSerialPortSecondary;
            Serial_tty_secondary.BaudRate = 57600; // 9600, 14400, 19200, 28800, 31250, 38400, or 115200
            Serial_tty_secondary.Parity = Parity.None;
            Serial_tty_secondary.DataBits = 8;
            Serial_tty_secondary.StopBits = StopBits.One;
            Serial_tty_secondary.WriteTimeout = 1000;
            Serial_tty_secondary.ReadTimeout = 1000;
            Serial_tty_secondary.DtrEnable = true;
            Serial_tty_secondary.RtsEnable = true;
            Serial_tty_secondary.Open();
        }
        /// <summary>
        /// Opens the primary port and verifies the gun in two stages. Stage one: this side sends a
        /// fresh SHA-256 challenge and checks the gun's 32-byte answer against its own hash of that
        /// challenge plus fixed bytes. Stage two: the gun sends 32 bytes, this side answers with a
        /// hash over them plus fixed bytes, and the gun replies with a text line. Both stages must
        /// pass; otherwise the method throws, and LightgunStart prints the message.
        /// </summary>
        void HandshakeWithLightgun()
        {
            Serial_tty = new SerialPort();
            Serial_tty.PortName = strSerialPortWrite;
            Serial_tty.BaudRate = 115200; // 9600, 14400, 19200, 28800, 31250, 38400, or 115200
            Serial_tty.DtrEnable = true;
            Serial_tty.RtsEnable = true;
            // Opened with default settings apart from baud rate and DTR/RTS. The read timeout is
            // infinite by default, which matters for the blocking reads below.
            Serial_tty.Open();
            bool boolVerified = false;

            if (!boolVerified)
            {
                byte[] Data = new byte[7];
                Data[0] = Convert.ToByte(170);
                Data[1] = Convert.ToByte(110);
                Data[2] = Convert.ToByte(0);
                Data[3] = Convert.ToByte(0);
                Data[4] = Convert.ToByte(0);
                Data[5] = Convert.ToByte(0);
                Data[6] = Convert.ToByte(187);
                // Command 110 starts stage one.
                Serial_tty.Write(Data, 0, 7);

                // Any reply already waiting is discarded so it is not mistaken for the 32-byte
                // answer.
                if (Serial_tty.BytesToRead > 0)
                {
                    Thread.Sleep(100);
                    String tempVal = Serial_tty.ReadExisting();

                }
                // The challenge is the SHA-256 of a new GUID's text, so each run sends different
                // bytes.
                String guid = System.Guid.NewGuid().ToString();
                SHA256 mySHA256 = SHA256.Create();
                byte[] bytes = System.Text.Encoding.ASCII.GetBytes(guid);
                byte[] tempHash = mySHA256.ComputeHash(bytes);
                Serial_tty.Write(tempHash, 0, 32);

                // The expected answer is hashed over 73 bytes: the 32 challenge bytes, followed by
                // the characters at positions 32 to 72 of the fixed string. Its first 32
                // characters are not used.
                byte[] completeBytes = new byte[73];
                for (int i = 0; i < 32; i++)
                {
                    completeBytes[i] = tempHash[i];

                }
                string FixedText = "ThisSpaceIsBlankThisSpaceIsBlankLorlevikLightgun364294735243894HaveANiceDay";
                for (int i = 32; i < 73; i++)
                {
                    completeBytes[i] = Convert.ToByte(FixedText.ToCharArray()[i]);
                }
                byte[] hashValue = mySHA256.ComputeHash(completeBytes);
                // The wait has no time limit; if fewer than 32 bytes ever arrive, this loop does
                // not end.
                while (Serial_tty.BytesToRead < 32)
                {
                    Thread.Sleep(10);

                }
                Thread.Sleep(5);
                string sendData = "";
                byte[] ResponseValue = new byte[32];
                Serial_tty.Read(ResponseValue, 0, 32);

                // Byte-by-byte comparison of all 32 bytes; any difference fails stage one.
                bool BytesAreTheSame = true;
                for (int i = 0; i < 32; i++)
                {
                    if (ResponseValue[i] != hashValue[i]) BytesAreTheSame = false;
                }

                // A stage-one failure does not stop the exchange. Stage two still runs, and the
                // final check below throws.
                boolVerified = BytesAreTheSame;

                if (Serial_tty.BytesToRead > 0)
                {
                    String tempVal = Serial_tty.ReadExisting();
                }
                // Command 109 starts stage two; the gun then sends 32 bytes of its own.
                Data[1] = Convert.ToByte(109);
                Serial_tty.Write(Data, 0, 7);

                string GeneratedByteString = "1234567890123456789012345678901260341663085532170074617363215964123456";

                while (Serial_tty.BytesToRead < 32)
                {
                    Thread.Sleep(10);

                }

                // The buffer is 70 bytes: the gun's 32 bytes followed by string characters 32 to
                // 69. The hash below covers only the first 64 bytes, so only characters 32 to 63
                // take part.
                byte[] HashedMessage = new byte[70];
                Serial_tty.Read(HashedMessage, 0, 32);
                for (int i = 32; i < 70; i++)
                {
                    HashedMessage[i] = Convert.ToByte(GeneratedByteString.ToCharArray()[i]);
                }
                SHA256 mySHA256New = SHA256.Create();

                // The 32-byte digest is sent back as the stage-two answer.
                byte[] byteHash = mySHA256New.ComputeHash(HashedMessage, 0, 64);

                Serial_tty.Write(byteHash, 0, 32);

                // Waits for at least five bytes, then reads up to the newline. The line must equal
                // "true" exactly.
                while (Serial_tty.BytesToRead < 5)
                {
                    Thread.Sleep(10);

                }

                string TestVal = Serial_tty.ReadLine();

                Console.WriteLine(LightgunGunName + " Starting.....");

                // On acceptance, command 121 is sent twice, 150 ms apart.
                if (TestVal == "true")
                {
                    Data = new byte[7];
                    Data[0] = Convert.ToByte(170);
                    Data[1] = Convert.ToByte(121);
                    Data[2] = Convert.ToByte(0);
                    Data[3] = Convert.ToByte(0);
                    Data[4] = Convert.ToByte(0);
                    Data[5] = Convert.ToByte(0);
                    Data[6] = Convert.ToByte(187);
                    Serial_tty.Write(Data, 0, 7);

                    Thread.Sleep(150);

                    Serial_tty.Write(Data, 0, 7);


                }
                else
                {
                    // Any other reply fails the whole exchange, even if stage one matched.
                    boolVerified = false;
                }

            }
            // Reached with false if either stage failed.
            if (!boolVerified)
             {
                Console.WriteLine("Please connect lightgun");
                throw new Exception("Cannot communicate with lightgun");
            }
        }
        void Poll()
        {
            SdlInterface.KeyboardPoll();
        }
        /// <summary>
        /// Opens the camera and prepares output. A configured video device is used as given;
        /// otherwise /dev/video numbers are searched for the name read from the gun. Player 1
        /// searches upward from 0 and Player 2 downward from 10, so two guns with the same camera
        /// name tend to claim different devices. After opening, camera controls are applied, the
        /// trigger state is reset, and SDL is started if enabled.
        /// </summary>
        void MainLoopStart()
        {

            if (intConsoleOutputVerbose0to2 > 1) Console.WriteLine("Starting Camera " + intCameraResX.ToString() + "x" + intCameraResY.ToString());
        
            // A configured device still has to pass the presence check on /dev/v4l/by-id, which
            // throws if the expected name fragment is missing.
            if (strVideoDevice != "")
            {
                CheckForLorlevikLightgun2();
                Console.WriteLine("Starting camera " + strVideoDevice);
                CameraInterface.StartCamera(ref cap, strVideoDevice, intCameraResX, intCameraResY, strCameraVideoEncodingMjpegOrYUYV);
            }
            else
            {
                bool boolFoundCameraDeviceIndex = false;
                string CameraDeviceIndex = "";
                // One directory listing is reused as a quick existence test before each sysfs name
                // check.
                string ListOfVideoDevices = GetListOfVideoDevices();
                // Player 1 takes the lowest-numbered match from 0 to 9; setting i to 10 ends the
                // loop.
                if (!Player2)
                {
                    for (int i = 0; i < 10; i++)
                    {
                        if (ListOfVideoDevices.Contains("/dev/video" + i.ToString()) && CheckForCameraName(i.ToString(), LightgunCameraName))
                        {
                            CameraDeviceIndex = i.ToString();
                            boolFoundCameraDeviceIndex = true;
                            Console.WriteLine(LightgunGunName + " Found Camera " + LightgunCameraName + " on /dev/video" + CameraDeviceIndex);
                            i = 10;
                        }
                    }
                }
                else
                {
                    // Player 2 takes the highest-numbered match from 10 down to 0; setting i to −1
                    // ends the loop.
                    for (int i = 10; i >= 0; i--)
                    {
                        if (ListOfVideoDevices.Contains("/dev/video" + i.ToString()) && CheckForCameraName(i.ToString(), LightgunCameraName))
                        {
                            CameraDeviceIndex = i.ToString();
                            boolFoundCameraDeviceIndex = true;
                            Console.WriteLine(LightgunGunName + " Found Camera " + LightgunCameraName + " on /dev/video" + CameraDeviceIndex);
                            i = -1;
                        }
                    }
                }


                // No matching device was found. The exception goes up to LightgunStart's catch,
                // which closes the ports.
                if (boolFoundCameraDeviceIndex == false)
                {
                    Console.WriteLine("Could not find Lorlevik Lightgun Camera Device.");
                    Console.WriteLine("Camera ID maybe incorrectly set, please see CameraBoardSwap.pdf in the Lorlevik software zip.");
                    throw new Exception("Please connect Lorlevik Lightgun. E765");
                }
                // The found path is stored so that the presence check and later messages use it.
                strVideoDevice = "/dev/video" + CameraDeviceIndex;
                CheckForLorlevikLightgun2();
                CameraInterface.StartCamera(ref cap, strVideoDevice, intCameraResX, intCameraResY, strCameraVideoEncodingMjpegOrYUYV);
            }

            //Now apply the camera settings
            CameraSettings();
            // Trigger state starts cleared, so in LowResource mode no frame is processed until the
            // gun sends 120.
            TriggerEnabled = false;
            FrameCounter = 0;
            // The first SDL argument is 10 with the thin-border flag and 40 without it.
            if (boolEnableSDL)
            {
                if (boolThinSdlBorder)
                {
                    SdlInterface.StartSDL(10, true);
                }
                else
                {
                    SdlInterface.StartSDL(40, true);
                }
            }
        }
        /// <summary>
        /// Runs the frame loop. It allocates one full-resolution descriptor, then repeatedly gets a
        /// frame (retrying empty reads), points the descriptor at it and calls ProcessImage, or
        /// sleeps while a skip count is pending. In LowResource mode it also polls the gun for
        /// trigger, calibration and button bytes before each frame. The loop ends on ExitApp, or
        /// once Count passes 3600 outside calibration mode.
        /// </summary>
        void MainLoopMiddle()
        {
            // The bitmap's own pixel storage is not what gets read: bmData.Pointer is replaced
            // with each frame's buffer before processing.
            bm = new AForge.Bitmap(Convert.ToInt16(intCameraResX), Convert.ToInt16(intCameraResY), 3);
            bmData = bm.LockBits(new AForge.Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadWrite);
            // Three bytes per pixel with no row padding. For example, a width of 640 gives a
            // stride of 1920.
            bmData.PixelWidth = 3;
            bmData.Stride = bm.Width * bmData.PixelWidth;

            if (intConsoleOutputVerbose0to2 > 1) Console.WriteLine("About to start processing video frames.");
            int TestCount = 3600;
            // Count only grows in SDL or 30-second mode. Without either, the loop ends only
            // through ExitApp or an exception. Calibration mode keeps the loop running past the
            // count limit.
            while ((Count <= TestCount || boolInCalibrationMode == true) && ExitApp == false)
            {
                // At 3600 frames this is the limit that the "30" flag refers to.
                if (boolEnableSDL||boolOnlyRunForThirtySeconds) Count++;
                videoframeBuffer TempImage;
                DateTime dtFrameReadStart = DateTime.Now;
                int SkipIfFrameNotGood = 0;
                bool boolGotFrame = true;
                // Reading frames in LowResource mode starts with one mode-0 read. The gun is then
                // polled up to three times, with a 4 ms sleep whenever nothing is waiting.
                if (LowResource)
                {
                    //This is done because there is one more frame avaible.  Discard so we always have the latest.
                    CameraInterface.GetFrame(cap, 0);
                    for (int x = 0; x < 3; x++)
                    {
                        if (Serial_tty.BytesToRead > 0)
                        {
                            int tempByte = Serial_tty.ReadByte();
                            // 120 enables the trigger and stops polling so the frame is processed
                            // at once; 121 disables it.
                            if (tempByte == 120)
                            {
                                if (intConsoleOutputVerbose0to2 > 0) Console.WriteLine("Trigger Enabled");
                                TriggerEnabled = true;
                                if (ContinueToMoveOnTrigger) TriggerJustEnabled = true;
                                x = 3;
                            }
                            if (tempByte == 121)
                            {
                                if (intConsoleOutputVerbose0to2 > 0) Console.WriteLine("Trigger Disabled");
                                TriggerEnabled = false;
                            }

                            // Same calibration byte handling as in MoveMouse; MoveMouse does it
                            // only when LowResource is off, so both modes see these bytes.
                            if (tempByte == 200)
                            {
                                Console.WriteLine("Entered Calibration Mode");
                                boolInCalibrationMode = true;
                            }
                            if (tempByte == 201)
                            {
                                Console.WriteLine("Calibration Set");
                                boolPerformCalibration = true;
                            }
                            // 201 both requests a save and leaves calibration mode; 202 only
                            // leaves.
                            if (tempByte == 201 || tempByte == 202)
                            {
                                Console.WriteLine("Exit Calibration");
                                boolInCalibrationMode = false;
                            }
                            // A 254 byte is followed by two button-state bytes and one more byte,
                            // which is discarded. They are read only if more than two bytes are
                            // waiting.
                            if (tempByte == 254)
                            {
                                if (Serial_tty.BytesToRead > 2)
                                {
                                    ButtonState1 = Serial_tty.ReadByte();
                                    ButtonState2 = Serial_tty.ReadByte();
                                    Serial_tty.ReadByte();
                                }

                            }
                            // Everything else waiting is discarded, so only the first byte of each
                            // poll is interpreted.
                            while (Serial_tty.BytesToRead > 0)
                            {
                                Serial_tty.ReadByte();
                            }

                        }
                        else
                        {
                            // Nothing waiting: a short sleep before the next of the three polls.
                            Thread.Sleep(4);
                        }
                    }
                }
                // In LowResource mode with the trigger off (and FrameCounter at most 20), no frame
                // is read or processed in this pass.
                if (TriggerEnabled == false && LowResource == true && FrameCounter <=20)
                {
                    //Don't do anything, it's saving the CPU compute for more useful things
                }
                else
                {
                    // Mirrors the gate above: FrameCounter is zeroed while the trigger is off.
                    if (TriggerEnabled == false) FrameCounter = 0;
                    // With ContinueToMoveOnTrigger off, TriggerEnabled is cleared right after the
                    // gate, so each enable byte lets one low-resource pass through.
                    if (ContinueToMoveOnTrigger == false) TriggerEnabled = false; //so we still move without the trigger
                    // Frame source choice. With DecompressJpegInC and no pending skip, mode 1 is
                    // used, with extra reads in some resource modes. Otherwise a single mode-0
                    // read is made.
                    if (DecompressJpegInC && SkipNextFrame < 1 )
                    {
                        if (LowResource)
                        {
                            // In LowResource mode, a frame right after a trigger enable comes from
                            // DecodeNew; otherwise a mode-0 read is followed by a mode-1 read.
                            if (ContinueToMoveOnTrigger && TriggerJustEnabled == false)
                            {
                                TempImage = CameraInterface.GetFrame(cap, 0);
                                TempImage = CameraInterface.GetFrame(cap, 1);
                            }
                            else
                            {
                                TempImage = CameraInterface.DecodeNew(cap);
                            }
                        }
                        else
                        {
                            // MediumResource adds a mode-0 read before the mode-1 read; only the
                            // second result is kept.
                            if (MediumResource) TempImage = CameraInterface.GetFrame(cap, 0);
                            TempImage = CameraInterface.GetFrame(cap, 1);
                        }
                    }
                    else
                    {
                        TempImage = CameraInterface.GetFrame(cap, 0);
                    }
                    // boolGotFrame works inverted: it starts true, meaning "still need a frame",
                    // and becomes false once a read returns a non-empty image.
                    if (TempImage.Size > 0)
                    {
                        boolGotFrame = false;
                    }
                    else
                    {
                        SkipIfFrameNotGood++;
                    }
                    // Retries with the same mode until a non-empty frame arrives. Empty reads are
                    // counted, including the first attempt.
                    while (boolGotFrame)
                    {
                        if (DecompressJpegInC && SkipNextFrame < 1)
                        {
                            TempImage = CameraInterface.GetFrame(cap, 1);
                        }
                        else
                        {
                            TempImage = CameraInterface.GetFrame(cap, 0);
                        }
                        if (TempImage.Size > 0)
                        {
                            boolGotFrame = false;
                        }
                        else
                        {
                            SkipIfFrameNotGood++;
                            // After more than 100 empty reads the camera is stopped and an
                            // exception is thrown. It leaves the loop, because it is outside the
                            // try below, and reaches LightgunStart's catch.
                            if (SkipIfFrameNotGood > 100)
                            {
                                try
                                {
                                    CameraInterface.StopCamera(cap);
                                }
                                catch { }
                                throw new Exception("Issue reading video frames, check USB connection, exiting");
                            }
                        }
                    }
                    
                    // Start time for ProcessImage's timing prints; it excludes the time spent
                    // waiting for a frame.
                    dtStart = DateTime.Now;
                    if (SkipNextFrame < 1)
                    {
                        // When per-frame saving is on, the full-resolution bitmap is unlocked and
                        // locked again before processing.
                        if (boolSaveEachFrameToFile)
                        {
                            bm.UnlockBits(bmData);
                            bmData = bm.LockBits(new AForge.Rectangle(0, 0, bm.Width, bm.Height), ImageLockMode.ReadWrite);
                        }
                    }
                    // A frame is processed only when no skip is pending.
                    if (SkipNextFrame < 1)
                    {
                        SkipNextFrame = 0;
                        // Any exception in processing, such as a failure while reading corners, is
                        // swallowed: that frame produces no output and the loop continues.
                        try
                        {
                            // In LowResource mode, with no fresh trigger and no stored window, two
                            // more mode-0 reads are made before processing.
                            if (LowResource && TriggerJustEnabled == false && boolGotNewLastreadings == false)
                            {
                                CameraInterface.GetFrame(cap, 0);
                                CameraInterface.GetFrame(cap, 0);
                            }
                            // The descriptor now reads the frame's data, so the filters and
                            // CheckAPixel work on this frame.
                            bmData.Pointer = TempImage.Data;
                            ProcessImage();
                            // The first processed frame after a trigger enable clears the flag, so
                            // only that frame uses command 41.
                            if (ContinueToMoveOnTrigger) TriggerJustEnabled = false;
                            if (LowResource)
                            {
                                //do a quick release and lock to dump the last frame
                                CameraInterface.GetFrameNonBlock(cap, 0);
                            }
                        }
                        catch { }

                    }
                    else
                    {
                        // Skipped passes sleep 10 ms each, which is how long runs without a border
                        // reduce CPU use.
                        SkipNextFrame--;
                        System.Threading.Thread.Sleep(10);
                    }
                    // Measured from before the frame read, so it includes waiting, decoding and
                    // processing time.
                    FrameTime = (DateTime.Now - dtFrameReadStart).Milliseconds;
                    FrameRateQueue.Enqueue(FrameTime);
                    // The average starts after 51 frames and uses integer division. For example,
                    // 50 frames totalling 1650 ms give 33 ms each and 1000/33 = 30 fps.
                    if (FrameRateQueue.Count > 50)
                    {
                        FrameRateQueue.Dequeue();
                        dblAverageFrameRate = 1000 / (FrameRateQueue.Sum() / 50);
                        if (intConsoleOutputVerbose0to2 > 0 && LowResource == false) Console.WriteLine("FrameRate " + dblAverageFrameRate.ToString() + "fps");
                    }
                }
            }

            // Printed only when the frame limit, not the exit gesture, ended the loop.
            if (Count > TestCount && ExitApp == false)
            {
                Console.WriteLine("Calibration utility exited after 30 seconds as designed.");
            }
        }
        /// <summary>
        /// Prints the calibration-complete messages when the exit gesture ended the loop, then
        /// stops the camera whichever way the loop ended.
        /// </summary>
        void MainLoopEnd()
        {
            if (ExitApp) Console.WriteLine(LightgunGunName + " calibration completed after pointing in the bottom right of the screen.");
            if (ExitApp) Console.WriteLine("Calibration will exit after all lightguns have completed calibration screen.");

            CameraInterface.StopCamera(cap);
        }
        /// <summary>
        /// The three phases run in order; an exception in any of them skips the rest, including
        /// StopCamera in MainLoopEnd.
        /// </summary>
        private void StartCamera()
        {
            MainLoopStart();
            MainLoopMiddle();
            MainLoopEnd();
        }

        bool CheckForCameraNameBroken(string DeviceNumber, String CameraName)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "ls";
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "/dev/v4l/by-id";
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            String Output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();



            //This is the result, it is not sorted by name!!!!!!
            string[] lines = Regex.Split(Output, "\r\n|\r|\n");
            foreach (string line in lines)
            {
                Console.WriteLine("Camera Match " + line.Replace("-index", ""));
               
                
                if (line.Replace("-index","").Contains(CameraName) && line.Replace("-index", "").Contains("video" + DeviceNumber)) return true;

            }
            return false;
        }
        bool CheckForCameraNameNew(string DeviceNumber, String CameraName)
        {
           string Device = "/dev/video" + DeviceNumber;
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "udevadm";
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "info --query=all " + Device;
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            String Output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();
            bool WeGotMatch = false;
            if (Output.Contains(CameraName)) WeGotMatch=true;
            return WeGotMatch;
        }
        /// <summary>
        /// Lists /dev/video* through a shell so the glob is expanded; the text output is only
        /// searched with substring tests.
        /// </summary>
        string GetListOfVideoDevices()
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "sh";
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "-c 'ls /dev/video*'";
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            String Output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();
            return Output;
        }
        /// <summary>
        /// Matches a video device by its sysfs name and index. The name file must contain the
        /// camera name, and the index file must contain "0", which limits matches to index-0 nodes
        /// when a camera has several.
        /// </summary>
        bool CheckForCameraName(string DeviceNumber, String CameraName)
        {
            string Device = "/dev/video" + DeviceNumber;
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "cat";
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "/sys/class/video4linux/video" + DeviceNumber.ToString() + "/name";
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            String Output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();

            // Reuses the same start info, changing only the file argument, so the second process
            // also runs cat.
            startInfo.Arguments = "/sys/class/video4linux/video" + DeviceNumber.ToString() + "/index";
            startInfo.RedirectStandardOutput = true;
            process = Process.Start(startInfo);
            String Index = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            process.Close();


            // Both conditions must hold; a missing sysfs file gives empty output and therefore
            // false.
            return (Output.Contains(CameraName) && Index.Contains("0"));
        }
        bool CheckForCameraNameOriginal(string DeviceNumber, String CameraName)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo();
            startInfo.FileName = "ls";
            startInfo.UseShellExecute = false;
            startInfo.Arguments = "/dev";
            startInfo.RedirectStandardOutput = true;
            Process process = Process.Start(startInfo);
            String Output = process.StandardOutput.ReadToEnd();
            if (intConsoleOutputVerbose0to2 > 1) Console.WriteLine(Output);
            process.WaitForExit();
            process.Close();

            String ListItem = "video" + DeviceNumber;
            bool WeGotMatch = false;
            if (Output.Contains(ListItem))
            {
                startInfo.FileName = "v4l2-ctl";
                startInfo.UseShellExecute = false;
                startInfo.Arguments = "-d " + "/dev/video" + DeviceNumber + " --info";
                startInfo.RedirectStandardOutput = true;
                process = Process.Start(startInfo);
                Output = process.StandardOutput.ReadToEnd();
                if (intConsoleOutputVerbose0to2 > 1) Console.WriteLine(Output);
                process.WaitForExit();
                process.Close();

                return Output.Contains(CameraName);
            }
            else
            {
                WeGotMatch = false;
            }

            return WeGotMatch;

        }
        /// <summary>
        /// Applies camera controls and settles orientation. If no exposure is configured and a
        /// camera name is known, the exposure is chosen from the name's length and last letter;
        /// otherwise blank values get defaults. Then exposure mode and value, brightness (lowered
        /// for two named cameras), contrast, saturation, hue and white balance are written through
        /// the open camera handle.
        /// </summary>
        void CameraSettings()
        {
            // Names longer than 11 characters get pauses of 0.5 s before and 1 s after the first
            // exposure-mode write.
            if (LightgunCameraName.Length > 11) Thread.Sleep(500);
            CameraInterface.SetCameraControlExposureAuto(3, cap);
            if (LightgunCameraName.Length > 11) Thread.Sleep(1000);


            // This automatic choice runs only when exposure is blank and a name was read.
            if (strExposure == "" && LightgunCameraName != "")
            {
                strExposure = "78";
                string LastLetter = LightgunCameraName.Substring(LightgunCameraName.Length - 1, 1);
                // Names longer than 11 characters ending in n or A to F get exposure "19". For
                // example, a 12-character name ending in "C" gets 19, while the same name ending
                // in "G" keeps "78".
                if ((LastLetter == "n" || LastLetter == "A" || LastLetter == "B" || LastLetter == "C" || LastLetter == "D" || LastLetter == "E" || LastLetter == "F") && LightgunCameraName.Length > 11)
                {
                    strExposure = "19";
                    Console.WriteLine(LightgunGunName + " Exposure AutoSet to " + strExposure + " (-9)");
                }
                else
                {
                    // Short names (11 characters or fewer): two exact names get "78"; any other
                    // short name gets automatic exposure, unless CameraExposureAuto is set to
                    // something other than blank or "3".
                    if (LightgunCameraName.Length < 12)
                    {
                        if (LightgunCameraName == "LorlevikCamA" || LightgunCameraName == "LorlevikCamB" )
                        {
                            strExposure = "78";
                            Console.WriteLine(LightgunGunName + " Exposure AutoSet to " + strExposure + " (-7)");
                        }
                        else
                        {
                            //Don't know what overwrote the camera name but if it's short assume it's a 2021 camera
                            if (strExposureAuto == "" || strExposureAuto == "3")
                            {
                                // "A" marks automatic exposure; the block below handles it
                                // separately, because "A" cannot be converted to a number.
                                strExposure = "A";
                                Console.WriteLine(LightgunGunName + " Exposure AutoSet to Automatic");
                                Console.WriteLine("If lightgun is struggling to pick up display, try setting CameraExposureAuto to 1 in config instead of blank or 3");
                            }
                            else
                            {
                                strExposure = "78";
                                Console.WriteLine(LightgunGunName + " Exposure AutoSet to " + strExposure + " (-7)");
                            }

                        }
                    }
                    else
                    {
                        // A long name whose last letter is not in the list keeps the "78" set
                        // above.
                        Console.WriteLine(LightgunGunName + " Exposure AutoSet to "+ strExposure +" (-7)");
                    }
                }
            }
            else
            {
                // Exposure is configured, or the name is empty: blank values fall back to auto
                // mode "1" and exposure "79".
                if (strExposureAuto == "") strExposureAuto = "1";
                if (strExposure == "") strExposure = "79";
                Console.WriteLine("As camera is manually set but exposure is auto detect, set to a default " + strExposure + " (-7)");
                Console.WriteLine("You might want to consider setting exposure to 19,39 or 79");
            }
            // Short, non-empty names mean a camera that is not upside down, so percentages are not
            // mirrored and calibration offsets get sign +1.
            if (LightgunCameraName.Length > 0 && LightgunCameraName.Length < 12)
            {
                boolCameraIsUpsideDown = false;
                intCameraIsUpsideDown = 1;
            }
            //2023 models use 1 = manual, 3 = not-manual (odd)
            //Setting strExposure = "A" makes it automatic without messing around with the auto method
            if (strExposure != "A")
            {
                if (strExposureAuto == "") strExposureAuto = "1";
                CameraInterface.SetCameraControlExposureAuto(Convert.ToInt16(strExposureAuto), cap);
                CameraInterface.SetCameraControlExposure(Convert.ToInt16(strExposure), cap);
            }
            else
            {
                //automatic method is 3 - we don't need to set the exposure as it's done automatically
                if (strExposureAuto == "") strExposureAuto = "3";
                // Automatic exposure: the mode defaults to "3", and a fixed exposure of 78 is
                // written as well.
                CameraInterface.SetCameraControlExposureAuto(Convert.ToInt16(strExposureAuto), cap);
                CameraInterface.SetCameraControlExposure(Convert.ToInt16("78"), cap);
            }

            if (LightgunCameraName.Length < 12) Console.WriteLine("Any jpeg errors can be ignored.");
            // For the two named cameras brightness is reduced by 100; for example, 120 becomes 20.
            int TempBrightness = CameraBrightness;
            if (LightgunCameraName.Length < 12 && (LightgunCameraName == "LorlevikCamA" || LightgunCameraName == "LorlevikCamB")) TempBrightness = TempBrightness - 100;
            CameraInterface.SetCameraControlBrightness(TempBrightness, cap);
            CameraInterface.SetCameraControlContrast(CameraContrast, cap);
            // Saturation, hue and white balance use the fixed values from ReadConfigValues.
            CameraInterface.SetCameraControlSaturation(CameraSaturation, cap);
            CameraInterface.SetCameraControlHue(CameraHue, cap);
            CameraInterface.SetCameraControlWhiteBalanceAuto(CameraWhiteBalanceAuto, cap);
            CameraInterface.SetCameraControlWhiteBalance(CameraWhiteBalance, cap);
        }
        /// <summary>
        /// Turns one frame into a position. Steps: apply a pending calibration save; build the
        /// half-resolution mask from the whole frame or the last window; find blobs and keep the
        /// largest convex four-corner one that passes the optional aim filter; add frame corners
        /// for a border cut off by the view. It then refines corners at full resolution, computes
        /// aim percentages (rescaled if the border is partial), mirrors them if needed, updates the
        /// search window, applies anti-jitter and sends the result. The no-border counters and skip
        /// counts are updated at the end.
        /// </summary>
        void ProcessImage()
        {
            // A fresh trigger in LowResource mode discards the stored window, so this frame
            // searches the whole image.
            if (LowResource && TriggerJustEnabled == true) boolGotNewLastreadings = false;

            bool boolDidIGetAReading = false;
            int intBMWidth = bm.Width;
            int intBMHeight = bm.Height;
            if(intConsoleOutputVerbose0to2>1)Console.WriteLine("About to lock image-" + (dtStart - DateTime.Now).Milliseconds.ToString());
            AForge.Bitmap FilteredImage=null;
            AForge.BitmapData greyData=null;
            // A save request from the gun (byte 201) is handled once, using the candidate values
            // from earlier full matches.
            if (boolPerformCalibration)
            {
                boolPerformCalibration = false;
                // Both candidates must lie strictly between −20 and 20, or the request is dropped
                // and the current calibration kept.
                if(NewCalibrationX > -20 && NewCalibrationX < 20 && NewCalibrationY > -20 && NewCalibrationY < 20)
                {
                    // Rounded to two decimals and multiplied by the orientation sign, because the
                    // stored value is multiplied by that sign again wherever it is used.
                    dblCalibrateX = Math.Round(NewCalibrationX, 2, MidpointRounding.ToEven) * intCameraIsUpsideDown;
                    dblCalibrateY = Math.Round(NewCalibrationY, 2, MidpointRounding.ToEven) * intCameraIsUpsideDown;
                    if (AutoSaveCalibrationInLightgun)
                    {
                        byte[] Data = new byte[7];
                        Data[0] = Convert.ToByte(170);
                        Data[1] = Convert.ToByte(0);
                        Data[2] = Convert.ToByte(0);
                        Data[3] = Convert.ToByte(0);
                        Data[4] = Convert.ToByte(0);
                        Data[5] = Convert.ToByte(0);
                        Data[6] = Convert.ToByte(187);
                        //CalibrateX
                        double tmpX = dblCalibrateX;
                        double tmpY = dblCalibrateY;
                        // Encoded as value × 100 + 10000, split into high and low bytes. For
                        // example, 1.25 gives 10125, sent as 39 and 141; −1.25 gives 9875, sent as
                        // 38 and 147. This is the inverse of the decoding in
                        // SetupLightgunSettings.
                        tmpX = (tmpX * 100);
                        tmpY = (tmpY * 100);
                        tmpX = tmpX + 10000;
                        tmpY = tmpY + 10000;
                        Data[1] = Convert.ToByte(106);
                        Data[2] = Convert.ToByte(Math.Floor(tmpX / 256));
                        Data[3] = Convert.ToByte(tmpX % 256);
                        Serial_tty.Write(Data, 0, 7);
                        Thread.Sleep(100);
                        // One reply byte, if present, is discarded after each write.
                        if (Serial_tty.BytesToRead > 0) Serial_tty.ReadByte();
                        Data[1] = Convert.ToByte(107);
                        Data[2] = Convert.ToByte(Math.Floor(tmpY / 256));
                        Data[3] = Convert.ToByte(tmpY % 256);
                        Serial_tty.Write(Data, 0, 7);
                        Thread.Sleep(100);
                        if (Serial_tty.BytesToRead > 0) Serial_tty.ReadByte();
                    }
                }
            }
            
            // The mask has half the camera resolution in each direction; each mask pixel stands
            // for a 2×2 block of frame pixels.
            if (intAlgorithm == 1)
            {
                int intAreaWidth = bm.Width;
                int intAreaHeight = bm.Height;
                int PosX = 0;
                int PosY = 0;
                // Default: the whole frame is filtered into a mask of half width and half height.
                int BmWidth = bm.Width / 2;
                int BmHeight = bm.Height / 2;
                AForge.Rectangle bmArea = new AForge.Rectangle(PosX, PosY, intAreaWidth, intAreaHeight);
                // With a stored window, the source rectangle is the window doubled into frame
                // pixels, and the mask is the window's size. For example, a window at (50,40) of
                // size 200×150 reads frame rectangle (100,80,400,300) into a 200×150 mask.
                if (boolReduceWindow && boolGotNewLastreadings)
                {

                    intAreaWidth = intLastWidthFound * 2;
                    intAreaHeight = intLastHeightFound * 2;
                    PosX = intLastLeftSideFound * 2;
                    PosY = intLastTopSideFound * 2;
                    bmArea = new AForge.Rectangle(PosX, PosY, intAreaWidth, intAreaHeight);
                    BmWidth = intLastWidthFound;
                    BmHeight = intLastHeightFound;

                }
                if (intConsoleOutputVerbose0to2 > 1) Console.WriteLine("Locked Image1-" + (dtStart - DateTime.Now).Milliseconds.ToString());
                // One byte per mask pixel; the stride equals the mask width.
                FilteredImage = new AForge.Bitmap(BmWidth, BmHeight, 3);
                FilteredImage.PixelWidth = 1;
                FilteredImage.Stride = FilteredImage.Width * FilteredImage.PixelWidth;
  
                greyData = FilteredImage.LockBits(new AForge.Rectangle(0, 0, FilteredImage.Width, FilteredImage.Height), ImageLockMode.ReadWrite);
                intBMWidth = bm.Width / 2;
                intBMHeight = bm.Height / 2;
                // The mask is written over the start of the frame buffer rather than into
                // FilteredImage's own storage. Each mask row lands at or before the frame bytes
                // still to be read for it.
                greyData.Pointer = bmData.Pointer;
                greyData.Height = FilteredImage.Height;
                greyData.Width = FilteredImage.Width;
                greyData.Stride = FilteredImage.Width;
                greyData.PixelWidth = 1;
                if (intConsoleOutputVerbose0to2 > 1) Console.WriteLine("Locked Image2-" + (dtStart - DateTime.Now).Milliseconds.ToString());

                if (intConsoleOutputVerbose0to2 > 1) Console.WriteLine("Start Algorithm 1 -" + (dtStart - DateTime.Now).Milliseconds.ToString());
                // Fills the mask with 255 where any frame pixel in the 2×2 block matches the
                // target colour, and with 0 elsewhere.
                FilterImage2(ref bmData, ref greyData, bmArea);
                if (intConsoleOutputVerbose0to2 > 1) Console.WriteLine("End Algorithm 1 -" + (dtStart - DateTime.Now).Milliseconds.ToString());

            }


            // locate blobs
            BlobCounter blobCounter = new BlobCounter();

            // Blobs smaller than 20 mask pixels are dropped, and the rest are ordered by size.
            blobCounter.FilterBlobs = true;
            blobCounter.MinHeight = intMinimumBlobSize;
            blobCounter.MinWidth = intMinimumBlobSize;
            blobCounter.CoupledSizeFiltering = true;
            blobCounter.ObjectsOrder = ObjectsOrder.Size;
            blobCounter.ProcessImage(greyData);
            // Blob rectangles and edge points are in mask coordinates, relative to the window when
            // one is in use.
            Blob[] blobs = blobCounter.GetObjectsInformation();
            // With DecompressJpegInC off, the full-resolution bitmap is unlocked here; otherwise
            // it stays locked for the next frame.
            if (!DecompressJpegInC)bm.UnlockBits(bmData);
            FilteredImage.UnlockBits(greyData);
            if (intConsoleOutputVerbose0to2 > 1) Console.WriteLine("Blob Counter Done-" + blobs.Length.ToString() + "blobs-" + (dtStart - DateTime.Now).Milliseconds.ToString());
            SimpleShapeChecker shapeChecker = new SimpleShapeChecker();

            List<IntPoint> edgePoints=null;
            List<IntPoint> cornerPoints = null;
            // Tracks the largest bounding-box area seen so far; −1 means no candidate yet.
            double largestArea = 0;
            int largestAreaIndex = -1;
                    // Every blob is tested, not only the biggest, because the largest blob need
                    // not be a four-corner convex shape or contain the aim point.
                    for (int i = 0, n = blobs.Length; i < n; i++)
                    {
                        edgePoints = blobCounter.GetBlobsEdgePoints(blobs[i]);


                        // A blob whose box reaches the right or bottom mask edge, or lies within
                        // one pixel of the left or top, gets the matching frame corner added, but
                        // only where two such edges meet. This lets a border that runs out of view
                        // still close into a quad.
                        if (boolCloseMode)
                        {
                            if (blobs[i].Rectangle.Right == intBMWidth && blobs[i].Rectangle.Bottom == intBMHeight)
                            {
                                edgePoints.Add(new IntPoint(intBMWidth - 1, intBMHeight - 1));
                            }
                            if (blobs[i].Rectangle.Left <= 1 && blobs[i].Rectangle.Bottom == intBMHeight)
                            {
                                edgePoints.Add(new IntPoint(1, intBMHeight - 1));
                            }
                            if (blobs[i].Rectangle.Right == intBMWidth && blobs[i].Rectangle.Top <= 1)
                            {
                                edgePoints.Add(new IntPoint(intBMWidth - 1, 1));
                            }
                            if (blobs[i].Rectangle.Left <= 1 && blobs[i].Rectangle.Top <= 1)
                            {
                                edgePoints.Add(new IntPoint(1, 1));
                            }
                        }




                        // Only blobs whose edge points form a convex polygon with exactly four
                        // corners are considered.
                        if (shapeChecker.IsConvexPolygon(edgePoints, out cornerPoints))
                        {
                            PolygonSubType subType = shapeChecker.CheckPolygonSubType(cornerPoints);

                            // only do things with quads
                            if (cornerPoints.Count == 4)
                            {
                                bool MatchOkay = true;
                                // With the aim filter on, the aim point must fall inside the quad.
                                // The centre is half the mask size plus the calibration shift. For
                                // example, with width 320, calibration 2.5 and sign −1 the centre
                                // is 160 − 8 = 152.
                                if (boolMatchOnlyWherePointing)
                                {
                                    double ImageCentreX = (intBMWidth / 2) + (((dblCalibrateX/100))*intBMWidth * intCameraIsUpsideDown);
                                    double ImageCentreY = (intBMHeight / 2) + (((dblCalibrateY / 100)) * intBMHeight * intCameraIsUpsideDown);

                                    //lets move the cornerpoints to 0,0 for the percentage calculation
                                    if (boolReduceWindow && boolGotNewLastreadings)
                                    {
                                        // In window mode the corners are moved by the window
                                        // origin, so they share coordinates with the centre; the
                                        // points are changed in the list itself.
                                        for (int y = 0; y < cornerPoints.Count; y++)
                                        {
                                            IntPoint temp = new IntPoint();
                                            temp.X = cornerPoints[y].X + intLastLeftSideFound;
                                            temp.Y = cornerPoints[y].Y + intLastTopSideFound;
                                            cornerPoints[y] = temp;
                                        }
                                        double[] ShotRatios = GetXYPercentagesMatrix(cornerPoints, ImageCentreX, ImageCentreY, intBMWidth, intBMHeight);

                                        // X must lie within 0–100.
                                        if (ShotRatios[0] < 0) MatchOkay = false;
                                        if (ShotRatios[0] > 100) MatchOkay = false;
                                        if (!boolCameraIsUpsideDown)
                                        {
                                            // Y bounds are shifted by the gunsight offset: up for
                                            // a camera that is not upside down, down for one that
                                            // is. For example, with 4.9 the accepted range is
                                            // 4.9–104.9 or −4.9–95.1.
                                            if (ShotRatios[1] < 0 + dblYOffsetGunsight) MatchOkay = false;
                                            if (ShotRatios[1] > 100 + dblYOffsetGunsight) MatchOkay = false;
                                        }
                                        else
                                        {
                                            if (ShotRatios[1] < 0 - dblYOffsetGunsight) MatchOkay = false;
                                            if (ShotRatios[1] > 100 - dblYOffsetGunsight) MatchOkay = false;
                                        }
                                    }
                                    else
                                    {
                                        double[] ShotRatios = GetXYPercentagesMatrix(cornerPoints, ImageCentreX, ImageCentreY, intBMWidth, intBMHeight);

                                        if (ShotRatios[0] < 0) MatchOkay = false;
                                        if (ShotRatios[0] > 100) MatchOkay = false;
                                        if (!boolCameraIsUpsideDown)
                                        {
                                            if (ShotRatios[1] < 0 + dblYOffsetGunsight) MatchOkay = false;
                                            if (ShotRatios[1] > 100 + dblYOffsetGunsight) MatchOkay = false;
                                        }
                                        else
                                        {
                                            if (ShotRatios[1] < 0 - dblYOffsetGunsight) MatchOkay = false;
                                            if (ShotRatios[1] > 100 - dblYOffsetGunsight) MatchOkay = false;
                                        }
                                    }
                                }

                                if (MatchOkay)
                                {

                                    //Determine the bounding box here, if it's bigger than old one then carry on
                                    //find largest and smallest X and Y, then multiply the width and height to get the area of the box
                                    //if the area is bigger than largest so far then keep it else move on to the next blob


                                    List<IntPoint> SortCornerListByX = cornerPoints.OrderBy(o => o.X).ToList();
                                    // The area is the bounding box of the four corners. For
                                    // example, corners with X 10, 12, 198, 200 and Y 5, 8, 150,
                                    // 152 give 190 × 147 = 27930.
                                    double MinMaxWidth = SortCornerListByX[3].X - SortCornerListByX[0].X;
                                    List<IntPoint> SortCornerListByY = cornerPoints.OrderBy(o => o.Y).ToList();
                                    double MinMaxHeight = SortCornerListByY[3].Y - SortCornerListByY[0].Y;

                                    double MaxArea = Math.Abs(MinMaxWidth * MinMaxHeight);

                                    // Strictly greater, so among equal areas the earliest blob is
                                    // kept.
                                    if (MaxArea > largestArea)
                                    {
                                        largestArea = MaxArea;
                                        largestAreaIndex = i;
                                    }
                                }
                            }
                        }
                    }
                    if (intConsoleOutputVerbose0to2 > 1) Console.WriteLine("FoundLargestBlob" + blobs.Length.ToString() + "-" + (dtStart - DateTime.Now).Milliseconds.ToString());

            bool WillUpdateSerial = false;
            // Nothing passed: no position is sent and no window is stored this frame.
            if (blobs.Length> 0 && largestAreaIndex > -1 )
            {
               
                edgePoints = blobCounter.GetBlobsEdgePoints(blobs[largestAreaIndex]);

                // Starts as a full match and is cleared if any frame corner has to be added.
                boolGotFullMatch = true;
                if (boolCloseMode)
                {
                    //New fancy bit, if a blob is touching an edge add an item to the list to squeeze it
                    if (blobs[largestAreaIndex].Rectangle.Right == intBMWidth && blobs[largestAreaIndex].Rectangle.Bottom == intBMHeight)
                    {
                        edgePoints.Add(new IntPoint(intBMWidth-1, intBMHeight-1));
                        boolGotFullMatch = false;
                    }
                    if (blobs[largestAreaIndex].Rectangle.Left<=1 && blobs[largestAreaIndex].Rectangle.Bottom == intBMHeight)
                    {
                        edgePoints.Add(new IntPoint(1, intBMHeight-1));
                        boolGotFullMatch = false;
                    }
                    if (blobs[largestAreaIndex].Rectangle.Right == intBMWidth && blobs[largestAreaIndex].Rectangle.Top<=1)
                    {
                        edgePoints.Add(new IntPoint(intBMWidth-1, 1));
                        boolGotFullMatch = false;
                    }
                    if (blobs[largestAreaIndex].Rectangle.Left <= 1 && blobs[largestAreaIndex].Rectangle.Top <= 1)
                    {
                        edgePoints.Add(new IntPoint(1, 1));
                        boolGotFullMatch = false;
                    }

                    // Only a border touching no frame corner updates the reference size used for
                    // rescaling partial borders.
                    if(boolGotFullMatch)
                    {
                        intLastFullMatchWidth = blobs[largestAreaIndex].Rectangle.Width;
                        intLastFullMatchHeight = blobs[largestAreaIndex].Rectangle.Height;
                    }
                }
                // Recomputes the four corners for the chosen blob from the same edge points and
                // added corners as in the candidate loop.
                shapeChecker.IsConvexPolygon(edgePoints, out cornerPoints);
                // Aim point in mask coordinates, shifted by calibration in percent of mask size,
                // with the orientation sign.
                double ImageCentreX = (intBMWidth / 2) + (((dblCalibrateX / 100)) * intBMWidth *  intCameraIsUpsideDown);
                double ImageCentreY = (intBMHeight / 2) + (((dblCalibrateY / 100)) * intBMHeight *  intCameraIsUpsideDown);

                //lets move the cornerpoints to 0,0 for the percentage calculation
                if (boolReduceWindow && boolGotNewLastreadings)
                {
                    // Window offset again, so the corners and centre are in whole-mask
                    // coordinates.
                    for (int y = 0; y < cornerPoints.Count; y++)
                    {
                        IntPoint temp = new IntPoint();
                        temp.X = cornerPoints[y].X + intLastLeftSideFound;
                        temp.Y = cornerPoints[y].Y + intLastTopSideFound;
                        cornerPoints[y] = temp;
                    }
                }
                // Corner refinement: the mask corners are scaled to full-resolution frame
                // coordinates, and each is checked against the real frame pixels.
                if(boolAnalyseCorners)
                {
                    //We are going to multiply our points x2 and recheck all the corner pixels around each point to get a higher resolution
                    for (int i = 0; i < cornerPoints.Count; i++)
                    {
                        // Doubling turns a mask corner into the top-left pixel of its 2×2 frame
                        // block. For example, (100,50) becomes (200,100).
                        cornerPoints[i] = new IntPoint(cornerPoints[i].X * 2, cornerPoints[i].Y * 2);
                    }
                    // The centre is recomputed at full resolution. For example, mask width 320
                    // with calibration 2.5 and sign −1 gives 320 − 16 = 304.
                    ImageCentreX = intBMWidth + (((dblCalibrateX / 100)) * (intBMWidth*2) * intCameraIsUpsideDown);
                    ImageCentreY = intBMHeight + (((dblCalibrateY / 100)) * (intBMHeight*2) * intCameraIsUpsideDown);
                    //This is so we can work out if the pixel is outside/along or inside the rectangle and move it accordingly

                    IntPoint topLeftCorner = new IntPoint(cornerPoints[0].X, cornerPoints[0].Y);
                    IntPoint topRightCorner = new IntPoint(cornerPoints[0].X, cornerPoints[0].Y);
                    IntPoint bottomLeftCorner = new IntPoint(cornerPoints[0].X, cornerPoints[0].Y);
                    IntPoint bottomRightCorner = new IntPoint(cornerPoints[0].X, cornerPoints[0].Y);

                    // Corners are sorted by X. The two leftmost become top-left and bottom-left by
                    // comparing Y; the two rightmost become top-right and bottom-right the same
                    // way.
                    List<IntPoint> OrderedCornerPoints = cornerPoints.OrderBy(o => o.X).ToList();
                    // The smaller Y is higher in the image, so that point is the top corner of the
                    // pair.
                    if (OrderedCornerPoints[0].Y < OrderedCornerPoints[1].Y)
                    {
                        topLeftCorner.X = OrderedCornerPoints[0].X;
                        topLeftCorner.Y = OrderedCornerPoints[0].Y;

                        bottomLeftCorner.X = OrderedCornerPoints[1].X;
                        bottomLeftCorner.Y = OrderedCornerPoints[1].Y;
                    }
                    else
                    {
                        topLeftCorner.X = OrderedCornerPoints[1].X;
                        topLeftCorner.Y = OrderedCornerPoints[1].Y;

                        bottomLeftCorner.X = OrderedCornerPoints[0].X;
                        bottomLeftCorner.Y = OrderedCornerPoints[0].Y;
                    }
                    if (OrderedCornerPoints[2].Y < OrderedCornerPoints[3].Y)
                    {
                        topRightCorner.X = OrderedCornerPoints[2].X;
                        topRightCorner.Y = OrderedCornerPoints[2].Y;

                        bottomRightCorner.X = OrderedCornerPoints[3].X;
                        bottomRightCorner.Y = OrderedCornerPoints[3].Y;
                    }
                    else
                    {
                        topRightCorner.X = OrderedCornerPoints[3].X;
                        topRightCorner.Y = OrderedCornerPoints[3].Y;

                        bottomRightCorner.X = OrderedCornerPoints[2].X;
                        bottomRightCorner.Y = OrderedCornerPoints[2].Y;

                    }

                    // The list is rewritten in the order top-left, top-right, bottom-right,
                    // bottom-left; the probes below rely on this order.
                    cornerPoints[0] = topLeftCorner;
                    cornerPoints[1] = topRightCorner;
                    cornerPoints[2] = bottomRightCorner;
                    cornerPoints[3] = bottomLeftCorner;

                    //search the X of cornerpoint X/Y and see what we get
                    bool[,] SearchGrid = new bool[2, 2];
                    // Top-left corner: its 2×2 block is probed. If the corner pixel itself
                    // matches, nothing changes. If both the right and lower neighbours match,
                    // nothing changes either. If only one matches, the corner moves one pixel
                    // toward it. If neither matches, it moves one pixel diagonally down-right.
                    SearchGrid[0, 0] = CheckAPixel(cornerPoints[0].X, cornerPoints[0].Y);
                    SearchGrid[1, 0] = CheckAPixel(cornerPoints[0].X + 1, cornerPoints[0].Y);
                    SearchGrid[0, 1] = CheckAPixel(cornerPoints[0].X, cornerPoints[0].Y + 1);
                    SearchGrid[1, 1] = CheckAPixel(cornerPoints[0].X + 1, cornerPoints[0].Y + 1);
                    //0=no black border, 1=blackborder
                    if(SearchGrid[0, 0] == false)
                    {
                        if (SearchGrid[1, 0] == true && SearchGrid[0, 1] == true)
                        {
                            //this is perfect!!!!
                        }
                        else if (SearchGrid[1, 0] == true || SearchGrid[0, 1] == true)
                        {
                            //this can be shifted
                            if (SearchGrid[1, 0] == true) cornerPoints[0] = new IntPoint(cornerPoints[0].X + 1, cornerPoints[0].Y);
                            if (SearchGrid[0, 1] == true) cornerPoints[0] = new IntPoint(cornerPoints[0].X, cornerPoints[0].Y + 1);
                        }
                        else
                        {
                            //this can be shifted
                            cornerPoints[0] = new IntPoint(cornerPoints[0].X + 1, cornerPoints[0].Y + 1);
                        }
                    }
                    /////////
                    SearchGrid[0, 0] = CheckAPixel(cornerPoints[1].X, cornerPoints[1].Y);
                    // Top-right corner: if its right neighbour matches, the corner moves right one
                    // pixel. Otherwise it moves right when both the corner pixel and the
                    // lower-right pixel match, diagonally down-right when only the lower-right
                    // pixel matches, and down when neither matches.
                    SearchGrid[1, 0] = CheckAPixel(cornerPoints[1].X + 1, cornerPoints[1].Y);
                    SearchGrid[0, 1] = CheckAPixel(cornerPoints[1].X, cornerPoints[1].Y + 1);
                    SearchGrid[1, 1] = CheckAPixel(cornerPoints[1].X + 1, cornerPoints[1].Y + 1);
                    //0=no black border, 1=blackborder
                    if (SearchGrid[1, 0] == false)
                    {
                        if (SearchGrid[0, 0] == true && SearchGrid[1, 1] == true)
                        {
                            //this can be shifted
                            cornerPoints[1]=new IntPoint(cornerPoints[1].X+1, cornerPoints[1].Y);
                        }
                        else if (SearchGrid[0, 0] == true || SearchGrid[1, 1] == true)
                        {
                            //this can be shifted
                            
                            if (SearchGrid[1, 1] == true) cornerPoints[1] = new IntPoint(cornerPoints[1].X + 1, cornerPoints[1].Y +1);
                        }
                        else
                        {
                            //this can be shifted
                            cornerPoints[1] = new IntPoint(cornerPoints[1].X, cornerPoints[1].Y + 1);
                        }
                    }
                    else
                    {
                        //this can be shifted
                        cornerPoints[1] = new IntPoint(cornerPoints[1].X + 1, cornerPoints[1].Y);
                    }
                    ///////////
                    SearchGrid[0, 0] = CheckAPixel(cornerPoints[2].X, cornerPoints[2].Y);
                    // Bottom-right corner: if the lower-right pixel matches, or both its right and
                    // lower neighbours match, it moves diagonally. If only one of those neighbours
                    // matches, it moves one pixel toward it.
                    SearchGrid[1, 0] = CheckAPixel(cornerPoints[2].X + 1, cornerPoints[2].Y);
                    SearchGrid[0, 1] = CheckAPixel(cornerPoints[2].X, cornerPoints[2].Y + 1);
                    SearchGrid[1, 1] = CheckAPixel(cornerPoints[2].X + 1, cornerPoints[2].Y + 1);
                    //0=no black border, 1=blackborder
                    if (SearchGrid[1, 1] == false)
                    {
                        if (SearchGrid[1, 0] == true && SearchGrid[0, 1] == true)
                        {
                            //this can be shifted
                            cornerPoints[2] = new IntPoint(cornerPoints[2].X + 1, cornerPoints[2].Y + 1);
                        }
                        else if (SearchGrid[1, 0] == true || SearchGrid[0, 1] == true)
                        {
                            //this can be shifted
                            if (SearchGrid[1, 0] == true) cornerPoints[2] = new IntPoint(cornerPoints[2].X + 1, cornerPoints[2].Y);
                            if (SearchGrid[0, 1] == true) cornerPoints[2] = new IntPoint(cornerPoints[2].X, cornerPoints[2].Y + 1);
                        }
                    }
                    else
                    {
                        //this can be shifted
                        cornerPoints[2] = new IntPoint(cornerPoints[2].X + 1, cornerPoints[2].Y + 1);
                    }
                    ////
                    SearchGrid[0, 0] = CheckAPixel(cornerPoints[3].X, cornerPoints[3].Y);
                    // Bottom-left corner: if the lower neighbour matches, the corner moves down.
                    // Otherwise it moves down when the corner and lower-right pixels both match,
                    // diagonally when only the lower-right matches, and right when neither
                    // matches.
                    SearchGrid[1, 0] = CheckAPixel(cornerPoints[3].X + 1, cornerPoints[3].Y);
                    SearchGrid[0, 1] = CheckAPixel(cornerPoints[3].X, cornerPoints[3].Y + 1);
                    SearchGrid[1, 1] = CheckAPixel(cornerPoints[3].X + 1, cornerPoints[3].Y + 1);
                    //0=no black border, 1=blackborder
                    if (SearchGrid[0, 1] == false)
                    {
                        if (SearchGrid[0, 0] == true && SearchGrid[1, 1] == true)
                        {
                            //this can be shifted
                            cornerPoints[3] = new IntPoint(cornerPoints[3].X, cornerPoints[3].Y + 1);
                        }
                        else if (SearchGrid[0, 0] == true || SearchGrid[1, 1] == true)
                        {
                            //this can be shifted
                            if (SearchGrid[0, 0] == true) cornerPoints[3] = new IntPoint(cornerPoints[3].X, cornerPoints[3].Y);
                            if (SearchGrid[1, 1] == true) cornerPoints[3] = new IntPoint(cornerPoints[3].X + 1, cornerPoints[3].Y + 1);
                        }
                        else
                        {
                            //this can be shifted
                            cornerPoints[3] = new IntPoint(cornerPoints[3].X + 1, cornerPoints[3].Y);
                        }
                    }
                    else
                    {
                        //this can be shifted
                        cornerPoints[3] = new IntPoint(cornerPoints[3].X, cornerPoints[3].Y + 1);
                    }
                    //////////
                }
                // Percentages are 0–100 across the quad, with 50 at its centre; they can fall
                // outside that range when the aim point is outside the quad.
                double[] ShotRatios = null;
                double ShotRatioX = 0;
                double ShotRatioY = 0;
                // A partial border (cut off by the frame) has no sight-point or calibration
                // candidate computed; only the cursor position is worked out.
                if (!boolGotFullMatch)
                {
                    //while we wait for the start of the black borders/corners to fill in the image we don't need as high resolution as we just need to move the cursor.
                    ShotRatios = GetXYPercentagesMatrix(cornerPoints, ImageCentreX, ImageCentreY, intBMWidth, intBMHeight);
                    ShotRatioX = ShotRatios[0];
                    ShotRatioY = ShotRatios[1];
                    // Once a full border has been seen, percentages inside the visible part are
                    // rescaled to the last full size, as if the hidden part were still there.
                    if (boolCloseMode && intLastFullMatchWidth > 0)
                    {
                        if (blobs[largestAreaIndex].Rectangle.Right == intBMWidth && blobs[largestAreaIndex].Rectangle.Bottom == intBMHeight)
                        {
                            // Border cut at bottom-right: the visible part starts at the real
                            // left/top edge, so only scaling applies. For example, 80% of a
                            // visible width of 200, against a full width of 250, gives 64%.
                            ShotRatioX = (ShotRatioX / 100) * blobs[largestAreaIndex].Rectangle.Width / intLastFullMatchWidth * 100;
                            ShotRatioY = (ShotRatioY / 100) * blobs[largestAreaIndex].Rectangle.Height / intLastFullMatchHeight * 100;
                        }
                        if (blobs[largestAreaIndex].Rectangle.Left <= 1 && blobs[largestAreaIndex].Rectangle.Bottom == intBMHeight)
                        {
                            // Cut on the left: the hidden width is added in front. For example,
                            // 50% of 200 plus the hidden 50, over 250, gives 60%.
                            ShotRatioX = (((ShotRatioX / 100) * blobs[largestAreaIndex].Rectangle.Width) + (intLastFullMatchWidth - blobs[largestAreaIndex].Rectangle.Width)) / intLastFullMatchWidth * 100;
                            ShotRatioY = (ShotRatioY / 100) * blobs[largestAreaIndex].Rectangle.Height / intLastFullMatchHeight * 100;
                        }
                        if (blobs[largestAreaIndex].Rectangle.Right == intBMWidth && blobs[largestAreaIndex].Rectangle.Top <= 1)
                        {
                            ShotRatioX = (ShotRatioX / 100) * blobs[largestAreaIndex].Rectangle.Width / intLastFullMatchWidth * 100;
                            // Cut at the top: the hidden height is added above in the same way,
                            // while X is only scaled.
                            ShotRatioY = ((ShotRatioY / 100) * blobs[largestAreaIndex].Rectangle.Height + (intLastFullMatchHeight - blobs[largestAreaIndex].Rectangle.Height)) / intLastFullMatchHeight * 100;
                        }
                        if (blobs[largestAreaIndex].Rectangle.Left <= 1 && blobs[largestAreaIndex].Rectangle.Top <= 1)
                        {
                            ShotRatioX = (((ShotRatioX / 100) * blobs[largestAreaIndex].Rectangle.Width) + (intLastFullMatchWidth - blobs[largestAreaIndex].Rectangle.Width))/ intLastFullMatchWidth * 100;
                            ShotRatioY = (((ShotRatioY / 100) * blobs[largestAreaIndex].Rectangle.Height) + (intLastFullMatchHeight - blobs[largestAreaIndex].Rectangle.Height)) / intLastFullMatchHeight * 100;
                        }
                    }
                }
                else
                {
                    // A full border gives the position and also a calibration candidate from where
                    // the gunsight point falls.
                    ShotRatios = GetXYPercentagesMatrix(cornerPoints, ImageCentreX, ImageCentreY, intBMWidth, intBMHeight);
                    ShotRatioX = ShotRatios[0];
                    ShotRatioY = ShotRatios[1];
                    double[] FrontSight;
                    // The sight point is the quad's centre shifted by the gunsight offset. The
                    // sign of the shift follows the orientation, and the call is repeated at
                    // doubled size when corners were refined.
                    if (!boolCameraIsUpsideDown)
                    {
                        FrontSight = WorkOutCentreOfQuad(cornerPoints, 0, dblYOffsetGunsight, intBMWidth, intBMHeight);
                        if(boolAnalyseCorners)FrontSight = WorkOutCentreOfQuad(cornerPoints, 0, dblYOffsetGunsight, intBMWidth*2, intBMHeight*2);
                    }
                    else
                    {
                        FrontSight = WorkOutCentreOfQuad(cornerPoints, 0, -dblYOffsetGunsight, intBMWidth, intBMHeight);
                        if (boolAnalyseCorners) FrontSight = WorkOutCentreOfQuad(cornerPoints, 0, -dblYOffsetGunsight, intBMWidth * 2, intBMHeight * 2);
                    }

                    // The candidate is the sight point's distance from the image centre, in
                    // percent of image size, with the sign flipped.
                    if (!boolAnalyseCorners)
                    {
                        NewCalibrationX = -1*(((intBMWidth / 2) - FrontSight[0]) / (intBMWidth)) * 100;
                        NewCalibrationY = -1*(((intBMHeight / 2) - FrontSight[1]) / (intBMHeight)) * 100;
                    }
                    else
                    {
                        // For example, with mask width 320 and a sight X of 336 at full
                        // resolution: −((320 − 336) / 640) × 100 = 2.5.
                        NewCalibrationX = -1 * (((intBMWidth) - FrontSight[0]) / (intBMWidth*2)) * 100;
                        NewCalibrationY = -1 * (((intBMHeight) - FrontSight[1]) / (intBMHeight*2)) * 100;
                    }
                }


                // An upside-down camera mirrors both axes: 100 − value. For example, 30 becomes
                // 70.
                if (boolCameraIsUpsideDown)
                {
                    ShotRatioX = 50 - ShotRatioX + 50;
                    ShotRatioY = 50 - ShotRatioY + 50;
                }

                // A position is sent unless anti-jitter holds it back.
                WillUpdateSerial = true;


                // Only a full match stores a new search window; partial matches leave the next
                // frame searching the whole mask.
                if (boolReduceWindow && boolGotFullMatch)
                {
                    intLastLeftSideFound = intBMWidth;
                    intLastTopSideFound = intBMHeight;
                    int maxX = 0;
                    int maxY = 0;

                    if(boolAnalyseCorners)
                    {
                        for (int i = 0; i < cornerPoints.Count; i++)
                        {
                            // Refined corners are halved back to mask coordinates before the box
                            // is taken.
                            cornerPoints[i] = new IntPoint(cornerPoints[i].X / 2, cornerPoints[i].Y / 2);
                        }
                    }


                    // Bounding box of the four corners; the minimum starts at the mask size so any
                    // corner is lower.
                    for (int i = 0; i < cornerPoints.Count; i++)
                    {
                        if (cornerPoints[i].X < intLastLeftSideFound) intLastLeftSideFound = cornerPoints[i].X;
                        if (cornerPoints[i].Y < intLastTopSideFound) intLastTopSideFound = cornerPoints[i].Y;
                        if (cornerPoints[i].X > maxX) maxX = cornerPoints[i].X;
                        if (cornerPoints[i].Y > maxY) maxY = cornerPoints[i].Y;
                    }
                    if(intConsoleOutputVerbose0to2 > 2)
                    {
                        Console.WriteLine("OriginalLastX:" + intLastLeftSideFound.ToString());
                    }
                    intLastWidthFound = maxX - intLastLeftSideFound;
                    intLastHeightFound = maxY - intLastTopSideFound;
                    // A 15% margin is added on each side. For example, a box from X 100 to 260
                    // (width 160) becomes left 76 and width 208. Convert.ToInt16 rounds the
                    // margins.
                    intLastLeftSideFound = intLastLeftSideFound - Convert.ToInt16(intLastWidthFound * 0.15);
                    intLastTopSideFound = intLastTopSideFound - Convert.ToInt16(intLastHeightFound * 0.15);

                    //we need to determine if the blob has reached the view limits, if it has we need to cancel out of revealing area mode as it's 
                    //likely that a blob is at an edge.
                    intLastWidthFound = Convert.ToInt16(intLastWidthFound * 1.3);
                    intLastHeightFound = Convert.ToInt16(intLastHeightFound * 1.3);
                    // The window origin is clamped at 0, but the size is not reduced.
                    if (intLastLeftSideFound < 0) intLastLeftSideFound = 0;
                    if (intLastTopSideFound < 0) intLastTopSideFound = 0;
                    // The window counts only if it fits inside the mask and is at least one eighth
                    // of the mask in each direction. For example, 76 + 208 = 284 fits in 320, and
                    // 208 is at least 40.
                    boolDidIGetAReading = true;
                    if(intConsoleOutputVerbose0to2 > 3) Console.WriteLine("boolDidIGetAReading1:" + boolDidIGetAReading.ToString());
                    if (intLastWidthFound + intLastLeftSideFound > intBMWidth) boolDidIGetAReading = false;
                    if (intLastHeightFound + intLastTopSideFound > intBMHeight) boolDidIGetAReading = false;
                    if (intLastWidthFound < intBMWidth / 8) boolDidIGetAReading = false;
                    if (intLastHeightFound < intBMHeight / 8) boolDidIGetAReading = false;
                    if (intConsoleOutputVerbose0to2 > 3) Console.WriteLine("LastX:" + intLastLeftSideFound.ToString());
                    if (intConsoleOutputVerbose0to2 > 3) Console.WriteLine("LastY:" + intLastTopSideFound.ToString());
                    if (intConsoleOutputVerbose0to2 > 3) Console.WriteLine("LastWidth:" + intLastWidthFound.ToString());
                    if (intConsoleOutputVerbose0to2 > 3) Console.WriteLine("LastHeight:" + intLastHeightFound.ToString());
                    if (intConsoleOutputVerbose0to2 > 3) Console.WriteLine("boolDidIGetAReading2:" + boolDidIGetAReading.ToString());
                }
                // Anti-jitter starts only once five readings are stored. A reading is sent if it
                // differs from at least one stored X or Y by more than the threshold. If all
                // stored values are within 1 point of the new one, nothing is sent.
                if (boolEnableAntiJitter == true && Last5X.Count > 4)
                {
                    WillUpdateSerial = false;
                    foreach (double aDouble in Last5X)
                    {
                        double TempValue =  aDouble - ShotRatioX;
                        if (Math.Abs(TempValue) > dblAntiJitterPercentage)
                        {
                            WillUpdateSerial = true;
                        }
                    }
                    foreach (double aDouble in Last5Y)
                    {
                        double TempValue = aDouble - ShotRatioY;
                        if (Math.Abs(TempValue) > dblAntiJitterPercentage)
                        {
                            WillUpdateSerial = true;
                        }
                    }
                }
                // Sent readings, not raw ones, go into the history, so a held-back reading does
                // not shift the comparison window.
                if (WillUpdateSerial)
                {
                    MoveMouse(ShotRatioX, ShotRatioY, false, false);
                    if (boolEnableAntiJitter == true)
                    {
                        Last5X.Enqueue(ShotRatioX);
                        Last5Y.Enqueue(ShotRatioY);
                        if (Last5X.Count > 5)
                        {
                            Last5X.Dequeue();
                            Last5Y.Dequeue();
                        }
                    }
                }

            }


            // With no position sent, Player 1's SDL window is still refreshed, except in
            // frozen-screen mode.
            if (WillUpdateSerial == false)
            {
                if(boolEnableSDL && Player2 == false)
                {
                    if (OnlyLightgunInSdl == false)
                    {
                        //in OnlyLightgunInSdl mode we don't refresh the SDL window, it's frozen, this gives clients a crosshair demo of the lightgun
                        SdlInterface.RefreshSDLWithCrosshairs();
                    }
                }
            }
            if (intConsoleOutputVerbose0to2 > 1) Console.WriteLine("ProcessedLargestBlob-" + (dtStart - DateTime.Now).Milliseconds.ToString());

            // When a secondary port is configured and no position went out, MoveMouse runs in
            // buttons-only mode. The primary port then receives the last position again, and the
            // secondary packet carries X and Y bytes of 0.
            if (boolUInput==false)
            {
                if (strSerialPortSecondary != "" && WillUpdateSerial == false)
                {
                    MoveMouse(0, 0, false, true);
                }
            }
            if (intConsoleOutputVerbose0to2 > 0) Console.WriteLine("Time taken to process image -" + (dtStart - DateTime.Now).Milliseconds.ToString());

            // A valid window resets the no-border count and any pending skip, and makes the next
            // frame use the window.
            if (boolDidIGetAReading == true)
            {
                NoBorderDetectedCount = 0;
                SkipNextFrame = 0;
                boolGotNewLastreadings = true;
                if(intConsoleOutputVerbose0to2 > 1) Console.WriteLine("GotNewLastReadings");
            }
            else
            {
                boolGotNewLastreadings = false;
                // In LowResource mode misses are not counted, so frame skipping never starts
                // there.
                if (LowResource == false ) NoBorderDetectedCount++;
                // After more than 3600 misses in a row, each processed frame is followed by 10
                // skipped passes of 10 ms each.
                if (NoBorderDetectedCount > 3600)
                {
                    if(intConsoleOutputVerbose0to2 > 1) Console.WriteLine("3600 non detections in a row (1min)");
                    SkipNextFrame = 10;
                }
                // After more than 6000 misses the skip rises to 30, and the count is held at 6002
                // so that it stops growing.
                if (NoBorderDetectedCount > 6000)
                {
                    if (intConsoleOutputVerbose0to2 > 1 && NoBorderDetectedCount == 6001) Console.WriteLine("36000 non detections in a row (10min)");
                    NoBorderDetectedCount = 6002; //we don't want to count any higher or it'll flip back to zero after a long period.
                    SkipNextFrame = 30;
                }
            }
        }
        /// <summary>
        /// Tests one full-resolution frame pixel with the same rule as the mask filter. At least
        /// one channel must be above its brightness floor, and the squared RGB distance to the
        /// target must be at most the squared radius. No bounds check is made on the coordinates.
        /// </summary>
        unsafe bool CheckAPixel(int PixelX, int PixelY)
        {
            
            byte* pointer = (byte*)(void*)bmData.Pointer;
            int stride = bmData.Stride;
            // Three bytes per pixel. For example, (10,2) with a stride of 1920 is byte 3840 + 30 =
            // 3870.
            byte* byteXYChannelData = pointer + (PixelY * stride) + (PixelX * 3);

            int differenceRed = ColourSearchRed - byteXYChannelData[RedChannel];
            int differenceGreen = ColourSearchGreen - byteXYChannelData[GreenChannel];
            int differenceBlue = ColourSearchBlue - byteXYChannelData[BlueChannel];
            // For example, with target red 200, green 30, blue 10, a pixel of red 190, green 40,
            // blue 20 has differences 10, −10, −10, a sum of 300 ≤ 1600, so it matches.
            if ((byteXYChannelData[BlueChannel] > (intMinBrightnessB)
                        || byteXYChannelData[GreenChannel] > (intMinBrightnessG)
                        || byteXYChannelData[RedChannel] > (intMinBrightnessR))
                        && !((differenceRed * differenceRed)
                            + (differenceGreen * differenceGreen)
                            + (differenceBlue * differenceBlue)
                            > (FilterRadiusSquared)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        double RadianToDegree(double Rad)
        {
            return Rad * 57.2957795130823209;

        }
        double DegreeToRadian(double Deg)
        {
            return Deg / 57.2957795130823209;

        }
        unsafe void FilterImage1(ref AForge.BitmapData bitmapData, ref AForge.BitmapData greyBMdata)
        {
            int PixelSize = 3; // 24 bit BGR
            //layout  [B][G][R]
            //pixel   [0][1][2]

            byte* datascan0 = (byte*)(void*)bitmapData.Pointer;
            byte* greyscan0 = (byte*)(void*)greyBMdata.Pointer;

            // Stride: The number of BYTES that one horizontal line of pixels consumes.
            int dataStride = bitmapData.Stride;
            int greyStride = greyBMdata.Stride;

            for (int y = 0; y < greyBMdata.Height; ++y)
            {
                byte* currentLineCamera1 = datascan0 + (2 * y * dataStride);
                byte* currentLineCamera2 = datascan0 + ((2 * y + 1) * dataStride);
                byte* currentLineResult = greyscan0 + (y * greyStride); // We are using the 8-bit grey bitmap, so the stride is a hint about the #bytes/line
                for (int x = 0; x < greyBMdata.Width; ++x)
                {
                   
                    int PixelLocation = x * 2 * PixelSize;
                    int BlueLocation = PixelLocation + BlueChannel; // value = 0 or 3 for orig image
                    int GreenLocation = PixelLocation + GreenChannel; // value = 1 or 4 for orig image
                    int RedLocation = PixelLocation + RedChannel; // value = 2 or 5 for orig image

                    byte RedValue = currentLineCamera1[RedLocation];
                    byte GreenValue = currentLineCamera1[GreenLocation];
                    byte BlueValue = currentLineCamera1[BlueLocation];
                    int DifferenceRed = ColourSearchRed - RedValue;
                    int DifferenceGreen = ColourSearchGreen - GreenValue;
                    int DifferenceBlue = ColourSearchBlue - BlueValue;

                    if ((BlueValue > (intMinBrightnessB) || GreenValue > (intMinBrightnessG) || RedValue > (intMinBrightnessR)) &&
                        !((DifferenceRed * DifferenceRed) + (DifferenceGreen * DifferenceGreen) + (DifferenceBlue * DifferenceBlue) > (FilterRadiusSquared)))
                    {//if it's the colour we want set it white
                        currentLineResult[x] = 255;
                    }
                    else
                    {
                        PixelLocation = (x * 2 + 1) * PixelSize;
                        BlueLocation = PixelLocation + BlueChannel; // value = 0 or 3 for orig image
                        GreenLocation = PixelLocation + GreenChannel; // value = 1 or 4 for orig image
                        RedLocation = PixelLocation + RedChannel; // value = 2 or 5 for orig image

                        RedValue = currentLineCamera1[RedLocation];
                        GreenValue = currentLineCamera1[GreenLocation];
                        BlueValue = currentLineCamera1[BlueLocation];
                        DifferenceRed = ColourSearchRed - RedValue;
                        DifferenceGreen = ColourSearchGreen - GreenValue;
                        DifferenceBlue = ColourSearchBlue - BlueValue;

                        if ((BlueValue > (intMinBrightnessB) || GreenValue > (intMinBrightnessG) || RedValue > (intMinBrightnessR)) &&
                            !((DifferenceRed * DifferenceRed) + (DifferenceGreen * DifferenceGreen) + (DifferenceBlue * DifferenceBlue) > (FilterRadiusSquared)))
                        {//if it's the colour we want set it white
                            currentLineResult[x] = 255;
                        }
                        else
                        {
                            PixelLocation = x * 2 * PixelSize;
                            BlueLocation = PixelLocation + BlueChannel; // value = 0 or 3 for orig image
                            GreenLocation = PixelLocation + GreenChannel; // value = 1 or 4 for orig image
                            RedLocation = PixelLocation + RedChannel; // value = 2 or 5 for orig image

                            RedValue = currentLineCamera2[RedLocation];
                            GreenValue = currentLineCamera2[GreenLocation];
                            BlueValue = currentLineCamera2[BlueLocation];
                            DifferenceRed = ColourSearchRed - RedValue;
                            DifferenceGreen = ColourSearchGreen - GreenValue;
                            DifferenceBlue = ColourSearchBlue - BlueValue;
                            if ((BlueValue > (intMinBrightnessB) || GreenValue > (intMinBrightnessG) || RedValue > (intMinBrightnessR)) &&
                                !((DifferenceRed * DifferenceRed) + (DifferenceGreen * DifferenceGreen) + (DifferenceBlue * DifferenceBlue) > (FilterRadiusSquared)))
                            {//if it's the colour we want set it white
                                currentLineResult[x] = 255;
                            }
                            else
                            {
                                PixelLocation = (x * 2 + 1) * PixelSize;
                                BlueLocation = PixelLocation + BlueChannel; // value = 0 or 3 for orig image
                                GreenLocation = PixelLocation + GreenChannel; // value = 1 or 4 for orig image
                                RedLocation = PixelLocation + RedChannel; // value = 2 or 5 for orig image

                                RedValue = currentLineCamera2[RedLocation];
                                GreenValue = currentLineCamera2[GreenLocation];
                                BlueValue = currentLineCamera2[BlueLocation];
                                DifferenceRed = ColourSearchRed - RedValue;
                                DifferenceGreen = ColourSearchGreen - GreenValue;
                                DifferenceBlue = ColourSearchBlue - BlueValue;
                                if ((BlueValue > (intMinBrightnessB) || GreenValue > (intMinBrightnessG) || RedValue > (intMinBrightnessR)) &&
                                    !((DifferenceRed * DifferenceRed) + (DifferenceGreen * DifferenceGreen) + (DifferenceBlue * DifferenceBlue) > (FilterRadiusSquared)))
                                {//if it's the colour we want set it white
                                    currentLineResult[x] = 255;
                                }
                                else
                                    {
                                     currentLineResult[x] = 0; // Make black.
                                }
                            }
                        }
                        

                    }
                }
            }
        }

        /// <summary>
        /// Builds the half-resolution mask. Mask pixel (x,y) is 255 if any of frame pixels (2x,2y),
        /// (2x+1,2y), (2x,2y+1), (2x+1,2y+1), counted from the area's top-left, matches the target
        /// colour; otherwise it is 0. The four are tested in that order, and testing stops at the
        /// first match. The mask's Height and Width set how many rows and columns are produced.
        /// </summary>
        unsafe void FilterImage2(ref AForge.BitmapData bitmapData, ref AForge.BitmapData greyBMdata,AForge.Rectangle bmArea)
        {
            // Bytes per frame pixel, set to 3 in MainLoopMiddle.
            int PixelSize = bitmapData.PixelWidth;

            //layout  [B][G][R]
            //pixel   [0][1][2]

            byte* datascan0 = (byte*)(void*)bitmapData.Pointer;
            byte* greyscan0 = (byte*)(void*)greyBMdata.Pointer;

            // Stride: The number of BYTES that one horizontal line of pixels consumes.
            int dataStride = bitmapData.Stride;
            int greyStride = greyBMdata.Stride;
            int PixelWidthFinal = bitmapData.PixelWidth;
            int BluePositionLocation;
            int GreenPositionLocation;
            int RedPositionLocation;
            byte RedValue;
            byte GreenValue;
            byte BlueValue;
            int DifferenceRed;
            int DifferenceGreen;
            int DifferenceBlue;
            int PixelLocation;
            for (int y = 0; y < greyBMdata.Height; ++y)
            {
                // The two frame rows feeding mask row y, offset by the area's left and top edges.
                // For example, y = 3 in an area starting at top 80 reads frame rows 86 and 87.
                byte* currentLineCamera1 = datascan0 + (2 * y * dataStride) + (bmArea.Left*PixelWidthFinal)  + (bmArea.Top * dataStride);
                byte* currentLineCamera2 = datascan0 + ((2 * y + 1) * dataStride) + (bmArea.Left * PixelWidthFinal) + (bmArea.Top * dataStride);
                byte* currentLineResult = greyscan0 + (y * greyStride); // We are using the 8-bit grey bitmap, so the stride is a hint about the #bytes/line
                for (int x = 0; x < greyBMdata.Width; ++x)
                {
                   
                    // First candidate: the even column of the upper row. For example, x = 5 reads
                    // the pixel at byte 30.
                    PixelLocation = x * 2 * PixelSize;
                    BluePositionLocation = PixelLocation + BlueChannel; // value = 0 or 3 for orig image
                    GreenPositionLocation = PixelLocation + GreenChannel; // value = 1 or 4 for orig image
                    RedPositionLocation = PixelLocation + RedChannel; // value = 2 or 5 for orig image

                    RedValue = currentLineCamera1[RedPositionLocation];
                    GreenValue = currentLineCamera1[GreenPositionLocation];
                    BlueValue = currentLineCamera1[BluePositionLocation];
                    DifferenceRed = ColourSearchRed - RedValue;
                    DifferenceGreen = ColourSearchGreen - GreenValue;
                    DifferenceBlue = ColourSearchBlue - BlueValue;

                    if ((BlueValue > (intMinBrightnessB) || GreenValue > (intMinBrightnessG) || RedValue > (intMinBrightnessR)) &&
                        !((DifferenceRed * DifferenceRed) + (DifferenceGreen * DifferenceGreen) + (DifferenceBlue * DifferenceBlue) > (FilterRadiusSquared)))
                    {//if it's the colour we want set it white
                        currentLineResult[x] = 255;
                    }
                    else
                    {
                        // Second candidate: the odd column of the upper row, byte 33 for x = 5.
                        PixelLocation = (x * 2 +1) * PixelSize;
                        BluePositionLocation = PixelLocation + BlueChannel; // value = 0 or 3 for orig image
                        GreenPositionLocation = PixelLocation + GreenChannel; // value = 1 or 4 for orig image
                        RedPositionLocation = PixelLocation + RedChannel; // value = 2 or 5 for orig image

                        RedValue = currentLineCamera1[RedPositionLocation];
                        GreenValue = currentLineCamera1[GreenPositionLocation];
                        BlueValue = currentLineCamera1[BluePositionLocation];
                        DifferenceRed = ColourSearchRed - RedValue;
                        DifferenceGreen = ColourSearchGreen - GreenValue;
                        DifferenceBlue = ColourSearchBlue - BlueValue;

                        if ((BlueValue > (intMinBrightnessB) || GreenValue > (intMinBrightnessG) || RedValue > (intMinBrightnessR)) &&
                            !((DifferenceRed * DifferenceRed) + (DifferenceGreen * DifferenceGreen) + (DifferenceBlue * DifferenceBlue) > (FilterRadiusSquared)))
                        {//if it's the colour we want set it white
                            currentLineResult[x] = 255;
                        }
                        else
                        {
                            // Third candidate: the even column of the lower row.
                            PixelLocation = x * 2 * PixelSize;
                            BluePositionLocation = PixelLocation + BlueChannel; // value = 0 or 3 for orig image
                            GreenPositionLocation = PixelLocation + GreenChannel; // value = 1 or 4 for orig image
                            RedPositionLocation = PixelLocation + RedChannel; // value = 2 or 5 for orig image

                            RedValue = currentLineCamera2[RedPositionLocation];
                            GreenValue = currentLineCamera2[GreenPositionLocation];
                            BlueValue = currentLineCamera2[BluePositionLocation];
                            DifferenceRed = ColourSearchRed - RedValue;
                            DifferenceGreen = ColourSearchGreen - GreenValue;
                            DifferenceBlue = ColourSearchBlue - BlueValue;
                            if ((BlueValue > (intMinBrightnessB) || GreenValue > (intMinBrightnessG) || RedValue > (intMinBrightnessR)) &&
                                !((DifferenceRed * DifferenceRed) + (DifferenceGreen * DifferenceGreen) + (DifferenceBlue * DifferenceBlue) > (FilterRadiusSquared)))
                            {//if it's the colour we want set it white
                                currentLineResult[x] = 255;
                            }
                            else
                            {
                                // Fourth candidate: the odd column of the lower row.
                                PixelLocation = (x * 2 + 1) * PixelSize;
                                BluePositionLocation = PixelLocation + BlueChannel; // value = 0 or 3 for orig image
                                GreenPositionLocation = PixelLocation + GreenChannel; // value = 1 or 4 for orig image
                                RedPositionLocation = PixelLocation + RedChannel; // value = 2 or 5 for orig image

                                RedValue = currentLineCamera2[RedPositionLocation];
                                GreenValue = currentLineCamera2[GreenPositionLocation];
                                BlueValue = currentLineCamera2[BluePositionLocation];
                                DifferenceRed = ColourSearchRed - RedValue;
                                DifferenceGreen = ColourSearchGreen - GreenValue;
                                DifferenceBlue = ColourSearchBlue - BlueValue;
                                if ((BlueValue > (intMinBrightnessB) || GreenValue > (intMinBrightnessG) || RedValue > (intMinBrightnessR)) &&
                                    !((DifferenceRed * DifferenceRed) + (DifferenceGreen * DifferenceGreen) + (DifferenceBlue * DifferenceBlue) > (FilterRadiusSquared)))
                                {//if it's the colour we want set it white
                                    currentLineResult[x] = 255;
                                }
                                else
                                {
                                    // None of the four matched.
                                    currentLineResult[x] = 0; // Make black.
                                }
                            }
                        }


                    }
                }
            }
        }
        unsafe void FilterImage2Old(ref AForge.BitmapData bitmapData, ref AForge.BitmapData greyBMdata,AForge.Rectangle bmArea)
        {
            int PixelSize = 3; // 24 bit BGR
                               //layout  [B][G][R]
                               //pixel   [0][1][2]

            byte* datascan0 = (byte*)(void*)bitmapData.Pointer;
            byte* greyscan0 = (byte*)(void*)greyBMdata.Pointer;

            int dataStride = bitmapData.Stride;
            int greyStride = greyBMdata.Stride;
            int BluePositionLocation;
            int GreenPositionLocation;
            int RedPositionLocation;
            byte RedValue;
            byte GreenValue;
            byte BlueValue;
            int DifferenceRed;
            int DifferenceGreen;
            int DifferenceBlue;

            int PixelLocation;
            for (int y = 0; y < greyBMdata.Height; ++y)
            {
                byte* currentLineCamera1 = datascan0 + (2 * y * dataStride) +(bmArea.Left * PixelSize)+(bmArea.Top*dataStride);
                byte* currentLineCamera2 = datascan0 + ((2 * y + 1) * dataStride) + (bmArea.Left * PixelSize) + (bmArea.Top * dataStride);
                byte* currentLineResult = greyscan0 + (y * greyStride); // We are using the 8-bit grey bitmap, so the stride is a hint about the #bytes/line
                for (int x = 0; x < greyBMdata.Width; ++x)
                {

                    PixelLocation = x * 2 * PixelSize;
                    BluePositionLocation = PixelLocation + BlueChannel; // value = 0 or 3 for orig image
                    GreenPositionLocation = PixelLocation + GreenChannel; // value = 1 or 4 for orig image
                    RedPositionLocation = PixelLocation + RedChannel; // value = 2 or 5 for orig image

                    RedValue = currentLineCamera1[RedPositionLocation];
                    GreenValue = currentLineCamera1[GreenPositionLocation];
                    BlueValue = currentLineCamera1[BluePositionLocation];
                    DifferenceRed = ColourSearchRed - RedValue;
                    DifferenceGreen = ColourSearchGreen - GreenValue;
                    DifferenceBlue = ColourSearchBlue - BlueValue;

                    if ((BlueValue > (intMinBrightnessB) || GreenValue > (intMinBrightnessG) || RedValue > (intMinBrightnessR)) &&
                        !((DifferenceRed * DifferenceRed) + (DifferenceGreen * DifferenceGreen) + (DifferenceBlue * DifferenceBlue) > (FilterRadiusSquared)))
                    {//if it's the colour we want set it white
                        currentLineResult[x] = 255;
                    }
                    else
                    {
                        PixelLocation = (x * 2 + 1) * PixelSize;
                        BluePositionLocation = PixelLocation + BlueChannel; // value = 0 or 3 for orig image
                        GreenPositionLocation = PixelLocation + GreenChannel; // value = 1 or 4 for orig image
                        RedPositionLocation = PixelLocation + RedChannel; // value = 2 or 5 for orig image

                        RedValue = currentLineCamera1[RedPositionLocation];
                        GreenValue = currentLineCamera1[GreenPositionLocation];
                        BlueValue = currentLineCamera1[BluePositionLocation];
                        DifferenceRed = ColourSearchRed - RedValue;
                        DifferenceGreen = ColourSearchGreen - GreenValue;
                        DifferenceBlue = ColourSearchBlue - BlueValue;

                        if ((BlueValue > (intMinBrightnessB) || GreenValue > (intMinBrightnessG) || RedValue > (intMinBrightnessR)) &&
                            !((DifferenceRed * DifferenceRed) + (DifferenceGreen * DifferenceGreen) + (DifferenceBlue * DifferenceBlue) > (FilterRadiusSquared)))
                        {//if it's the colour we want set it white
                            currentLineResult[x] = 255;
                        }
                        else
                        {
                            PixelLocation = x * 2 * PixelSize;
                            BluePositionLocation = PixelLocation + BlueChannel; // value = 0 or 3 for orig image
                            GreenPositionLocation = PixelLocation + GreenChannel; // value = 1 or 4 for orig image
                            RedPositionLocation = PixelLocation + RedChannel; // value = 2 or 5 for orig image

                            RedValue = currentLineCamera2[RedPositionLocation];
                            GreenValue = currentLineCamera2[GreenPositionLocation];
                            BlueValue = currentLineCamera2[BluePositionLocation];
                            DifferenceRed = ColourSearchRed - RedValue;
                            DifferenceGreen = ColourSearchGreen - GreenValue;
                            DifferenceBlue = ColourSearchBlue - BlueValue;
                            if ((BlueValue > (intMinBrightnessB) || GreenValue > (intMinBrightnessG) || RedValue > (intMinBrightnessR)) &&
                                !((DifferenceRed * DifferenceRed) + (DifferenceGreen * DifferenceGreen) + (DifferenceBlue * DifferenceBlue) > (FilterRadiusSquared)))
                            {//if it's the colour we want set it white
                                currentLineResult[x] = 255;
                            }
                            else
                            {
                                PixelLocation = (x * 2 + 1) * PixelSize;
                                BluePositionLocation = PixelLocation + BlueChannel; // value = 0 or 3 for orig image
                                GreenPositionLocation = PixelLocation + GreenChannel; // value = 1 or 4 for orig image
                                RedPositionLocation = PixelLocation + RedChannel; // value = 2 or 5 for orig image

                                RedValue = currentLineCamera2[RedPositionLocation];
                                GreenValue = currentLineCamera2[GreenPositionLocation];
                                BlueValue = currentLineCamera2[BluePositionLocation];
                                DifferenceRed = ColourSearchRed - RedValue;
                                DifferenceGreen = ColourSearchGreen - GreenValue;
                                DifferenceBlue = ColourSearchBlue - BlueValue;
                                if ((BlueValue > (intMinBrightnessB) || GreenValue > (intMinBrightnessG) || RedValue > (intMinBrightnessR)) &&
                                    !((DifferenceRed * DifferenceRed) + (DifferenceGreen * DifferenceGreen) + (DifferenceBlue * DifferenceBlue) > (FilterRadiusSquared)))
                                {//if it's the colour we want set it white
                                    currentLineResult[x] = 255;
                                }
                                else
                                {
                                    currentLineResult[x] = 0; // Make black.
                                }
                            }
                        }


                    }
                }
            }
        }
        /// <summary>
        /// Returns the gunsight point for a quad. The corners are sorted into top-left, top-right,
        /// bottom-right, bottom-left, and the order is rotated when the quad is taller than wide,
        /// depending on strGangstaSetting. The arranged points, the offsets and the camera centre
        /// are passed to Transforms.TransformSinglePoint, whose result is returned unchanged.
        /// </summary>
        public double[] WorkOutCentreOfQuad(List<IntPoint> corners,double OffsetX,double OffsetY,int CamWidth,int CamHeight)
        {
            IntPoint topLeftCorner = new IntPoint(corners[0].X, corners[0].Y);
            IntPoint topRightCorner = new IntPoint(corners[0].X, corners[0].Y);
            IntPoint bottomLeftCorner = new IntPoint(corners[0].X, corners[0].Y);
            IntPoint bottomRightCorner = new IntPoint(corners[0].X, corners[0].Y);

            // Same corner sorting as in ProcessImage: sort by X, then split each pair by Y.
            List<IntPoint> OrderedCornerPoints = corners.OrderBy(o => o.X).ToList();
            if (OrderedCornerPoints[0].Y < OrderedCornerPoints[1].Y)
            {
                topLeftCorner.X = OrderedCornerPoints[0].X;
                topLeftCorner.Y = OrderedCornerPoints[0].Y;

                bottomLeftCorner.X = OrderedCornerPoints[1].X;
                bottomLeftCorner.Y = OrderedCornerPoints[1].Y;
            }
            else
            {
                topLeftCorner.X = OrderedCornerPoints[1].X;
                topLeftCorner.Y = OrderedCornerPoints[1].Y;

                bottomLeftCorner.X = OrderedCornerPoints[0].X;
                bottomLeftCorner.Y = OrderedCornerPoints[0].Y;
            }
            if (OrderedCornerPoints[2].Y < OrderedCornerPoints[3].Y)
            {
                topRightCorner.X = OrderedCornerPoints[2].X;
                topRightCorner.Y = OrderedCornerPoints[2].Y;

                bottomRightCorner.X = OrderedCornerPoints[3].X;
                bottomRightCorner.Y = OrderedCornerPoints[3].Y;
            }
            else
            {
                topRightCorner.X = OrderedCornerPoints[3].X;
                topRightCorner.Y = OrderedCornerPoints[3].Y;

                bottomRightCorner.X = OrderedCornerPoints[2].X;
                bottomRightCorner.Y = OrderedCornerPoints[2].Y;

            }
            
            List<IntPoint> ArrangedPoints = new List<IntPoint>();
            // A wider-than-tall quad, or a setting of "0", uses the normal order. Otherwise "1"
            // starts the list at bottom-left, and any other value starts it at top-right.
            if (CheckDistanceBetweenTwoPoints(topLeftCorner, topRightCorner) > CheckDistanceBetweenTwoPoints(topLeftCorner, bottomLeftCorner) || strGangstaSetting == "0")
            {
                ArrangedPoints.Add(topLeftCorner);
                ArrangedPoints.Add(topRightCorner);
                ArrangedPoints.Add(bottomRightCorner);
                ArrangedPoints.Add(bottomLeftCorner);
            }
            else
            {
                if (strGangstaSetting != "1")
                {
                    ArrangedPoints.Add(topRightCorner);
                    ArrangedPoints.Add(bottomRightCorner);
                    ArrangedPoints.Add(bottomLeftCorner);
                    ArrangedPoints.Add(topLeftCorner);
                }
                else
                {
                    ArrangedPoints.Add(bottomLeftCorner);
                    ArrangedPoints.Add(topLeftCorner);
                    ArrangedPoints.Add(topRightCorner);
                    ArrangedPoints.Add(bottomRightCorner);
                }
            }
            // The camera centre passed is half the given width and height.
            return Transforms.TransformSinglePoint(ArrangedPoints, OffsetX, OffsetY, CamWidth / 2, CamHeight / 2, CamWidth, CamHeight);
        }
        /// <summary>
        /// Returns the aim percentages for a quad. The corners are sorted, the order is rotated by
        /// the same width-versus-height rule, GangstaActive is recorded for MoveMouse, and the
        /// arranged corners and centre point go to Transforms.GetXYBack. Element 0 of the result is
        /// used as X and element 1 as Y.
        /// </summary>
        public double[] GetXYPercentagesMatrix(List<IntPoint> corners, double CentreX, double CentreY, int CamWidth, int CamHeight)
        {
            IntPoint topLeftCorner = new IntPoint(corners[0].X, corners[0].Y);
            IntPoint topRightCorner = new IntPoint(corners[0].X, corners[0].Y);
            IntPoint bottomLeftCorner = new IntPoint(corners[0].X, corners[0].Y);
            IntPoint bottomRightCorner = new IntPoint(corners[0].X, corners[0].Y);

            //Process the corners so top left, top right, bottom right, bottom left is correct
            List<IntPoint> OrderedCornerPoints = corners.OrderBy(o => o.X).ToList();
            // For example, corners (10,5), (200,8), (198,152), (12,150) sort by X to (10,5),
            // (12,150), (198,152), (200,8). The left pair gives top-left (10,5) and bottom-left
            // (12,150); the right pair gives top-right (200,8) and bottom-right (198,152).
            if (OrderedCornerPoints[0].Y < OrderedCornerPoints[1].Y)
            {
                topLeftCorner.X = OrderedCornerPoints[0].X;
                topLeftCorner.Y = OrderedCornerPoints[0].Y;

                bottomLeftCorner.X = OrderedCornerPoints[1].X;
                bottomLeftCorner.Y = OrderedCornerPoints[1].Y;
            }
            else
            {
                topLeftCorner.X = OrderedCornerPoints[1].X;
                topLeftCorner.Y = OrderedCornerPoints[1].Y;

                bottomLeftCorner.X = OrderedCornerPoints[0].X;
                bottomLeftCorner.Y = OrderedCornerPoints[0].Y;
            }
            if (OrderedCornerPoints[2].Y < OrderedCornerPoints[3].Y)
            {
                topRightCorner.X = OrderedCornerPoints[2].X;
                topRightCorner.Y = OrderedCornerPoints[2].Y;

                bottomRightCorner.X = OrderedCornerPoints[3].X;
                bottomRightCorner.Y = OrderedCornerPoints[3].Y;
            }
            else
            {
                topRightCorner.X = OrderedCornerPoints[3].X;
                topRightCorner.Y = OrderedCornerPoints[3].Y;

                bottomRightCorner.X = OrderedCornerPoints[2].X;
                bottomRightCorner.Y = OrderedCornerPoints[2].Y;

            }

            //End Process the corners


            List<IntPoint> ArrangedPoints = new List<IntPoint>();
            // Here an empty setting, rather than "0", forces the normal order. For the example
            // above, top edge 190 is longer than left edge 145, so the normal order is used
            // anyway.
            if (CheckDistanceBetweenTwoPoints(topLeftCorner, topRightCorner) > CheckDistanceBetweenTwoPoints(topLeftCorner, bottomLeftCorner) || strGangstaSetting == "")
            {
                ArrangedPoints.Add(topLeftCorner);
                ArrangedPoints.Add(topRightCorner);
                ArrangedPoints.Add(bottomRightCorner);
                ArrangedPoints.Add(bottomLeftCorner);
                // 0 means MoveMouse applies the gunsight offset to Y; 2 subtracts it from X and 1
                // adds it to X.
                GangstaActive = 0;
            }
            else
            {
                    if (strGangstaSetting != "1")
                    {
                        ArrangedPoints.Add(topRightCorner);
                        ArrangedPoints.Add(bottomRightCorner);
                        ArrangedPoints.Add(bottomLeftCorner);
                        ArrangedPoints.Add(topLeftCorner);
                        GangstaActive = 2;
                    }
                    else
                    {
                        ArrangedPoints.Add(bottomLeftCorner);
                        ArrangedPoints.Add(topLeftCorner);
                        ArrangedPoints.Add(topRightCorner);
                        ArrangedPoints.Add(bottomRightCorner);
                        GangstaActive = 1;
                    }

            }
            // The centre point must be in the same coordinates as the corners.
            return Transforms.GetXYBack(ArrangedPoints, CentreX, CentreY, CamWidth, CamHeight);
        }
        /// <summary>
        /// Straight-line distance between two points. For example, (0,0) to (3,4) is 5.
        /// </summary>
        public double CheckDistanceBetweenTwoPoints(IntPoint PointA, IntPoint PointB)
        {
            double dblShortestDistance = (PointA.X - PointB.X) * (PointA.X - PointB.X) + (PointA.Y - PointB.Y) * (PointA.Y - PointB.Y);
            dblShortestDistance = Math.Sqrt(dblShortestDistance);
            return dblShortestDistance;
        }
        /// <summary>
        /// Sends a position to the gun and to every other output. Percentages are scaled, offset
        /// and clamped, then converted to 0–32767 for the gun and SDL, and to 0–255 for the
        /// secondary port. The method also reads one waiting byte from the gun for calibration and
        /// button events, forwards buttons to the secondary port with trigger-edge handling,
        /// updates SDL, and sets ExitApp for the bottom-right exit gesture.
        /// </summary>
        void MoveMouse(double ShotRatioX, double ShotRatioY,bool ForceOffscreenReload,bool ButtonsOnly)
        {
            byte[] Data = new byte[7];
            int Xpos = 0;
            int Ypos = 0;
            int Xpos8 = 0;
            int Ypos8 = 0;

            // Buttons-only mode skips the conversion and resends the last position below.
            if (!ButtonsOnly)
            {
                bool OffScreen = false;
                if (ShotRatioX < 0) OffScreen = true;
                if (ShotRatioX > 100) OffScreen = true;
                // Ratio first, then offset. For example, X 40 with ratio 1.1 and offset −2 becomes
                // 42.
                ShotRatioX = ShotRatioX * dblXRatio;
                ShotRatioX = ShotRatioX + dblXOffset;
                ShotRatioY = ShotRatioY * dblYRatio;
                ShotRatioY = ShotRatioY + dblYOffset;
                // The gunsight shift goes on the axis selected by the corner order last used in
                // GetXYPercentagesMatrix.
                if (GangstaActive == 0)
                {
                    ShotRatioY = ShotRatioY - dblYOffsetGunsight;
                }
                else if (GangstaActive == 2)
                {
                    ShotRatioX = ShotRatioX - dblYOffsetGunsight;
                }
                else
                {
                    ShotRatioX = ShotRatioX + dblYOffsetGunsight;
                }
                // Clamping happens after all shifts, so the packet values are always 0–32767 and
                // 0–255.
                if (ShotRatioX < 0) ShotRatioX = 0;
                if (ShotRatioX > 100) ShotRatioX = 100;
                if (ShotRatioY < 0) ShotRatioY = 0;
                if (ShotRatioY > 100) ShotRatioY = 100;
                // Convert.ToInt32 rounds halves to even. For example, 50% gives 16383.5, which
                // becomes 16384, sent as 64 and 0; Y 45.1% gives 14778, sent as 57 and 186. The
                // 8-bit value for 50% is 127.5, which becomes 128.
                Xpos = Convert.ToInt32(ShotRatioX / Convert.ToDouble(100) * Convert.ToDouble(32767));
                Ypos = Convert.ToInt32(ShotRatioY / Convert.ToDouble(100) * Convert.ToDouble(32767));
                Xpos8 = Convert.ToInt32(ShotRatioX / Convert.ToDouble(100) * Convert.ToDouble(255));
                Ypos8 = Convert.ToInt32(ShotRatioY / Convert.ToDouble(100) * Convert.ToDouble(255));

                // Position packet: command 40, X high, X low, Y high, Y low.
                Data[0] = Convert.ToByte(170);
                Data[1] = Convert.ToByte(40);
                // The first processed frame after a trigger enable in LowResource mode uses
                // command 41.
                if(LowResource && TriggerJustEnabled ==true) Data[1] = Convert.ToByte(41);
                Data[2] = Convert.ToByte(Xpos / 256);
                Data[3] = Convert.ToByte(Xpos % 256);
                Data[4] = Convert.ToByte(Ypos / 256);
                Data[5] = Convert.ToByte(Ypos % 256);
                Data[6] = Convert.ToByte(187);
                // The last position is stored even when the serial write is skipped, so
                // buttons-only packets can repeat it.
                if(boolUInput==false)
                {
                    Serial_tty.Write(Data, 0, 7);
                }
                LastMouseX = Xpos;
                LastMouseY = Ypos;
            }
            else
            {
                // Resends the last stored position with command 40. Xpos and Ypos stay 0, so the
                // secondary packet and the console print below carry zeros.
                Data[0] = Convert.ToByte(170);
                Data[1] = Convert.ToByte(40);
                Data[2] = Convert.ToByte(LastMouseX / 256);
                Data[3] = Convert.ToByte(LastMouseX % 256);
                Data[4] = Convert.ToByte(LastMouseY / 256);
                Data[5] = Convert.ToByte(LastMouseY % 256);
                Data[6] = Convert.ToByte(187);
                Serial_tty.Write(Data, 0, 7);
            }

            // Outside LowResource mode the gun's events are read here; only the first waiting byte
            // is interpreted. The codes are the same as in the MainLoopMiddle polling loop.
            if(LowResource==false)
            {
                if (Serial_tty.BytesToRead>0)
                {
                    int SerialInputResult = Serial_tty.ReadByte();
                    if (SerialInputResult == 200)
                    {
                        Console.WriteLine("Entered Calibration Mode");
                        boolInCalibrationMode = true;
                    }
                    if (SerialInputResult == 201)
                    {
                        Console.WriteLine("Calibration Set");
                        boolPerformCalibration = true;
                    }
                    if (SerialInputResult == 201 || SerialInputResult == 202)
                    {
                        Console.WriteLine("Exit Calibration");
                        boolInCalibrationMode = false;
                    }

                    // A 254 byte is followed by two button-state bytes and one more, which is
                    // ignored. They are read only if more than two bytes are waiting.
                    if (SerialInputResult == 254)
                    {
                        if (Serial_tty.BytesToRead > 2)
                        {
                            ButtonState1 = Serial_tty.ReadByte();
                            ButtonState2 = Serial_tty.ReadByte();
                            Serial_tty.ReadByte();
                        }

                    }
                    // Everything else waiting is discarded so old events do not pile up.
                    while(Serial_tty.BytesToRead>0)
                    {
                        Serial_tty.ReadByte();
                    }

                }
            }

            // Secondary packet: 222, X byte, Y byte, button state 1, button state 2, 223.
            if(boolUInput==false)
                {
                    //for processing secondary output send "222,relx8(byte),rely8(byte),ButtonState1(byte),ButtonState2(byte),223
                    if (strSerialPortSecondary != "")
                    {

                        byte[] DataSecond = new byte[6];
                        DataSecond[0] = Convert.ToByte(222);
                        DataSecond[1] = Convert.ToByte(Xpos8);
                        DataSecond[2] = Convert.ToByte(Ypos8);
                        DataSecond[3] = Convert.ToByte(ButtonState1);
                        DataSecond[4] = Convert.ToByte(ButtonState2);
                        DataSecond[5] = Convert.ToByte(223);
                    // In calibration mode the secondary port receives the centre, 128 and 128.
                    if (boolInCalibrationMode ==true)
                    {
                        DataSecond[1] = Convert.ToByte(128);
                        DataSecond[2] = Convert.ToByte(128);
                    }
                    // When trigger bit 0 has just been released while bit 1 of the second state
                    // byte is set, the packet carries position 0,0.
                    if((LastButtonState1 & 1) != 0 && (ButtonState1 & 1) == 0 && (ButtonState2 & 2) != 0)
                    {
                        DataSecond[1] = Convert.ToByte(0);
                        DataSecond[2] = Convert.ToByte(0);
                    }
                        // Written before the edge check below, so on a trigger press the same
                        // packet may go out twice.
                        Serial_tty_secondary.Write(DataSecond, 0, 6);
                        // Trigger bit 0 going from 0 to 1 resends the packet. This happens after
                        // PS2FlashDelay milliseconds when it is positive, at once when it is 0,
                        // and not at all when it is −1.
                        if((LastButtonState1 & 1) == 0 && (ButtonState1 & 1) != 0)
                        {
                            //Some games don't like it when the trigger is open for about 10ms or less (PS2), so we can flash it closed to avoid this.
                            if (PS2FlashDelay > -1)
                            {
                                if (PS2FlashDelay > 0) Thread.Sleep(PS2FlashDelay);

                                Serial_tty_secondary.Write(DataSecond, 0, 6);
                            }
                    }
                    if (intConsoleOutputVerbose0to2 > 0) Console.WriteLine(Xpos.ToString() + " " + Ypos.ToString() + " " + ButtonState1.ToString() + " " + ButtonState2.ToString());
                    // Replies from the secondary port are discarded.
                    while (Serial_tty_secondary.BytesToRead > 0)
                    {
                        Serial_tty_secondary.ReadByte();
                    }
                    // Saved here, so the next call can detect press and release edges.
                    LastButtonState1 = ButtonState1;
                    LastButtonState2 = ButtonState2;
                }
            }

            if (intConsoleOutputVerbose0to2 > 0) Console.WriteLine("X=" + Xpos.ToString() + ",Y=" + Ypos.ToString());

            // SDL shows this player's crosshair at the sent position, or at the centre (16384)
            // during calibration.
            if (boolEnableSDL)
            {
                if (boolInCalibrationMode == false)
                {
                    if (Player2 == false)
                    {
                        SdlInterface.UpdatePlayer1(Convert.ToUInt16(Xpos), Convert.ToUInt16(Ypos));
                    }
                    else
                    {
                        SdlInterface.UpdatePlayer2(Convert.ToUInt16(Xpos), Convert.ToUInt16(Ypos));
                    }
                }
                else
                {
                    if (Player2 == false)
                    {
                        SdlInterface.UpdatePlayer1(Convert.ToUInt16(32768 / 2), Convert.ToUInt16(32768 / 2));
                    }
                    else
                    {
                        SdlInterface.UpdatePlayer2(Convert.ToUInt16(32768 / 2), Convert.ToUInt16(32768 / 2));
                    }
                }
                // Player 1 refreshes the whole window with crosshairs. In frozen-screen mode, each
                // player draws one plain refresh the first time and afterwards only moves its own
                // cursor.
                if (OnlyLightgunInSdl == true || Player2 == false)
                {
                    if (OnlyLightgunInSdl == false)
                    {
                        SdlInterface.RefreshSDLWithCrosshairs();
                    }
                    else
                    {
                        if (OnlyLightgunInSdlFirstRun == true)
                        {
                            SdlInterface.RefreshSDL(); //draw a black image this only happens when frozen screen is on
                        }
                        OnlyLightgunInSdlFirstRun = false;
                        if (Player2 == false) SdlInterface.UpdateSDLMouseCursorP1();
                        if (Player2 == true) SdlInterface.UpdateSDLMouseCursorP2();
                    }
                }
                // Exit gesture: both coordinates above 30000 (about 91.6% of 32767) once more than
                // 150 frames have been counted.
                if (Xpos > 30000 && Ypos > 30000 && Count > 150)
                {
                    ExitApp = true;
                }
            }
        }
        
        /// <summary>
        /// Command 161 with byte 2 set to 0, followed by a 100 ms pause.
        /// </summary>
        void SwitchOffRecoil()
        {
            byte[] Data = new byte[7];
            Data[0] = Convert.ToByte(170);
            Data[1] = Convert.ToByte(161);
            Data[2] = Convert.ToByte(0);
            Data[3] = Convert.ToByte(0);
            Data[4] = Convert.ToByte(0);
            Data[5] = Convert.ToByte(0);
            Data[6] = Convert.ToByte(187);
            Serial_tty.Write(Data, 0, 7);
            Thread.Sleep(100);
        }
        /// <summary>
        /// Sends the recoil configuration as eight commands, 100 ms apart: auto-recoil timing
        /// (162), the terms flag (161), strength (167), repeat mode (163), trigger and pump events
        /// (164), per-button flags (165), fixed values (171), the final enable (161), and a scaled
        /// strength (172). Command 161 is sent twice; the second time byte 2 is 1 only if both
        /// EnableRecoil and the terms flag are set.
        /// </summary>
        void AssignRecoil()
        {
            byte[] Data = new byte[7];
            Data[0] = Convert.ToByte(170);
            Data[1] = Convert.ToByte(162);
            // Byte values are parsed from the numbers' text; the clamps in ReadConfigValues keep
            // them within 0–200, so they fit a byte. Byte 4 repeats AutoRecoilStrength.
            Data[2] = Convert.ToByte(AutoRecoilStrength.ToString());
            Data[3] = Convert.ToByte(AutoRecoilStartDelay.ToString());
            Data[4] = Convert.ToByte(AutoRecoilStrength.ToString());
            Data[5] = Convert.ToByte(AutoRecoilDelayBetweenPulses.ToString());
            Data[6] = Convert.ToByte(187);
            Serial_tty.Write(Data, 0, 7);
            Thread.Sleep(100);
            // The first 161 carries only the terms flag; the later one decides whether recoil is
            // actually on.
            Data[1] = Convert.ToByte(161);
            Data[2] = (byte)(IAgreeRecoilTerms ? 1 : 0);
            Data[3] = Convert.ToByte(0);
            Data[4] = Convert.ToByte(0);
            Data[5] = Convert.ToByte(0);
            Data[6] = Convert.ToByte(187);
            Serial_tty.Write(Data, 0, 7);
            Thread.Sleep(100);
            // RecoilStrength was clamped to 0–100 in ReadConfigValues.
            Data[1] = Convert.ToByte(167);
            Data[2] = Convert.ToByte(RecoilStrength);
            Data[3] = Convert.ToByte(0);
            Data[4] = Convert.ToByte(0);
            Data[5] = Convert.ToByte(0);
            Data[6] = Convert.ToByte(187);
            Serial_tty.Write(Data, 0, 7);
            Thread.Sleep(100);
            // 1 when TriggerRecoilNormalOrRepeat is set, otherwise 0.
            Data[1] = Convert.ToByte(163);
            Data[2] = (byte)(TriggerRecoilNormalOrRepeat ? 1 : 0);
            Data[3] = Convert.ToByte(0);
            Data[4] = Convert.ToByte(0);
            Data[5] = Convert.ToByte(0);
            Data[6] = Convert.ToByte(187);
            Serial_tty.Write(Data, 0, 7);
            Thread.Sleep(100);
            // Four event flags in bytes 2–5: trigger, offscreen trigger, pump-action on,
            // pump-action off.
            Data[1] = Convert.ToByte(164);
            Data[2] = (byte)(RecoilTrigger ? 1 : 0);
            Data[3] = (byte)(RecoilTriggerOffscreen ? 1 : 0);
            Data[4] = (byte)(RecoilPumpActionOnEvent ? 1 : 0);
            Data[5] = (byte)(RecoilPumpActionOffEvent ? 1 : 0);
            Data[6] = Convert.ToByte(187);
            Serial_tty.Write(Data, 0, 7);
            Thread.Sleep(100);
            // Bytes 2–5 are front-left, back-left, front-right, back-right, in that order, which
            // differs from the field declaration order.
            Data[1] = Convert.ToByte(165);
            Data[2] = (byte)(RecoilFrontLeft ? 1 : 0);
            Data[3] = (byte)(RecoilBackLeft ? 1 : 0);
            Data[4] = (byte)(RecoilFrontRight ? 1 : 0);
            Data[5] = (byte)(RecoilBackRight ? 1 : 0);
            Data[6] = Convert.ToByte(187);
            Serial_tty.Write(Data, 0, 7);
            Thread.Sleep(100);
            // Fixed bytes 4, 4, 4, 0; no config value affects this packet.
            Data[1] = Convert.ToByte(171);
            Data[2] = Convert.ToByte(4);
            Data[3] = Convert.ToByte(4);
            Data[4] = Convert.ToByte(4);
            Data[5] = Convert.ToByte(0);
            Data[6] = Convert.ToByte(187);
            Serial_tty.Write(Data, 0, 7);
            Thread.Sleep(100);
            // Bytes 3–5 still hold zeros from the 171 packet, apart from byte 5, which was 0 there
            // as well.
            Data[1] = Convert.ToByte(161);
            Data[2] = Convert.ToByte((EnableRecoil == true && IAgreeRecoilTerms == true) ? 1 : 0);
            Serial_tty.Write(Data, 0, 7);
            Thread.Sleep(100);
            // The 0–100 strength is scaled to 0–250. Convert.ToByte rounds halves to even, so 33
            // gives 82.5, which becomes 82.
            Data[1] = Convert.ToByte(172);
            Data[2] = Convert.ToByte(RecoilStrength * 2.5);
            Data[3] = Convert.ToByte(0);
            Data[4] = Convert.ToByte(0);
            Data[5] = Convert.ToByte(0);
            Data[6] = Convert.ToByte(187);
            Serial_tty.Write(Data, 0, 7);
            Thread.Sleep(100);

        }
        /// <summary>
        /// Sends 40 mapping packets with command 60. Slots 100–119 carry a key value looked up in
        /// Buttons through the configured index, and slots 120–139 carry raw modifier numbers from
        /// config. Each slot goes in byte 3 and its value in byte 5; bytes 2 and 4 stay 0.
        /// </summary>
        void AssignButtons()
        {
            String TempConfig = "";
            // In joystick mode every key name gets a "JoystickMode" prefix, so a separate set of
            // mappings is read.
            if (JoystickMode) TempConfig = "JoystickMode";
            string playertext = "";
            if (Player2) playertext = "P2";
            byte[] Data = new byte[7];
            Data[0] = Convert.ToByte(170);
            Data[1] = Convert.ToByte(0);
            Data[2] = Convert.ToByte(0);
            Data[3] = Convert.ToByte(0);
            Data[4] = Convert.ToByte(0);
            Data[5] = Convert.ToByte(0);
            Data[6] = Convert.ToByte(187);
            //Trigger button
            Data[1] = Convert.ToByte(60);
            // Slot numbers run from 100 for the on-screen buttons to 110–119 for their offscreen
            // versions.
            Data[3] = Convert.ToByte(100);
            // The config value is an index into Buttons, not a key code. For example, "1" selects
            // MouseLeft, sent as 255, and "8" selects the "0" key, sent as 48. A missing key
            // converts to 0, which selects "None" and sends 0. An index outside the list throws.
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonTrigger" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(101);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonFrontLeft" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(102);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonRearLeft" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(103);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonFrontRight" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(104);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonRearRight" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(105);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonUp" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(106);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonDown" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(107);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonLeft" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(108);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonRight" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(109);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonPumpAction" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(110);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonTriggerOffscreen" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(111);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonFrontLeftOffscreen" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(112);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonRearLeftOffscreen" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(113);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonFrontRightOffscreen" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(114);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonRearRightOffscreen" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(115);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonUpOffscreen" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(116);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonDownOffscreen" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(117);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonLeftOffscreen" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(118);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonRightOffscreen" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(119);
            Data[5] = Convert.ToByte(Buttons[Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "ButtonPumpActionOffscreen" + playertext])].ButtonValue);
            Serial_tty.Write(Data, 0, 7);

            //Now buttonmods
            Data[3] = Convert.ToByte(120);
            // Modifier values are sent as configured, with no table lookup; they must convert to a
            // byte value (0–255).
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "TriggerMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(121);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "FrontLeftMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(122);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "RearLeftMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(123);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "FrontRightMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(124);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "RearRightMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(125);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "UpMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(126);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "DownMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(127);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "LeftMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(128);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "RightMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(129);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "PumpActionMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(130);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "TriggerOffscreenMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(131);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "FrontLeftOffscreenMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(132);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "RearLeftOffscreenMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(133);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "FrontRightOffscreenMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(134);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "RearRightOffscreenMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(135);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "UpOffscreenMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(136);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "DownOffscreenMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(137);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "LeftOffscreenMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(138);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "RightOffscreenMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);


            Data[3] = Convert.ToByte(139);
            Data[5] = Convert.ToByte(Convert.ToInt16(ConfigurationManager.AppSettings[TempConfig + "PumpActionOffscreenMod" + playertext]));
            Serial_tty.Write(Data, 0, 7);
        }
        /// <summary>
        /// Builds the index-to-key table that AssignButtons uses. Config files store positions in
        /// this list, so inserting or reordering entries changes what existing configs send.
        /// </summary>
        void SetUpButtonMapping()
        {
            Buttons = new List<ButtonAssignment>();
            // Indexes 0–7 hold "None" and the special actions; the digit keys start at index 8.
            Buttons.Add(new ButtonAssignment("None", 0));
            Buttons.Add(new ButtonAssignment("MouseLeft", 255));
            Buttons.Add(new ButtonAssignment("MouseMiddle", 254));
            Buttons.Add(new ButtonAssignment("MouseRight", 253));
            Buttons.Add(new ButtonAssignment("Pause Movement", 252));
            Buttons.Add(new ButtonAssignment("Turbo Fire MouseLeft", 251));
            Buttons.Add(new ButtonAssignment("Turbo Fire/Reload MouseLeft/Right", 250));
            Buttons.Add(new ButtonAssignment("Border On/Off (Alt B)", 249));

            // Digits and letters carry their ASCII codes; for example, "A" is 65 and "a" is 97.
            Buttons.Add(new ButtonAssignment("0", 48));
            Buttons.Add(new ButtonAssignment("1", 49));
            Buttons.Add(new ButtonAssignment("2", 50));
            Buttons.Add(new ButtonAssignment("3", 51));
            Buttons.Add(new ButtonAssignment("4", 52));
            Buttons.Add(new ButtonAssignment("5", 53));
            Buttons.Add(new ButtonAssignment("6", 54));
            Buttons.Add(new ButtonAssignment("7", 55));
            Buttons.Add(new ButtonAssignment("8", 56));
            Buttons.Add(new ButtonAssignment("9", 57));
            Buttons.Add(new ButtonAssignment("A", 65));
            Buttons.Add(new ButtonAssignment("B", 66));
            Buttons.Add(new ButtonAssignment("C", 67));
            Buttons.Add(new ButtonAssignment("D", 68));
            Buttons.Add(new ButtonAssignment("E", 69));
            Buttons.Add(new ButtonAssignment("F", 70));
            Buttons.Add(new ButtonAssignment("G", 71));
            Buttons.Add(new ButtonAssignment("H", 72));
            Buttons.Add(new ButtonAssignment("I", 73));
            Buttons.Add(new ButtonAssignment("J", 74));
            Buttons.Add(new ButtonAssignment("K", 75));
            Buttons.Add(new ButtonAssignment("L", 76));
            Buttons.Add(new ButtonAssignment("M", 77));
            Buttons.Add(new ButtonAssignment("N", 78));
            Buttons.Add(new ButtonAssignment("O", 79));
            Buttons.Add(new ButtonAssignment("P", 80));
            Buttons.Add(new ButtonAssignment("Q", 81));
            Buttons.Add(new ButtonAssignment("R", 82));
            Buttons.Add(new ButtonAssignment("S", 83));
            Buttons.Add(new ButtonAssignment("T", 84));
            Buttons.Add(new ButtonAssignment("U", 85));
            Buttons.Add(new ButtonAssignment("V", 86));
            Buttons.Add(new ButtonAssignment("W", 87));
            Buttons.Add(new ButtonAssignment("X", 88));
            Buttons.Add(new ButtonAssignment("Y", 89));
            Buttons.Add(new ButtonAssignment("Z", 90));
            Buttons.Add(new ButtonAssignment("a", 97));
            Buttons.Add(new ButtonAssignment("b", 98));
            Buttons.Add(new ButtonAssignment("c", 99));
            Buttons.Add(new ButtonAssignment("d", 100));
            Buttons.Add(new ButtonAssignment("e", 101));
            Buttons.Add(new ButtonAssignment("f", 102));
            Buttons.Add(new ButtonAssignment("g", 103));
            Buttons.Add(new ButtonAssignment("h", 104));
            Buttons.Add(new ButtonAssignment("i", 105));
            Buttons.Add(new ButtonAssignment("j", 106));
            Buttons.Add(new ButtonAssignment("k", 107));
            Buttons.Add(new ButtonAssignment("l", 108));
            Buttons.Add(new ButtonAssignment("m", 109));
            Buttons.Add(new ButtonAssignment("n", 110));
            Buttons.Add(new ButtonAssignment("o", 111));
            Buttons.Add(new ButtonAssignment("p", 112));
            Buttons.Add(new ButtonAssignment("q", 113));
            Buttons.Add(new ButtonAssignment("r", 114));
            Buttons.Add(new ButtonAssignment("s", 115));
            Buttons.Add(new ButtonAssignment("t", 116));
            Buttons.Add(new ButtonAssignment("u", 117));
            Buttons.Add(new ButtonAssignment("v", 118));
            Buttons.Add(new ButtonAssignment("w", 119));
            Buttons.Add(new ButtonAssignment("x", 120));
            Buttons.Add(new ButtonAssignment("y", 121));
            Buttons.Add(new ButtonAssignment("z", 122));
            Buttons.Add(new ButtonAssignment("Return", 176));
            Buttons.Add(new ButtonAssignment("Space", 32));
            Buttons.Add(new ButtonAssignment("Escape", 177));
            Buttons.Add(new ButtonAssignment("Tab", 179));

            Buttons.Add(new ButtonAssignment("Up", 218));
            Buttons.Add(new ButtonAssignment("Down", 217));
            Buttons.Add(new ButtonAssignment("Left", 216));
            Buttons.Add(new ButtonAssignment("Right", 215));
            Buttons.Add(new ButtonAssignment("+", 43));
            Buttons.Add(new ButtonAssignment(",", 44));
            Buttons.Add(new ButtonAssignment("-", 45));
            Buttons.Add(new ButtonAssignment(".", 46));
            Buttons.Add(new ButtonAssignment("F1", 194));
            Buttons.Add(new ButtonAssignment("F2", 195));
            Buttons.Add(new ButtonAssignment("F3", 196));
            Buttons.Add(new ButtonAssignment("F4", 197));
            Buttons.Add(new ButtonAssignment("F5", 198));
            Buttons.Add(new ButtonAssignment("F6", 199));
            Buttons.Add(new ButtonAssignment("F7", 200));
            Buttons.Add(new ButtonAssignment("F8", 201));
            Buttons.Add(new ButtonAssignment("F9", 202));
            Buttons.Add(new ButtonAssignment("F10", 203));
            Buttons.Add(new ButtonAssignment("F11", 204));
            Buttons.Add(new ButtonAssignment("F12", 205));
            // Joystick buttons carry their own number as the value, from 1 to 20.
            Buttons.Add(new ButtonAssignment("Joystick Button 1", 1));
            Buttons.Add(new ButtonAssignment("Joystick Button 2", 2));
            Buttons.Add(new ButtonAssignment("Joystick Button 3", 3));
            Buttons.Add(new ButtonAssignment("Joystick Button 4", 4));
            Buttons.Add(new ButtonAssignment("Joystick Button 5", 5));
            Buttons.Add(new ButtonAssignment("Joystick Button 6", 6));
            Buttons.Add(new ButtonAssignment("Joystick Button 7", 7));
            Buttons.Add(new ButtonAssignment("Joystick Button 8", 8));
            Buttons.Add(new ButtonAssignment("Joystick Button 9", 9));
            Buttons.Add(new ButtonAssignment("Joystick Button 10", 10));
            Buttons.Add(new ButtonAssignment("Joystick Button 11", 11));
            Buttons.Add(new ButtonAssignment("Joystick Button 12", 12));
            Buttons.Add(new ButtonAssignment("Joystick Button 13", 13));
            Buttons.Add(new ButtonAssignment("Joystick Button 14", 14));
            Buttons.Add(new ButtonAssignment("Joystick Button 15", 15));
            Buttons.Add(new ButtonAssignment("Joystick Button 16", 16));
            Buttons.Add(new ButtonAssignment("Joystick Button 17", 17));
            Buttons.Add(new ButtonAssignment("Joystick Button 18", 18));
            Buttons.Add(new ButtonAssignment("Joystick Button 19", 19));
            Buttons.Add(new ButtonAssignment("Joystick Button 20", 20));
        }
        /// <summary>
        /// Pairs a display name with the byte sent to the gun; ToString returns the name so a list
        /// shows readable entries.
        /// </summary>
        public class ButtonAssignment
        {
            public int ButtonValue;
            public string ButtonName;
            public ButtonAssignment(string Name, int Value)
            {
                ButtonName = Name;
                ButtonValue = Value;
            }
            public override string ToString()
            {
                return ButtonName;
            }
        }

        /// <summary>
        /// Builds a fixed text into strLicense by appending sentences one after another; it runs
        /// once after the camera loop returns normally.
        /// </summary>
        void FillLicense()
        {
            strLicense = "This software is fully owned by Lorlevik Technology Ltd.";
            strLicense = strLicense + "This software may only be distributed by Lorlevik Technology Ltd.";
                strLicense = strLicense + "You have no rights to copy or distribute this software.";
                strLicense = strLicense + "This software may only be used in combination with Lorlevik Technology hardware.";
                strLicense = strLicense + "You have no rights to modify this software.";
                strLicense = strLicense + "You have no rights to decompile this software.";
                strLicense = strLicense + "You have no rights to use any part of this software in another application.";
                strLicense = strLicense + "You may only use this software for personal use on your own computer.";
                strLicense = strLicense + "You may not use any copy of this software unless it was distributed by Lorlevik Technology Ltd.";
                strLicense = strLicense + "You may only use this software for the purposes that it was intended.";
                strLicense = strLicense + "All aspects of this software are copyrighted.";
                strLicense = strLicense + "Lorlevik Technology Ltd provide no warranty or take any responsibility for";
                strLicense = strLicense + "any damage this software may cause, use at your own risk.";
                strLicense = strLicense + "Use of any 3rd party libraries or code in this solution should not be taken to mean";
                strLicense = strLicense + "any Lorlevik Technology Ltd code or software is released under a similar license.";
        }
    }




}
