using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace zaltania.StandbyHelper
{
    /// <summary>
    /// A display mode: size, colour depth and refresh rate.
    /// </summary>
    public class Resolution
    {
        /// <summary>
        /// Copied out of the DEVMODE, so the struct can be filled again for the next mode.
        /// </summary>
        private int _width;
        private int _height;
        private int _pixelDepth;
        private int _rate;

        public Resolution(DEVMODE mode)
        {
            _width = mode.dmPelsWidth;
            _height = mode.dmPelsHeight;
            _pixelDepth = mode.dmBitsPerPel;
            _rate = mode.dmDisplayFrequency;
        }

        public int Width { get { return _width; } }
        public int Height { get { return _height; } }
        public int PixelDepth { get { return _pixelDepth; } }
        public int Rate { get { return _rate; } }

        public override string ToString()
        {
            // For example "1920x1080 32 bit 60 Hz".
            return string.Format("{0}x{1} {2} bit {3} Hz", Width, Height, PixelDepth, Rate);
        }
    }

    /// <summary>
    /// The primary display's modes, as EnumDisplaySettings lists them.
    /// </summary>
    public class Display
    {
        /// <summary>
        /// Asks EnumDisplaySettings for the current mode instead of a list index.
        /// </summary>
        private const int ENUM_CURRENT_SETTINGS = -1;

        /// <summary>
        /// The single instance; the constructor is private.
        /// </summary>
        public static readonly Display Instance = new Display();

        private Display()
        {
        }

        public List<Resolution> GetResolutions()
        {
            List<Resolution> resolutions = new List<Resolution>();
            DEVMODE mode = NewDevMode();
            // Mode numbers run from 0 until the call returns false past the last mode. One struct
            // is filled again at each call, and a null device name picks the current display
            // device.
            for (int i = 0; EnumDisplaySettings(null, i, ref mode); i++)
                resolutions.Add(new Resolution(mode));

            return resolutions;
        }

        public static Resolution GetCurrentResolution()
        {
            DEVMODE mode = NewDevMode();
            EnumDisplaySettings(null, ENUM_CURRENT_SETTINGS, ref mode);
            return new Resolution(mode);
        }

        private static DEVMODE NewDevMode()
        {
            DEVMODE mode = new DEVMODE();
            // EnumDisplaySettings reads dmSize to learn which struct layout it was given.
            mode.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
            return mode;
        }

        /// <summary>
        /// Ansi picks the A entry point, matching the Ansi strings in DEVMODE.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        private static extern bool EnumDisplaySettings(string lpszDeviceName, int iModeNum, ref DEVMODE lpDevMode);
    }

    /// <summary>
    /// The display form of Windows' DEVMODE, as EnumDisplaySettings fills it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct DEVMODE
    {
        /// <summary>
        /// Field order and sizes must match the native struct. With Ansi, each 32-char string takes
        /// 32 bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmDeviceName;
        public short dmSpecVersion;
        public short dmDriverVersion;
        public short dmSize;
        public short dmDriverExtra;
        public int dmFields;
        /// <summary>
        /// These three take the place of the printer fields in the native union.
        /// </summary>
        public POINTL dmPosition;
        public int dmDisplayOrientation;
        public DisplayFixedOutput dmDisplayFixedOutput;
        public short dmColor;
        public short dmDuplex;
        public short dmYResolution;
        public short dmTTOption;
        public short dmCollate;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
        public string dmFormName;
        public short dmLogPixels;
        public int dmBitsPerPel;
        public int dmPelsWidth;
        public int dmPelsHeight;
        public int dmDisplayFlags;
        public int dmDisplayFrequency;
        public int dmICMMethod;
        public int dmICMIntent;
        public int dmMediaType;
        public int dmDitherType;
        public int dmReserved1;
        public int dmReserved2;
        public int dmPanningWidth;
        public int dmPanningHeight;
    }
}
