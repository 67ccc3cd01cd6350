// Canon EDSDK'yı saran EOSDigital kütüphanesinin yerine geçen basit bir taklit: gerçek kamera ve yerel EDSDK
// burada yok. Takılı kameralar Camera.PluggedIn listesindedir (varsayılan boş); bir test ya da örnek doldurur.
namespace EOSDigital.API
{
    using EOSDigital.SDK;
    using System;
    using System.Collections.Generic;

    public class CanonAPI : IDisposable
    {
        private bool _disposed;

        public List<Camera> GetCameraList()
        {
            if (_disposed) throw new ObjectDisposedException(nameof(CanonAPI));
            return new List<Camera>(Camera.PluggedIn);
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }

    public class Camera
    {
        public static readonly List<Camera> PluggedIn = new List<Camera>();

        public bool SessionOpen { get; private set; }
        public bool LiveViewOn { get; private set; }
        public int ShotsTaken { get; private set; }
        public int BytesPerSector { get; private set; }
        public int NumberOfFreeClusters { get; private set; }
        public Dictionary<PropertyID, object> Settings { get; } = new Dictionary<PropertyID, object>();

        public void OpenSession()
        {
            SessionOpen = true;
        }

        public void CloseSession()
        {
            LiveViewOn = false;
            SessionOpen = false;
        }

        public void SetSetting(PropertyID propId, object value)
        {
            RequireSession();
            Settings[propId] = value;
        }

        public void SetCapacity(int bytesPerSector, int numberOfFreeClusters)
        {
            RequireSession();
            BytesPerSector = bytesPerSector;
            NumberOfFreeClusters = numberOfFreeClusters;
        }

        public void StartLiveView()
        {
            RequireSession();
            LiveViewOn = true;
        }

        public void StopLiveView()
        {
            RequireSession();
            LiveViewOn = false;
        }

        public void TakePhotoShutter()
        {
            RequireSession();
            // Only counts the shot: no image is made and nothing is downloaded, unlike EOSDigital,
            // which fires the camera's shutter.
            ShotsTaken++;
        }

        private void RequireSession()
        {
            if (!SessionOpen) throw new InvalidOperationException("Kamerada açık oturum yok");
        }
    }

    public class DownloadInfo
    {
    }
}
