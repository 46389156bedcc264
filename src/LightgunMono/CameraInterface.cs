using System;
using System.Runtime.InteropServices;

namespace LightgunMono {
    /// <summary>
    /// CameraInterface contains the DLL import statements from V4L2
    /// </summary>
    public class CameraInterface {

        /// <summary>
        /// Starts the camera and sets it to the specified resolution
        /// </summary>
        /// <param name="Megabuffer"></param>
        /// <param name="device"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="CameraVideoEncoding"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern int StartCamera(ref IntPtr Megabuffer, string device, uint width, uint height, string CameraVideoEncoding);

        /// <summary>
        /// Stops the camera thread.
        /// </summary>
        /// <param name="MegaBuffer"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern int StopCamera(IntPtr MegaBuffer);

        /// <summary>
        /// Returns a video frame from the camera thread.
        /// </summary>
        /// <param name="MegaBuffer"></param>
        /// <param name="DecompressJpeg"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern videoframeBuffer GetFrame(IntPtr MegaBuffer, int DecompressJpeg);

        /// <summary>
        /// Non-blocking call to get frame.
        /// </summary>
        /// <param name="MegaBuffer"></param>
        /// <param name="DecompressJpeg"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern videoframeBuffer GetFrameNonBlock(IntPtr MegaBuffer, int DecompressJpeg);

        /// <summary>
        /// Decodes a JPEG frame. Intended to be used in conjunction with GetFrameNonBlock.
        /// </summary>
        /// <param name="jpegFrame"></param>
        /// <param name="MegaBuffer"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern videoframeBuffer DecodeJpegFrame (videoframeBuffer jpegFrame, IntPtr MegaBuffer);

        /// <summary>
        /// Decodes a frame of any format.
        /// </summary>
        /// <param name="MegaBuffer"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern videoframeBuffer DecodeNew(IntPtr MegaBuffer);

        /// <summary>
        /// Pauses the camera.
        /// </summary>
        /// <param name="MegaBuffer"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern int PauseCamera(IntPtr MegaBuffer);

        /// <summary>
        /// Unpauses the camera.
        /// </summary>
        /// <param name="MegaBuffer"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern int UnpauseCamera(IntPtr MegaBuffer);

        /// <summary>
        /// Gets the auto-exposure state of the camera
        /// </summary>
        /// <param name="MegaBuffer"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern CameraControlGet GetCameraControlExposureAuto(IntPtr MegaBuffer);

        /// <summary>
        /// Sets the auto-exposure state of the camera.
        /// </summary>
        /// <param name="ControlValue"></param>
        /// <param name="MegaBuffer"></param>
        [DllImport("CameraInterface.so")]
        public static extern void SetCameraControlExposureAuto(int ControlValue, IntPtr MegaBuffer);

        /// <summary>
        /// Gets the exposure value of the camera
        /// </summary>
        /// <param name="MegaBuffer"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern CameraControlGet GetCameraControlExposure(IntPtr MegaBuffer);

        /// <summary>
        /// Sets the exposure value of the camera.
        /// </summary>
        /// <param name="ControlValue"></param>
        /// <param name="MegaBuffer"></param>
        [DllImport("CameraInterface.so")]
        public static extern void SetCameraControlExposure(int ControlValue, IntPtr MegaBuffer);

        /// <summary>
        /// Gets the brightness value of the camera
        /// </summary>
        /// <param name="MegaBuffer"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern CameraControlGet GetCameraControlBrightness(IntPtr MegaBuffer);

        /// <summary>
        /// Sets the brightness value of the camera.
        /// </summary>
        /// <param name="ControlValue"></param>
        /// <param name="MegaBuffer"></param>
        [DllImport("CameraInterface.so")]
        public static extern void SetCameraControlBrightness(int ControlValue, IntPtr MegaBuffer);

        /// <summary>
        /// Gets the zoom value of the camera
        /// </summary>
        /// <param name="MegaBuffer"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern CameraControlGet GetCameraControlZoom(IntPtr MegaBuffer);

        /// <summary>
        /// Sets the zoom value of the camera. Scales from 0 to max zoom defined by camera.
        /// </summary>
        /// <param name="ControlValue"></param>
        /// <param name="MegaBuffer"></param>
        [DllImport("CameraInterface.so")]
        public static extern void SetCameraControlZoom(int ControlValue, IntPtr MegaBuffer);

        /// <summary>
        /// Gets the contrast value of the camera
        /// </summary>
        /// <param name="MegaBuffer"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern CameraControlGet GetCameraControlContrast(IntPtr MegaBuffer);

        /// <summary>
        /// Sets the contrast value of the camera.
        /// </summary>
        /// <param name="ControlValue"></param>
        /// <param name="MegaBuffer"></param>
        [DllImport("CameraInterface.so")]
        public static extern void SetCameraControlContrast(int ControlValue, IntPtr MegaBuffer);

        /// <summary>
        /// Gets the saturation value of the camera
        /// </summary>
        /// <param name="MegaBuffer"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern CameraControlGet GetCameraControlSaturation(IntPtr MegaBuffer);

        /// <summary>
        /// Sets the saturation value of the camera.
        /// </summary>
        /// <param name="ControlValue"></param>
        /// <param name="MegaBuffer"></param>
        [DllImport("CameraInterface.so")]
        public static extern void SetCameraControlSaturation(int ControlValue, IntPtr MegaBuffer);

        /// <summary>
        /// Gets the hue value of the camera
        /// </summary>
        /// <param name="MegaBuffer"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern CameraControlGet GetCameraControlHue(IntPtr MegaBuffer);

        /// <summary>
        /// Sets the hue value of the camera.
        /// </summary>
        /// <param name="ControlValue"></param>
        /// <param name="MegaBuffer"></param>
        [DllImport("CameraInterface.so")]
        public static extern void SetCameraControlHue(int ControlValue, IntPtr MegaBuffer);

        /// <summary>
        /// Gets the gain value of the camera
        /// </summary>
        /// <param name="MegaBuffer"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern CameraControlGet GetCameraControlGain(IntPtr MegaBuffer);

        /// <summary>
        /// Sets the gain value of the camera.
        /// </summary>
        /// <param name="ControlValue"></param>
        /// <param name="MegaBuffer"></param>
        [DllImport("CameraInterface.so")]
        public static extern void SetCameraControlGain(int ControlValue, IntPtr MegaBuffer);

        /// <summary>
        /// Gets the auto white balance state of the camera
        /// </summary>
        /// <param name="MegaBuffer"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern CameraControlGet GetCameraControlWhiteBalanceAuto(IntPtr MegaBuffer);

        /// <summary>
        /// Sets the auto white balance of the camera.
        /// </summary>
        /// <param name="ControlValue"></param>
        /// <param name="MegaBuffer"></param>
        [DllImport("CameraInterface.so")]
        public static extern void SetCameraControlWhiteBalanceAuto(int ControlValue, IntPtr MegaBuffer);

        /// <summary>
        /// Gets the white balance value of the camera
        /// </summary>
        /// <param name="MegaBuffer"></param>
        /// <returns></returns>
        [DllImport("CameraInterface.so")]
        public static extern CameraControlGet GetCameraControlWhiteBalance(IntPtr MegaBuffer);

        /// <summary>
        /// Sets the white balance value of the camera.
        /// </summary>
        /// <param name="ControlValue"></param>
        /// <param name="MegaBuffer"></param>
        [DllImport("CameraInterface.so")]
        public static extern void SetCameraControlWhiteBalance(int ControlValue, IntPtr MegaBuffer);

        /// <summary>
        /// If PS3 Eye etc are not operating, this function will reset the USB bus while causing as few issues for other pieces connected to USB bus. "can be set to usb1" to reset all USB devices.
        /// </summary>
        /// <param name="str"></param>
        [DllImport("CameraInterface.so")]
        public static extern void ResetUsbFor(string str);
    }

    /// <summary>
    /// A video frame as the camera library returns it: Data points at the frame's pixels, Size is their count of bytes.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct videoframeBuffer {
        /// <summary>
        /// LayoutKind.Sequential marshals fields in declaration order. The order and types here
        /// must match the struct the native library returns by value, or every frame is misread.
        /// </summary>
        public IntPtr Data;
        /// <summary>
        /// Size is 32 bits on every platform while Data follows the pointer width. On a 64-bit
        /// process the struct is padded to 16 bytes, and the native struct must line up the same
        /// way.
        /// </summary>
        public int Size;
    }

    /// <summary>
    /// A camera control's value as the GetCameraControl* imports return it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct CameraControlGet {
        /// <summary>
        /// The native return type must hold exactly one 32-bit int. A struct with more or wider
        /// fields would be misread through this one-field layout.
        /// </summary>
        public int Value;
    }
}
