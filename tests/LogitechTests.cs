/*
 * Tests run LogitechCameraHandler.Instance, shared by all tests, against Webcam imitations in the
 * static Webcam.PluggedIn list. Connect(index, true) picks the index-th Logitech camera and
 * refuses one without 1080p, otherwise returning a message that says why. After Connect, Settings,
 * StartLiveView and TakePhoto act on that webcam, and the frame, FPS and snapshot events carry
 * live-view output back to subscribers. The constructor and Dispose bracket each test, so it
 * starts with an empty list and ends disconnected.
 */
using AForge.Video.DirectShow;
using DirectShowLib;
using Manager.CameraHandlers;
using System;
using System.Drawing;
using System.Threading;
using Xunit;

namespace Manager.Tests
{
    public class LogitechTests : IDisposable
    {
        private readonly LogitechCameraHandler _handler = LogitechCameraHandler.Instance;
        /// <summary>
        /// 1920x1080 at 30 frames per second.
        /// </summary>
        private static readonly VideoCapabilities FullHd = new VideoCapabilities(new Size(1920, 1080), 30);

        public LogitechTests()
        {
            Webcam.PluggedIn.Clear();
        }

        public void Dispose()
        {
            // The handler is shared, so disconnecting after each test keeps a camera or live view
            // from one test out of the next.
            _handler.Disconnect();
        }

        [Fact]
        public void ConnectPicksTheIndexedLogitechAtFullHdOrSaysWhy()
        {
            Assert.Equal("Sistemde hiçbir webcam bulunamadı.", _handler.Connect(0, true).Message);

            // This camera is not counted as Logitech, so the error changes from no webcam at all
            // to no Logitech webcam.
            Webcam.PluggedIn.Add(new Webcam("Integrated Camera", @"\\?\usb#vid_0001", FullHd));
            Assert.Equal("Sistemde Logitech kamera bulunamadı.", _handler.Connect(0, true).Message);

            var c920 = new Webcam("HD Pro Webcam C920", @"\\?\usb#vid_046d&pid_082d", new VideoCapabilities(new Size(1280, 720), 30));
            Webcam.PluggedIn.Add(c920);
            // The index counts Logitech cameras only, so with one of them index 1 is out of range.
            // Index 0 then finds the C920, but it offers only 1280x720, so the 1080p request
            // fails.
            Assert.Equal("İstenen 1. Logitech kamera bulunamadı. Toplam Logitech: 1", _handler.Connect(1, true).Message);
            Assert.Equal("İstenen 1080p çözünürlük kamerada bulunamadı.", _handler.Connect(0, true).Message);

            var brio = new Webcam("Logitech BRIO", @"\\?\usb#vid_046d&pid_085e", FullHd);
            Webcam.PluggedIn.Add(brio);
            // The BRIO is the second Logitech in plug order, so index 1 now picks it, and Settings
            // changes its ProcAmp values while the C920's stay empty.
            Assert.True(_handler.Connect(1, true).Success);
            _handler.Settings("1", "1", "1", "0", "0", "1", "4000", "128", "128", "128", "128");
            Assert.NotEmpty(brio.ProcAmp);
            Assert.Empty(c920.ProcAmp);
        }

        [Fact]
        public void LiveViewDeliversPortraitFramesFpsAndSnapshotUntilStopped()
        {
            Webcam.PluggedIn.Add(new Webcam("Logitech BRIO", "brio", new VideoCapabilities(new Size(1920, 1080), 10), FullHd));
            Assert.Equal("Webcam bağlı değil", _handler.StartLiveView().Message);
            _handler.Connect(0, true);
            // Connected but not streaming: TakePhoto needs live view running.
            Assert.Equal("Kamera çalışmıyor.", _handler.TakePhoto().Message);

            int frames = 0;
            Size frameSize = Size.Empty, snapshotSize = Size.Empty;
            var gotFps = new ManualResetEventSlim();
            var gotSnapshot = new ManualResetEventSlim();
            // Frames arrive on another thread, hence Interlocked for the counter; this subscriber
            // disposes each frame once its size is read.
            Action<Bitmap> onFrame = frame => { frameSize = frame.Size; Interlocked.Increment(ref frames); frame.Dispose(); };
            Action<int> onFps = fps => { if (fps > 0) gotFps.Set(); };
            Action<Bitmap> onSnapshot = shot => { snapshotSize = shot.Size; gotSnapshot.Set(); };
            _handler.OnFrameReceived += onFrame;
            _handler.OnFpsUpdated += onFps;
            _handler.OnSnapshot += onSnapshot;
            try
            {
                Assert.True(_handler.StartLiveView().Success);
                Assert.True(gotFps.Wait(5000));
                Assert.True(_handler.TakePhoto().Success);
                Assert.True(gotSnapshot.Wait(5000));
                // The webcam delivers 1920x1080, but frames and snapshots both arrive as
                // 1080x1920, so the handler turns them to portrait.
                Assert.Equal(new Size(1080, 1920), snapshotSize);
                Assert.Equal(new Size(1080, 1920), frameSize);

                Assert.True(_handler.StopLiveView().Success);
                // The first pause lets frames already under way arrive; the count must then stay
                // the same over the second pause, which shows the stream really stopped.
                Thread.Sleep(300);
                int stoppedAt = frames;
                Thread.Sleep(300);
                Assert.Equal(stoppedAt, frames);

                _handler.StartLiveView();
                // Disconnect while live view runs must stop the frames as well and leave the
                // handler needing Connect again.
                _handler.Disconnect();
                Thread.Sleep(300);
                stoppedAt = frames;
                Thread.Sleep(300);
                Assert.Equal(stoppedAt, frames);
                Assert.Equal("Webcam bağlı değil", _handler.StartLiveView().Message);
            }
            finally
            {
                // Unsubscribing matters because the handler is shared and would keep calling these
                // lambdas in later tests.
                _handler.OnFrameReceived -= onFrame;
                _handler.OnFpsUpdated -= onFps;
                _handler.OnSnapshot -= onSnapshot;
            }
        }

        [Fact]
        public void SettingsSetAutoOrManualControls()
        {
            var webcam = new Webcam("Logitech C920", "c920", FullHd);
            Webcam.PluggedIn.Add(webcam);
            _handler.Connect(0, true);

            // With "0" in the flag slots, focus, exposure and white balance are set to Manual with
            // the given values; gain 64 and the brightness, contrast, saturation and sharpness
            // values 120 to 150 land in the ProcAmp table.
            _handler.Settings("1", "0", "0", "-5", "64", "0", "4000", "120", "130", "140", "150");
            Assert.Equal(Tuple.Create(0, CameraControlFlags.Manual), webcam.CameraControls[CameraControlProperty.Focus]);
            Assert.Equal(Tuple.Create(-5, CameraControlFlags.Manual), webcam.CameraControls[CameraControlProperty.Exposure]);
            Assert.Equal(Tuple.Create(4000, VideoProcAmpFlags.Manual), webcam.ProcAmp[VideoProcAmpProperty.WhiteBalance]);
            Assert.Equal(Tuple.Create(64, VideoProcAmpFlags.Manual), webcam.ProcAmp[VideoProcAmpProperty.Gain]);
            Assert.Equal(120, webcam.ProcAmp[VideoProcAmpProperty.Brightness].Item1);
            Assert.Equal(130, webcam.ProcAmp[VideoProcAmpProperty.Contrast].Item1);
            Assert.Equal(140, webcam.ProcAmp[VideoProcAmpProperty.Saturation].Item1);
            Assert.Equal(150, webcam.ProcAmp[VideoProcAmpProperty.Sharpness].Item1);

            // Clearing ProcAmp removes the gain from the first call, so the ContainsKey check sees
            // only what the second call writes.
            webcam.ProcAmp.Clear();
            // With "true" in the flag slots, focus, exposure and white balance switch to Auto and
            // gain is not written at all.
            _handler.Settings("1", "true", "true", "-5", "64", "true", "4000", "120", "130", "140", "150");
            Assert.Equal(CameraControlFlags.Auto, webcam.CameraControls[CameraControlProperty.Focus].Item2);
            Assert.Equal(CameraControlFlags.Auto, webcam.CameraControls[CameraControlProperty.Exposure].Item2);
            Assert.Equal(VideoProcAmpFlags.Auto, webcam.ProcAmp[VideoProcAmpProperty.WhiteBalance].Item2);
            Assert.False(webcam.ProcAmp.ContainsKey(VideoProcAmpProperty.Gain));
        }
    }
}
