// AForge.Video.DirectShow kütüphanesinin yerine geçen taklit: Windows DirectShow ve USB webcam burada yok.
// Aygıtlar DirectShowLib.Webcam.PluggedIn listesindeki taklit webcam'lerdir.
namespace AForge.Video.DirectShow
{
    using DirectShowLib;
    using System;
    using System.Drawing;
    using System.Linq;
    using System.Threading;

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public string Name { get; internal set; }
        public string MonikerString { get; internal set; }
    }

    public class FilterInfoCollection
    {
        private readonly FilterInfo[] _filters;

        // Yalnızca video giriş aygıtları (webcam'ler) takılabilir
        public FilterInfoCollection(Guid category)
        {
            // The category is ignored and the list always mirrors Webcam.PluggedIn, whereas AForge
            // enumerates the system's devices of that category.
            _filters = Webcam.PluggedIn.Select(w => new FilterInfo { Name = w.Name, MonikerString = w.DevicePath }).ToArray();
        }

        public int Count => _filters.Length;

        public FilterInfo this[int index] => _filters[index];
    }

    public class VideoCapabilities
    {
        public VideoCapabilities(Size frameSize, int maximumFrameRate)
        {
            FrameSize = frameSize;
            MaximumFrameRate = maximumFrameRate;
        }

        public Size FrameSize { get; }
        public int MaximumFrameRate { get; }
    }

    public class VideoCaptureDevice
    {
        private readonly Webcam _webcam;
        private Thread _thread;
        private ManualResetEvent _stop;

        public VideoCaptureDevice(string deviceMoniker)
        {
            // An unknown moniker throws InvalidOperationException here, while AForge's constructor
            // only stores the moniker.
            _webcam = Webcam.PluggedIn.First(w => w.DevicePath == deviceMoniker);
        }

        public event NewFrameEventHandler NewFrame;

        public VideoCapabilities[] VideoCapabilities => _webcam.Capabilities;
        public VideoCapabilities VideoResolution { get; set; }
        public bool IsRunning => _thread != null && _thread.IsAlive;

        public void Start()
        {
            if (IsRunning) return;
            _stop = new ManualResetEvent(false);
            _thread = new Thread(Run) { IsBackground = true };
            _thread.Start();
        }

        public void SignalToStop()
        {
            _stop?.Set();
        }

        public void WaitForStop()
        {
            _thread?.Join();
        }

        public void Stop()
        {
            SignalToStop();
            WaitForStop();
        }

        // Seçilen çözünürlükte, en yüksek kare hızında boş kareler üretir
        private void Run()
        {
            var size = VideoResolution.FrameSize;
            int interval = 1000 / VideoResolution.MaximumFrameRate;
            while (!_stop.WaitOne(interval))
            {
                using (var frame = new Bitmap(size.Width, size.Height))
                {
                    NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
                }
            }
        }
    }
}
