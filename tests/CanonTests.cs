/*
 * Tests run CanonCameraHandler.Instance, one handler shared by every test, against Camera
 * imitations listed in the static Camera.PluggedIn. Connect takes the first camera in that list,
 * so inserting a camera at index 0 and connecting again switches the handler to it. Later calls
 * such as Settings, live view and TakePhoto then act on that camera's recorded Settings and flags.
 */
using EOSDigital.API;
using EOSDigital.SDK;
using Manager.CameraHandlers;
using System;
using System.Drawing;
using System.IO;
using Xunit;

namespace Manager.Tests
{
    public class CanonTests
    {
        private readonly CanonCameraHandler _handler = CanonCameraHandler.Instance;

        public CanonTests()
        {
            // Emptying the list before each test keeps cameras from earlier tests out of reach;
            // the shared handler itself is not reset, so it may still hold a session from a
            // previous test.
            Camera.PluggedIn.Clear();
        }

        [Fact]
        public void ConnectOpensFirstCameraAndClosesEarlierSession()
        {
            var result = _handler.Connect();
            Assert.False(result.Success);
            Assert.Equal("Kamera bulunamadı", result.Message);

            var first = new Camera();
            Camera.PluggedIn.Add(first);
            Assert.True(_handler.Connect().Success);
            Assert.True(first.SessionOpen);
            // Connect asks the camera to save to the host and reports its free space as 4096-byte
            // sectors with int.MaxValue free clusters.
            Assert.Equal((int)SaveTo.Host, first.Settings[PropertyID.SaveTo]);
            Assert.Equal(4096, first.BytesPerSector);
            Assert.Equal(int.MaxValue, first.NumberOfFreeClusters);

            var firstApi = _handler.APIHandler;
            var second = new Camera();
            // Index 0 makes the new camera the one Connect picks, so the second Connect must close
            // the first session and dispose the earlier API handler, which is why its
            // GetCameraList then throws.
            Camera.PluggedIn.Insert(0, second);
            Assert.True(_handler.Connect().Success);
            Assert.False(first.SessionOpen);
            Assert.True(second.SessionOpen);
            Assert.Throws<ObjectDisposedException>(() => firstApi.GetCameraList());
        }

        [Fact]
        public void SettingsReachTheCameraAndUnknownTextStopsTheRest()
        {
            var camera = new Camera();
            Camera.PluggedIn.Add(camera);
            _handler.Connect();

            // Arguments are mode, aperture, ISO, white balance, exposure compensation, image
            // quality and the picture-style values, where "3,2,1,0" gives sharpness, contrast,
            // saturation and color tone in that order.
            _handler.Settings("Av", "5.6", "ISO 400", "Daylight", "+1/3", "Small2Jpeg", "3,2,1,0");

            // The expected property codes are fixed values for these inputs; metering mode, AF
            // mode and picture style are set too, though no argument names them.
            Assert.Equal(0x58, camera.Settings[PropertyID.ISO]);
            Assert.Equal(2, camera.Settings[PropertyID.AEModeSelect]);
            Assert.Equal(0x30, camera.Settings[PropertyID.Av]);
            Assert.Equal(0x03, camera.Settings[PropertyID.ExposureCompensation]);
            Assert.Equal(3, camera.Settings[PropertyID.MeteringMode]);
            Assert.Equal((int)AFMode.OneShot, camera.Settings[PropertyID.AFMode]);
            Assert.Equal((int)PictureStyle.Standard, camera.Settings[PropertyID.PictureStyle]);
            var desc = (PictureStyleDesc)camera.Settings[PropertyID.PictureStyleDesc];
            Assert.Equal(new[] { 3, 2, 1, 0 }, new[] { desc.Sharpness, desc.Contrast, desc.Saturation, desc.ColorTone });
            Assert.Equal((int)ImageQuality.Small2Jpeg, camera.Settings[PropertyID.ImageQuality]);
            Assert.Equal((int)WhiteBalance.Daylight, camera.Settings[PropertyID.WhiteBalance]);

            var other = new Camera();
            Camera.PluggedIn.Insert(0, other);
            _handler.Connect();
            // "f/99" is not a known aperture text: the mode and ISO set before it are written, but
            // Av and the white balance after it are not, so processing stops at the first unknown
            // value.
            _handler.Settings("M", "f/99", "ISO 100", "Auto", "0", "Small2Jpeg", "0,0,0,0");
            Assert.Equal(0x48, other.Settings[PropertyID.ISO]);
            Assert.Equal(3, other.Settings[PropertyID.AEModeSelect]);
            Assert.False(other.Settings.ContainsKey(PropertyID.Av));
            Assert.False(other.Settings.ContainsKey(PropertyID.WhiteBalance));
        }

        [Fact]
        public void LiveViewAndPhotoReachTheCameraThenDisconnectClosesIt()
        {
            var camera = new Camera();
            Camera.PluggedIn.Add(camera);
            _handler.Connect();

            Assert.True(_handler.StartLiveView().Success);
            Assert.True(camera.LiveViewOn);
            Assert.True(_handler.TakePhoto().Success);
            Assert.Equal(1, camera.ShotsTaken);
            Assert.True(_handler.StopLiveView().Success);
            Assert.False(camera.LiveViewOn);

            // After Disconnect the session is closed, the API handler is disposed, and TakePhoto
            // reports failure instead of reaching the camera.
            Assert.True(_handler.Disconnect().Success);
            Assert.False(camera.SessionOpen);
            Assert.Throws<ObjectDisposedException>(() => _handler.APIHandler.GetCameraList());
            Assert.False(_handler.TakePhoto().Success);
        }

        [Fact]
        public void RotateImageTurnsLandscapeToPortraitOnly()
        {
            // Both images go to fixed names in the temp folder and are overwritten on each run.
            var landscape = Path.Combine(Path.GetTempPath(), "landscape.png");
            var portrait = Path.Combine(Path.GetTempPath(), "portrait.png");
            using (var image = new Bitmap(60, 40)) image.Save(landscape);
            using (var image = new Bitmap(40, 60)) image.Save(portrait);

            // 60x40 is landscape and is turned to 40x60; 40x60 is already portrait and must stay
            // as it is, so both end at 40x60.
            CanonCameraHandler.RotateImageIfNeeded(landscape);
            CanonCameraHandler.RotateImageIfNeeded(portrait);

            foreach (var path in new[] { landscape, portrait })
            {
                using (var image = new Bitmap(path))
                {
                    Assert.Equal(new Size(40, 60), image.Size);
                }
            }
        }
    }
}
