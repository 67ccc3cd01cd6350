// EOSDigital.SDK'nın yerine geçen taklit: EDSDK'nın özellik kimlikleri ve değer kodları (yaygın değerler).
namespace EOSDigital.SDK
{
    using System.Collections.Generic;

    public enum PropertyID
    {
        SaveTo = 0x0000000B,
        ImageQuality = 0x00000100,
        WhiteBalance = 0x00000106,
        PictureStyle = 0x00000114,
        PictureStyleDesc = 0x00000115,
        ISO = 0x00000402,
        MeteringMode = 0x00000403,
        AFMode = 0x00000404,
        Av = 0x00000405,
        ExposureCompensation = 0x00000407,
        AEModeSelect = 0x00000436
    }

    public enum SaveTo
    {
        Camera = 1,
        Host = 2,
        Both = 3
    }

    public enum AFMode
    {
        OneShot = 0,
        AIServo = 1,
        AIFocus = 2,
        Manual = 3
    }

    public enum PictureStyle
    {
        Standard = 0x81,
        Portrait = 0x82,
        Landscape = 0x83,
        Neutral = 0x84,
        Faithful = 0x85,
        Monochrome = 0x86
    }

    public enum ImageQuality
    {
        LargeJpeg = 0x0013FF0F,
        MediumJpeg = 0x0113FF0F,
        SmallJpeg = 0x0213FF0F,
        Small1Jpeg = 0x0E13FF0F,
        Small2Jpeg = 0x0F13FF0F,
        RAW = 0x0064FF0F
    }

    public enum WhiteBalance
    {
        Auto = 0,
        Daylight = 1,
        Cloudy = 2,
        Tungsten = 3,
        Fluorescent = 4,
        Strobe = 5,
        Shade = 8,
        ColorTemperature = 9
    }

    public struct PictureStyleDesc
    {
        public int Contrast;
        public int Sharpness;
        public int Saturation;
        public int ColorTone;
    }

    public class CameraValue
    {
        public int IntValue { get; }

        internal CameraValue(int value)
        {
            IntValue = value;
        }

        internal static CameraValue Find(Dictionary<string, int> table, string text)
        {
            if (text == null || !table.TryGetValue(text, out int value)) throw new KeyNotFoundException("Bilinmeyen değer: " + text);
            return new CameraValue(value);
        }
    }

    public static class ISOValues
    {
        private static readonly Dictionary<string, int> Values = new Dictionary<string, int>
        {
            { "ISO Auto", 0x00 }, { "ISO 100", 0x48 }, { "ISO 200", 0x50 }, { "ISO 400", 0x58 },
            { "ISO 800", 0x60 }, { "ISO 1600", 0x68 }, { "ISO 3200", 0x70 }, { "ISO 6400", 0x78 }
        };

        /// <summary>
        /// Only these eight texts are known; any other ISO text, including steps the EOSDigital
        /// tables list, makes Find throw KeyNotFoundException here.
        /// </summary>
        public static CameraValue GetValue(string text) => CameraValue.Find(Values, text);
    }

    public static class AEModeValues
    {
        private static readonly Dictionary<string, int> Values = new Dictionary<string, int>
        {
            { "P", 0 }, { "Tv", 1 }, { "Av", 2 }, { "M", 3 }, { "Bulb", 4 }, { "Green", 9 }
        };

        public static CameraValue GetValue(string text) => CameraValue.Find(Values, text);
    }

    public static class AvValues
    {
        private static readonly Dictionary<string, int> Values = new Dictionary<string, int>
        {
            { "1.4", 0x10 }, { "1.8", 0x14 }, { "2", 0x18 }, { "2.8", 0x20 }, { "3.5", 0x25 }, { "4", 0x28 },
            { "4.5", 0x2B }, { "5", 0x2D }, { "5.6", 0x30 }, { "6.3", 0x33 }, { "7.1", 0x35 }, { "8", 0x38 },
            { "11", 0x40 }, { "16", 0x48 }, { "22", 0x50 }
        };

        public static CameraValue GetValue(string text) => CameraValue.Find(Values, text);
    }

    public static class ExpCompValues
    {
        private static readonly Dictionary<string, int> Values = new Dictionary<string, int>
        {
            { "+2", 0x10 }, { "+1 2/3", 0x0D }, { "+1 1/3", 0x0B }, { "+1", 0x08 }, { "+2/3", 0x05 }, { "+1/3", 0x03 },
            { "0", 0x00 }, { "-1/3", 0xFD }, { "-2/3", 0xFB }, { "-1", 0xF8 }, { "-1 1/3", 0xF5 }, { "-1 2/3", 0xF3 }, { "-2", 0xF0 }
        };

        public static CameraValue GetValue(string text) => CameraValue.Find(Values, text);
    }

    public static class MeteringModeValues
    {
        private static readonly Dictionary<string, int> Values = new Dictionary<string, int>
        {
            { "Spot", 1 }, { "Evaluative", 3 }, { "Partial", 4 }, { "Center-weighted averaging", 5 }
        };

        public static CameraValue GetValue(string text) => CameraValue.Find(Values, text);
    }
}
