/*
 * Draws the screen the camera watches and moves the mouse cursor for each player. StartSDL opens
 * one window over display 0 and paints it black inside a white frame BorderWidth pixels wide. The
 * Update methods only store a player's position on a 0..32767 scale. RefreshSDLWithCrosshairs and
 * the cursor methods read those positions and scale them to the window's pixels. One lock guards
 * every SDL call so several threads can share the window, and before StartSDL the drawing and
 * cursor calls do nothing. KeyboardPoll reads pending events and drops them.
 */
using System;
using System.Runtime.InteropServices;

namespace LightgunMono
{
    /// <summary>
    /// The test screen: a black SDL2 window with a white border for the camera to find, and a crosshair for each player.
    /// Positions are 0..32767 across and down the window.
    /// </summary>
    public static class SdlInterface
    {
        /// <summary>
        /// SDL is loaded by this file name when the first SDL function is called.
        /// </summary>
        const string SdlLibrary = "libSDL2-2.0.so.0";
        const uint SDL_INIT_VIDEO = 0x20;
        const uint SDL_WINDOW_FULLSCREEN_DESKTOP = 0x1001;

        /// <summary>
        /// Sequential layout makes the four ints match SDL's rectangle in memory, so it can be
        /// passed by ref and out.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        struct SDL_Rect
        {
            public int X, Y, W, H;
            public SDL_Rect(int x, int y, int w, int h)
            {
                X = x;
                Y = y;
                W = w;
                H = h;
            }
        }

        [DllImport(SdlLibrary)] static extern int SDL_Init(uint flags);
        [DllImport(SdlLibrary)] static extern int SDL_GetDisplayBounds(int displayIndex, out SDL_Rect rect);
        [DllImport(SdlLibrary)] static extern IntPtr SDL_CreateWindow(string title, int x, int y, int w, int h, uint flags);
        [DllImport(SdlLibrary)] static extern IntPtr SDL_CreateRenderer(IntPtr window, int index, uint flags);
        [DllImport(SdlLibrary)] static extern void SDL_GetWindowSize(IntPtr window, out int w, out int h);
        [DllImport(SdlLibrary)] static extern int SDL_SetRenderDrawColor(IntPtr renderer, byte r, byte g, byte b, byte a);
        [DllImport(SdlLibrary)] static extern int SDL_RenderClear(IntPtr renderer);
        [DllImport(SdlLibrary)] static extern int SDL_RenderFillRect(IntPtr renderer, ref SDL_Rect rect);
        [DllImport(SdlLibrary)] static extern void SDL_RenderPresent(IntPtr renderer);
        [DllImport(SdlLibrary)] static extern void SDL_WarpMouseInWindow(IntPtr window, int x, int y);
        [DllImport(SdlLibrary)] static extern int SDL_PollEvent(byte[] sdlEvent);
        [DllImport(SdlLibrary)] static extern IntPtr SDL_GetError();

        /// <summary>
        /// Guards Window, Renderer and every SDL call made through them.
        /// </summary>
        static readonly object SdlLock = new object();
        static IntPtr Window = IntPtr.Zero;
        static IntPtr Renderer = IntPtr.Zero;
        static int BorderWidth;
        /// <summary>
        /// Both players start at 16383, the middle of the scale, so crosshairs drawn before any
        /// update sit at the centre.
        /// </summary>
        static int Player1X = 32767 / 2, Player1Y = 32767 / 2;
        static int Player2X = 32767 / 2, Player2Y = 32767 / 2;

        public static void StartSDL(int intBorderWidth, bool boolFullScreen)
        {
            lock (SdlLock)
            {
                // A second call returns here and keeps the first window and border width.
                if (Window != IntPtr.Zero) return;
                BorderWidth = intBorderWidth;
                if (SDL_Init(SDL_INIT_VIDEO) != 0) throw new Exception("SDL could not start: " + Marshal.PtrToStringAnsi(SDL_GetError()));
                SDL_Rect Display;
                SDL_GetDisplayBounds(0, out Display);
                // The window takes display 0's bounds; with boolFullScreen it is sized to the
                // desktop without changing the video mode.
                Window = SDL_CreateWindow("LightgunMono", Display.X, Display.Y, Display.W, Display.H, boolFullScreen ? SDL_WINDOW_FULLSCREEN_DESKTOP : 0);
                if (Window == IntPtr.Zero) throw new Exception("SDL could not open a window: " + Marshal.PtrToStringAnsi(SDL_GetError()));
                // An index of -1 lets SDL pick the first driver that works; if this fails,
                // Renderer stays zero and DrawScreen draws nothing.
                Renderer = SDL_CreateRenderer(Window, -1, 0);
                DrawScreen(false);
            }
        }
        /// <summary>
        /// Only stores the position: nothing is redrawn until a refresh, and the cursor moves only
        /// on UpdateSDLMouseCursorP1.
        /// </summary>
        public static void UpdatePlayer1(UInt16 x, UInt16 y)
        {
            Player1X = x;
            Player1Y = y;
        }
        public static void UpdatePlayer2(UInt16 x, UInt16 y)
        {
            Player2X = x;
            Player2Y = y;
        }
        public static void RefreshSDLWithCrosshairs()
        {
            lock (SdlLock)
            {
                DrawScreen(true);
            }
        }
        public static void RefreshSDL()
        {
            lock (SdlLock)
            {
                DrawScreen(false);
            }
        }
        public static void UpdateSDLMouseCursorP1()
        {
            MoveMouseCursor(Player1X, Player1Y);
        }
        public static void UpdateSDLMouseCursorP2()
        {
            MoveMouseCursor(Player2X, Player2Y);
        }
        public static void KeyboardPoll()
        {
            // SDL2's SDL_Event is a 56-byte union, so this buffer can hold any event.
            byte[] SdlEvent = new byte[56];
            lock (SdlLock)
            {
                while (Window != IntPtr.Zero && SDL_PollEvent(SdlEvent) == 1)
                {
                }
            }
        }
        static void MoveMouseCursor(int x, int y)
        {
            lock (SdlLock)
            {
                if (Window == IntPtr.Zero) return;
                int Width, Height;
                SDL_GetWindowSize(Window, out Width, out Height);
                // Maps 0..32767 onto 0..Width-1, e.g. x 16383 in a 1920-pixel window gives
                // 16383*1919/32767 = 959; the product stays within int for windows up to about
                // 65000 pixels.
                SDL_WarpMouseInWindow(Window, x * (Width - 1) / 32767, y * (Height - 1) / 32767);
            }
        }
        static void DrawScreen(bool boolWithCrosshairs)
        {
            // Nothing is drawn until StartSDL has made a renderer.
            if (Renderer == IntPtr.Zero) return;
            int Width, Height;
            SDL_GetWindowSize(Window, out Width, out Height);
            // Clearing to white and then filling the inside black leaves a white frame, e.g.
            // border 10 on 1920x1080 fills 10,10,1900,1060.
            SDL_SetRenderDrawColor(Renderer, 255, 255, 255, 255);
            SDL_RenderClear(Renderer);
            SDL_SetRenderDrawColor(Renderer, 0, 0, 0, 255);
            SDL_Rect Inside = new SDL_Rect(BorderWidth, BorderWidth, Width - 2 * BorderWidth, Height - 2 * BorderWidth);
            SDL_RenderFillRect(Renderer, ref Inside);
            if (boolWithCrosshairs)
            {
                // Player 1 is red and player 2 light blue, scaled like the mouse cursor.
                DrawCrosshair(Player1X * (Width - 1) / 32767, Player1Y * (Height - 1) / 32767, 255, 0, 0);
                DrawCrosshair(Player2X * (Width - 1) / 32767, Player2Y * (Height - 1) / 32767, 0, 128, 255);
            }
            SDL_RenderPresent(Renderer);
        }
        static void DrawCrosshair(int x, int y, byte Red, byte Green, byte Blue)
        {
            SDL_SetRenderDrawColor(Renderer, Red, Green, Blue, 255);
            // Two bars, 41 by 3 and 3 by 41, centred on (x, y) make a plus reaching 20 pixels each
            // way.
            SDL_Rect Across = new SDL_Rect(x - 20, y - 1, 41, 3);
            SDL_Rect Down = new SDL_Rect(x - 1, y - 20, 3, 41);
            SDL_RenderFillRect(Renderer, ref Across);
            SDL_RenderFillRect(Renderer, ref Down);
        }
    }
}
