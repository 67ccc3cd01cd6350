// DirectShowLib kütüphanesinin ve bir USB webcam'in yerine geçen taklit (NuGet burada sunmuyor, DirectShow Windows'a özgü).
// Takılı webcam'ler Webcam.PluggedIn listesindedir (varsayılan boş); bir test ya da örnek doldurur.
namespace DirectShowLib
{
    using AForge.Video.DirectShow;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public enum CameraControlProperty
    {
        Exposure = 4,
        Focus = 6
    }

    public enum CameraControlFlags
    {
        Auto = 1,
        Manual = 2
    }

    public enum VideoProcAmpProperty
    {
        Brightness = 0,
        Contrast = 1,
        Saturation = 3,
        Sharpness = 4,
        WhiteBalance = 7,
        Gain = 9
    }

    public enum VideoProcAmpFlags
    {
        Auto = 1,
        Manual = 2
    }

    public interface IBaseFilter
    {
    }

    public interface IAMCameraControl
    {
        int Set(CameraControlProperty property, int value, CameraControlFlags flags);
    }

    public interface IAMVideoProcAmp
    {
        int Set(VideoProcAmpProperty property, int value, VideoProcAmpFlags flags);
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = AForge.Video.DirectShow.FilterCategory.VideoInputDevice;
    }

    public class DsDevice
    {
        public string DevicePath { get; private set; }
        public DeviceMoniker Mon { get; private set; }

        public static DsDevice[] GetDevicesOfCat(Guid filterCategory)
        {
            // The category is ignored, so every plugged webcam is returned, unlike DirectShow's
            // enumeration of that category.
            return Webcam.PluggedIn.Select(w => new DsDevice { DevicePath = w.DevicePath, Mon = new DeviceMoniker(w) }).ToArray();
        }
    }

    public class DeviceMoniker
    {
        private readonly Webcam _webcam;

        internal DeviceMoniker(Webcam webcam)
        {
            _webcam = webcam;
        }

        // Webcam'in kendi denetimlerini (filtre) verir
        public void BindToObject(object bindContext, object moniker, ref Guid interfaceId, out object result)
        {
            // Returns the webcam whatever interface id is asked for, whereas COM binding gives the
            // requested interface or an error.
            result = _webcam;
        }
    }

    // Taklit webcam: adı, aygıt yolu, yetenekleri ve son ayarlanan denetim değerleri
    public class Webcam : IBaseFilter, IAMCameraControl, IAMVideoProcAmp
    {
        public static readonly List<Webcam> PluggedIn = new List<Webcam>();

        public Webcam(string name, string devicePath, params VideoCapabilities[] capabilities)
        {
            Name = name;
            DevicePath = devicePath;
            Capabilities = capabilities;
        }

        public string Name { get; }
        public string DevicePath { get; }
        public VideoCapabilities[] Capabilities { get; }
        public Dictionary<CameraControlProperty, Tuple<int, CameraControlFlags>> CameraControls { get; } = new Dictionary<CameraControlProperty, Tuple<int, CameraControlFlags>>();
        public Dictionary<VideoProcAmpProperty, Tuple<int, VideoProcAmpFlags>> ProcAmp { get; } = new Dictionary<VideoProcAmpProperty, Tuple<int, VideoProcAmpFlags>>();

        public int Set(CameraControlProperty property, int value, CameraControlFlags flags)
        {
            CameraControls[property] = Tuple.Create(value, flags);
            return 0;
        }

        public int Set(VideoProcAmpProperty property, int value, VideoProcAmpFlags flags)
        {
            ProcAmp[property] = Tuple.Create(value, flags);
            return 0;
        }
    }
}
