using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LightgunMono.Tests
{
    /// <summary>
    /// A Lightgun begun behind the licence and genuine-hardware checks: by reflection it does what
    /// LightgunStart and MainLoopStart do after them.
    /// </summary>
    class Driver
    {
        public readonly Lightgun Gun = new Lightgun();

        public Driver(bool Player2 = false)
        {
            Gun.Player2 = Player2;
            if (Player2) Gun.LightgunGunName = "Lightgun2";
        }
        public object this[string Field]
        {
            // The name must match a field of Lightgun exactly. A missing name gives a null
            // FieldInfo and a NullReferenceException here. The value set must be of the field's
            // own type, for example a boxed int for an int field.
            get { return typeof(Lightgun).GetField(Field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).GetValue(Gun); }
            set { typeof(Lightgun).GetField(Field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).SetValue(Gun, value); }
        }
        public object Call(string Method, params object[] Arguments)
        {
            try
            {
                // GetMethod without parameter types throws AmbiguousMatchException if the name is
                // overloaded.
                return typeof(Lightgun).GetMethod(Method, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(Gun, Arguments);
            }
            catch (TargetInvocationException ex)
            {
                // This rethrows the driver's own exception with its stack, not the
                // TargetInvocationException wrapper. Assert.Throws<Exception> matches only the
                // exact type, so it depends on this.
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                // This line is never reached. It only lets the method end without a return value.
                throw;
            }
        }
        // The settings, then the gun's port opened as HandshakeWithLightgun opens it, then the gun set up.
        public void Connect()
        {
            Call("ReadConfigValues");
            SerialPort Serial = new SerialPort();
            Serial.PortName = (string)this["strSerialPortWrite"];
            Serial.BaudRate = 115200;
            Serial.DtrEnable = true;
            Serial.RtsEnable = true;
            Serial.Open();
            this["Serial_tty"] = Serial;
            Call("SetupLightgunSettings");
            if ((string)this["strSerialPortSecondary"] != "") Call("SetupSecondarySerial");
        }
        // The camera started on the stand-in's frames, then the frame loop; FrameCount > 0 ends it after that many frames.
        public void Run(string Frames, int FrameCount)
        {
            IntPtr Camera = IntPtr.Zero;
            // 640 x 480 must match the size of the frames WriteFrames writes. The return value is
            // ignored.
            CameraInterface.StartCamera(ref Camera, Frames, 640, 480, "MJPEG");
            this["cap"] = Camera;
            Call("CameraSettings");
            if ((bool)this["boolEnableSDL"]) SdlInterface.StartSDL((bool)this["boolThinSdlBorder"] ? 10 : 40, true);
            if (FrameCount > 0)
            {
                this["boolOnlyRunForThirtySeconds"] = true;
                // The driver's loop ends when Count reaches 3601. Example: FrameCount 3 starts
                // Count at 3598, so the loop stops after three frames.
                this["Count"] = 3601 - FrameCount;
            }
            Call("MainLoopMiddle");
            Call("MainLoopEnd");
            Call("CloseSerial");
        }

        // The settings file as shipped, with some values changed: Mono's configuration system forgets the file
        // that it has read, reads it anew, and the values are changed in what it has read.
        public static void Settings(params string[] KeysAndValues)
        {
            // These are Mono-internal names, reached by reflection. Clearing cfg makes the next
            // read load the file anew, so values changed by an earlier test do not carry over.
            object ConfigSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            ConfigSystem.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(ConfigSystem, null);
            Configuration Config = (Configuration)ConfigSystem.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ConfigSystem);
            // Changes stay in memory only. KeysAndValues must come in pairs: an odd length throws
            // IndexOutOfRangeException, and a key absent from the file throws
            // NullReferenceException.
            for (int i = 0; i < KeysAndValues.Length; i += 2) Config.AppSettings.Settings[KeysAndValues[i]].Value = KeysAndValues[i + 1];
        }
        public static void WaitUntil(Func<bool> Condition)
        {
            // It gives up after about 10 seconds (1000 x 10 ms) without failing. The caller's next
            // assertion then reports the failure.
            for (int i = 0; i < 1000 && !Condition(); i++) Thread.Sleep(10);
        }
        public static string TempFolder()
        {
            // Format "N" gives 32 hex digits, so each call gets a fresh folder. The folder is not
            // deleted afterwards.
            string Folder = Path.Combine(Path.GetTempPath(), "lightgun-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            return Folder;
        }
    }

    /// <summary>
    /// The stand-in gun (stubs/Lightgun) on a pseudo-terminal; Received holds every command that the driver sent it.
    /// </summary>
    class StandInGun : IDisposable
    {
        public readonly string Port = Path.Combine(Driver.TempFolder(), "ttyACM");
        readonly Process GunProcess;
        readonly List<string> Lines = new List<string>();

        public StandInGun(string CameraName)
        {
            // The arguments are split on spaces, so neither Port nor CameraName may contain one.
            ProcessStartInfo StartInfo = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "lightgun"), Port + " " + CameraName);
            StartInfo.UseShellExecute = false;
            StartInfo.RedirectStandardInput = true;
            StartInfo.RedirectStandardOutput = true;
            GunProcess = Process.Start(StartInfo);
            // The handler is attached before BeginOutputReadLine so no line is missed. A null Data
            // marks the end of the output.
            GunProcess.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (Lines) Lines.Add(e.Data); };
            GunProcess.BeginOutputReadLine();
            // The constructor blocks until the gun prints "ready", or until WaitUntil gives up.
            WaitFor(l => l.StartsWith("ready"));
        }
        public List<string> Received
        {
            // The first output line is left out, so only later lines count as commands. The copy
            // is taken under the lock because the output handler adds lines on another thread.
            get { lock (Lines) return Lines.Skip(1).ToList(); }
        }
        // The positions that the driver sent (commands 40 and 41).
        public List<int[]> Positions
        {
            get
            {
                // Each field after the command number loses its first two characters before
                // parsing. A field shorter than that throws.
                return Received.Where(l => l.StartsWith("40 ") || l.StartsWith("41 "))
                    .Select(l => l.Split(' ').Skip(1).Select(p => int.Parse(p.Substring(2))).ToArray()).ToList();
            }
        }
        // Bytes sent by the gun itself, as when its trigger or buttons are used.
        public void Send(string Bytes)
        {
            GunProcess.StandardInput.WriteLine(Bytes);
            // Flush makes the gun process see the line at once, not when the buffer fills.
            GunProcess.StandardInput.Flush();
        }
        public void WaitFor(Func<string, bool> Match)
        {
            Driver.WaitUntil(() => { lock (Lines) return Lines.Any(Match); });
        }
        public void Dispose()
        {
            // Kill on a process that has already exited throws InvalidOperationException.
            if (!GunProcess.HasExited) GunProcess.Kill();
        }
    }

    /// <summary>
    /// A pseudo-terminal for the secondary serial output: the driver opens Port, and Received is what it wrote there.
    /// </summary>
    class SecondaryLine
    {
        [DllImport("libc")] static extern int openpty(out int Master, out int Slave, IntPtr Name, IntPtr Settings, IntPtr WindowSize);
        [DllImport("libc")] static extern IntPtr ttyname(int FileDescriptor);
        [DllImport("libc")] static extern IntPtr read(int FileDescriptor, byte[] Buffer, IntPtr Count);

        public readonly string Port;
        readonly List<byte> Bytes = new List<byte>();

        public SecondaryLine()
        {
            int Master, Slave;
            // Null name, settings and window size take the defaults. The return value is not
            // checked.
            openpty(out Master, out Slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            // The driver opens the slave side by this path. Its writes arrive at the master side,
            // which the reader thread drains.
            Port = Marshal.PtrToStringAnsi(ttyname(Slave));
            Thread Reader = new Thread(() =>
            {
                byte[] Buffer = new byte[256];
                int Count;
                // read returns an ssize_t, held in IntPtr. The loop ends on 0 or on -1, an error.
                while ((Count = (int)read(Master, Buffer, new IntPtr(Buffer.Length))) > 0)
                {
                    lock (Bytes) Bytes.AddRange(Buffer.Take(Count));
                }
            });
            // A background thread stays blocked in read without keeping the test process alive.
            Reader.IsBackground = true;
            Reader.Start();
        }
        public List<byte> Received
        {
            get { lock (Bytes) return Bytes.ToList(); }
        }
    }

    /// <summary>
    /// A screen seen by the camera in perspective: screen point (u, v), 0..1 across and down, shows at camera
    /// pixel Map(u, v). It is placed so that the camera's aim point sees (AimU, AimV); Rotated turns it a
    /// quarter clockwise about that point, as a gun held sideways sees it.
    /// </summary>
    class Screen
    {
        const double BorderShare = 0.04;
        readonly double Width, Height, Keystone, Skew;
        readonly bool Rotated;
        readonly double AimX, AimY;
        readonly double ShiftX, ShiftY;

        public Screen(double Width, double Height, double Keystone, double Skew, double AimU, double AimV, bool Rotated = false, double AimX = 320, double AimY = 240)
        {
            this.Width = Width;
            this.Height = Height;
            this.Keystone = Keystone;
            this.Skew = Skew;
            this.AimX = AimX;
            this.AimY = AimY;
            // Map runs before ShiftX, ShiftY and Rotated are set, so it sees 0, 0 and false and
            // gives the plain position. Setting Rotated first would rotate the aim point before
            // the shift is worked out.
            double[] Aimed = Map(AimU, AimV);
            ShiftX = AimX - Aimed[0];
            ShiftY = AimY - Aimed[1];
            this.Rotated = Rotated;
        }
        public double[] Map(double u, double v)
        {
            // Keystone shrinks rows further down and Skew columns further right. Example: Keystone
            // 0.3 at v = 1 gives a divisor of 1.3, so a 420-wide bottom edge shows about 323
            // pixels wide.
            double Divisor = 1 + Keystone * v + Skew * u;
            double x = Width * u / Divisor + ShiftX;
            double y = Height * v / Divisor + ShiftY;
            if (Rotated) return new double[] { AimX - (y - AimY), AimY + (x - AimX) };
            return new double[] { x, y };
        }
        // True on the screen's white border.
        public bool Covers(double x, double y)
        {
            // The border is the outer 4% of u and v on each side: inside the full quad but not
            // inside the inset one.
            return Inside(x, y, 0) && !Inside(x, y, BorderShare);
        }
        bool Inside(double x, double y, double Inset)
        {
            double[][] Corners = { Map(Inset, Inset), Map(1 - Inset, Inset), Map(1 - Inset, 1 - Inset), Map(Inset, 1 - Inset) };
            int Sign = 0;
            for (int i = 0; i < 4; i++)
            {
                double[] a = Corners[i], b = Corners[(i + 1) % 4];
                // The sign of the cross product tells which side of edge a-b the point lies on.
                // The point is inside only if it is on one side of all four edges, which holds for
                // convex quads of either winding.
                int Side = Math.Sign((b[0] - a[0]) * (y - a[1]) - (b[1] - a[1]) * (x - a[0]));
                // A zero side means the point is on an edge. It counts as inside and does not set
                // the sign.
                if (Sign != 0 && Side != 0 && Side != Sign) return false;
                if (Side != 0) Sign = Side;
            }
            return true;
        }

        // A folder of 640 x 480 camera frames (binary PPM), one for each list of screens, white borders on black.
        public static string WriteFrames(params Screen[][] Frames)
        {
            string Folder = Driver.TempFolder();
            for (int f = 0; f < Frames.Length; f++)
            {
                using (FileStream File = new FileStream(Path.Combine(Folder, "frame" + f.ToString("000") + ".ppm"), FileMode.Create))
                {
                    // This is the binary PPM header: width, height and a maximum sample of 255,
                    // followed by 3 bytes a pixel.
                    byte[] Header = System.Text.Encoding.ASCII.GetBytes("P6\n640 480\n255\n");
                    File.Write(Header, 0, Header.Length);
                    byte[] Pixels = new byte[640 * 480 * 3];
                    for (int y = 0; y < 480; y++)
                    {
                        for (int x = 0; x < 640; x++)
                        {
                            // Pixel centres are sampled, hence the added 0.5.
                            if (Frames[f].Any(s => s.Covers(x + 0.5, y + 0.5)))
                            {
                                Pixels[(y * 640 + x) * 3] = Pixels[(y * 640 + x) * 3 + 1] = Pixels[(y * 640 + x) * 3 + 2] = 255;
                            }
                        }
                    }
                    File.Write(Pixels, 0, Pixels.Length);
                }
            }
            return Folder;
        }
    }

    /// <summary>
    /// What the driver writes to the console while it lives.
    /// </summary>
    class ConsoleCapture : IDisposable
    {
        readonly StringWriter Output = new StringWriter();
        readonly TextWriter Synchronized;
        /// <summary>
        /// Console.Out is captured at field initialisation, before the constructor replaces it.
        /// </summary>
        readonly TextWriter Original = Console.Out;

        public ConsoleCapture()
        {
            Synchronized = TextWriter.Synchronized(Output);
            Console.SetOut(Synchronized);
        }
        public string Text
        {
            get { lock (Synchronized) return Output.ToString(); }
        }
        public void WaitFor(string Message)
        {
            Driver.WaitUntil(() => Text.Contains(Message));
        }
        public void Dispose()
        {
            // Restoring Console.Out here lets later tests write to the real console again even if
            // this one failed.
            Console.SetOut(Original);
        }
    }
}
