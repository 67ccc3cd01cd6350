/*
 * Drives one Logitech-style webcam through AForge's DirectShow wrapper as a singleton. Connect
 * picks the Nth video input whose name matches and chooses a 1080p mode. After StartLiveView, each
 * frame arrives in VideoSource_NewFrame on AForge's capture thread. That handler measures FPS,
 * copies a frame on request for OnSnapshot, and passes at most one preview frame at a time to
 * OnFrameReceived, raising every event from thread-pool tasks. Settings reopens the same device
 * through DirectShowLib, matched by its moniker, to set focus, exposure, white balance and image
 * controls.
 */
namespace Manager.CameraHandlers
{
    using AForge.Video;
    using AForge.Video.DirectShow;
    using DirectShowLib;
    using System;
    using System.Drawing;
    using System.Linq;

    public class LogitechCameraHandler
    {
        /// <summary>
        /// Created lazily on first access to Instance; the private constructor prevents any other
        /// instance.
        /// </summary>
        private static readonly Lazy<LogitechCameraHandler> _instance = new Lazy<LogitechCameraHandler>(() => new LogitechCameraHandler());
        public static LogitechCameraHandler Instance => _instance.Value;

        private FilterInfoCollection videoDevices;
        private VideoCaptureDevice videoDevice;
        private VideoCapabilities[] videoCapabilities;
        /// <summary>
        /// The 1080p capability chosen by Connect and applied to the device.
        /// </summary>
        private VideoCapabilities liveResolution;

        /// <summary>
        /// All three events are raised on thread-pool threads, so UI subscribers must marshal to
        /// their own thread. A subscriber that returns normally owns the Bitmap it receives.
        /// </summary>
        public event Action<Bitmap> OnFrameReceived;
        public event Action<int> OnFpsUpdated;
        public event Action<Bitmap> OnSnapshot;

        /// <summary>
        /// Volatile because caller threads set it and the capture thread reads and clears it.
        /// </summary>
        private volatile bool _takeSnapshot = false;
        /// <summary>
        /// While true, incoming frames are dropped instead of queued, so at most one preview task
        /// runs at a time.
        /// </summary>
        private volatile bool _isProcessingFrame = false;

        private int _frameCount = 0;
        private DateTime _lastFpsTime = DateTime.Now;
        public int CurrentFps { get; private set; } = 0;
        public int AvailableCameraCount { get; private set; } = 0;
        /// <summary>
        /// Lets Settings find the same physical device through DirectShowLib. Once Disconnect
        /// clears it, Settings does nothing.
        /// </summary>
        private string _deviceMoniker;
        private LogitechCameraHandler() { }

        /// <summary>
        /// cameraIndex counts only the matching devices, in enumeration order. For example, with
        /// three webcams of which two match, indices 0 and 1 are valid, and 2 fails with a total of
        /// 2.
        /// </summary>
        public CameraHandlerResult Connect(int cameraIndex, bool isHd)
        {
            // Disconnecting first stops any running capture and removes the frame handler, so
            // reconnecting never leaves two handlers attached.
            Disconnect();

            videoDevices = new FilterInfoCollection(AForge.Video.DirectShow.FilterCategory.VideoInputDevice);
            if (videoDevices.Count == 0) return new CameraHandlerResult { Success = false, Message = "Sistemde hiçbir webcam bulunamadı." };

            System.Collections.Generic.List<AForge.Video.DirectShow.FilterInfo> logitechList = new System.Collections.Generic.List<AForge.Video.DirectShow.FilterInfo>();
            for (int i = 0; i < videoDevices.Count; i++)
            {
                string name = videoDevices[i].Name.ToLower();
                // Names are lower-cased before matching, so a name containing "C920" is caught by
                // "c920".
                if (name.Contains("logitech") || name.Contains("c920") || name.Contains("brio"))
                {
                    logitechList.Add(videoDevices[i]);
                }
            }

            AvailableCameraCount = logitechList.Count;

            if (AvailableCameraCount == 0) return new CameraHandlerResult { Success = false, Message = "Sistemde Logitech kamera bulunamadı." };

            if (cameraIndex >= AvailableCameraCount)
                return new CameraHandlerResult { Success = false, Message = $"İstenen {cameraIndex}. Logitech kamera bulunamadı. Toplam Logitech: {AvailableCameraCount}" };

            _deviceMoniker = logitechList[cameraIndex].MonikerString;

            videoDevice = new VideoCaptureDevice(_deviceMoniker);
            videoCapabilities = videoDevice.VideoCapabilities;

            // Prefers 1920×1080 modes that reach at least 30 fps, fastest first. For example, with
            // 1080p at 30 and at 60, the 60 fps mode wins. If no 1080p mode reaches 30, the
            // fastest 1080p mode of any rate is used; with no 1080p mode at all, Connect fails.
            liveResolution = videoCapabilities.Where(f => f.FrameSize.Width == 1920 && f.FrameSize.Height == 1080 && f.MaximumFrameRate >= 30)
                                           .OrderByDescending(f => f.MaximumFrameRate)
                                           .FirstOrDefault();

            if (liveResolution == null)
            {
                liveResolution = videoCapabilities.Where(f => f.FrameSize.Width == 1920 && f.FrameSize.Height == 1080)
                                               .OrderByDescending(f => f.MaximumFrameRate)
                                               .FirstOrDefault();
            }

            if (liveResolution == null) return new CameraHandlerResult { Success = false, Message = "İstenen 1080p çözünürlük kamerada bulunamadı." };

            videoDevice.VideoResolution = liveResolution;
            videoDevice.NewFrame += VideoSource_NewFrame;

            return new CameraHandlerResult { Success = true };
        }

        /// <summary>
        /// WaitForStop blocks until the capture thread has exited, so no frame callback runs after
        /// the handler is removed. The result is always success, even when nothing was connected or
        /// stopping threw.
        /// </summary>
        public CameraHandlerResult Disconnect()
        {
            if (videoDevice != null)
            {
                try
                {
                    videoDevice.SignalToStop();
                    videoDevice.WaitForStop();
                    videoDevice.NewFrame -= VideoSource_NewFrame;
                    videoDevice = null;
                    _deviceMoniker = null; // Temizle
                }
                catch { }
            }
            return new CameraHandlerResult { Success = true };
        }

        public CameraHandlerResult StartLiveView()
        {
            if (videoDevice == null) return new CameraHandlerResult { Success = false, Message = "Webcam bağlı değil" };

            try
            {
                // The FPS window and the throttle flag are reset so a restart does not inherit
                // counts or a stuck flag from an earlier session.
                _frameCount = 0;
                _lastFpsTime = DateTime.Now;
                CurrentFps = 0;
                _isProcessingFrame = false;
                videoDevice.Start();
                _takeSnapshot = false;
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult { Success = false, Message = "Kamera başlatılamadı: " + ex.Message };
            }
            return new CameraHandlerResult { Success = true, Message = "Canlı görüntü başlatıldı" };
        }

        public CameraHandlerResult StopLiveView()
        {
            if (videoDevice == null) return new CameraHandlerResult { Success = false, Message = "Webcam bağlı değil" };

            try
            {
                // The device and frame handler stay attached, so StartLiveView can resume without
                // calling Connect again.
                videoDevice.Stop();
            }
            catch { }

            return new CameraHandlerResult { Success = true, Message = "Canlı görüntü durduruldu" };
        }

        /// <summary>
        /// This only raises a flag; the next frame to arrive is delivered later through OnSnapshot.
        /// Success means the request was queued, not that an image exists yet.
        /// </summary>
        public CameraHandlerResult TakePhoto()
        {
            if (videoDevice == null || !videoDevice.IsRunning)
                return new CameraHandlerResult { Success = false, Message = "Kamera çalışmıyor." };

            _takeSnapshot = true;

            return new CameraHandlerResult { Success = true, Message = "Fotoğraf çekme sinyali gönderildi" };
        }

        public void VideoSource_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            _frameCount++;
            var now = DateTime.Now;

            // Publishes the frame count once at least a second has passed. For example, 31 frames
            // in 1.02 s gives CurrentFps 31; the count is not scaled to exactly one second.
            if ((now - _lastFpsTime).TotalMilliseconds >= 1000)
            {
                CurrentFps = _frameCount;
                _frameCount = 0;
                _lastFpsTime = now;
                System.Threading.Tasks.Task.Run(() =>
                {
                    OnFpsUpdated?.Invoke(CurrentFps);
                });
            }
            try
            {
                // Snapshots are handled before the preview throttle, so a requested snapshot is
                // taken even when this frame's preview is dropped.
                if (_takeSnapshot)
                {
                    // The flag is cleared before copying so that one request produces exactly one
                    // snapshot.
                    _takeSnapshot = false;

                    // eventArgs.Frame is only valid during this callback, so the background task
                    // works on a clone.
                    Bitmap snapshot = (Bitmap)eventArgs.Frame.Clone();

                    System.Threading.Tasks.Task.Run(() =>
                    {
                        try
                        {
                            // Landscape frames are turned 90° clockwise into portrait, so
                            // 1920×1080 becomes 1080×1920.
                            if (snapshot.Width > snapshot.Height)
                                snapshot.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);

                            OnSnapshot?.Invoke(snapshot);
                        }
                        catch
                        {
                            // The clone is disposed only on failure; on success the subscriber
                            // owns it.
                            snapshot?.Dispose();
                        }
                    });
                }

                // CPU Optimizasyonu: önceki kare hâlâ işleniyorsa bu kareyi atla
                if (_isProcessingFrame) return;
                // Set on the capture thread before the task is queued and cleared in its finally
                // block. Frames arriving in between are dropped, so previews can update less often
                // than CurrentFps.
                _isProcessingFrame = true;

                Bitmap previewFrame = (Bitmap)eventArgs.Frame.Clone();

                System.Threading.Tasks.Task.Run(() =>
                {
                    try
                    {
                        if (previewFrame.Width > previewFrame.Height)
                        {
                            previewFrame.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                        }
                        OnFrameReceived?.Invoke(previewFrame);
                    }
                    catch
                    {
                        previewFrame?.Dispose();
                    }
                    finally
                    {
                        _isProcessingFrame = false;
                    }
                });
            }
            catch { }
        }
        /// <summary>
        /// Needs a prior successful Connect. Flag strings count as auto when they are "1" or "true"
        /// in any case. Numeric strings go through Convert.ToInt32, so an invalid value throws, is
        /// swallowed, and leaves the remaining properties unset.
        /// </summary>
        public void Settings(string antiFlicker, string autoFocus, string autoExposure, string exposure, string gain, string autoWhiteBalance, string temperature, string brightness, string contrast, string saturation, string sharpness)
        {
            if (string.IsNullOrEmpty(_deviceMoniker)) return;

            try
            {
                DsDevice[] devices = DsDevice.GetDevicesOfCat(DirectShowLib.FilterCategory.VideoInputDevice);

                foreach (DsDevice ds in devices)
                {
                    if (ds.DevicePath == _deviceMoniker)
                    {
                        object source;
                        Guid iid = typeof(IBaseFilter).GUID;
                        // Binds a fresh filter object for the device through its COM moniker,
                        // separate from AForge's capture instance.
                        ds.Mon.BindToObject(null, null, ref iid, out source);

                        IBaseFilter filter = (IBaseFilter)source;

                        // The as-casts yield null when the filter lacks that interface, and that
                        // whole group of settings is then skipped.
                        IAMCameraControl camControl = filter as IAMCameraControl;
                        IAMVideoProcAmp procAmp = filter as IAMVideoProcAmp;

                        bool isAutoFocus = (autoFocus == "1" || autoFocus?.ToLower() == "true");
                        bool isAutoExposure = (autoExposure == "1" || autoExposure?.ToLower() == "true");
                        bool isAutoWB = (autoWhiteBalance == "1" || autoWhiteBalance?.ToLower() == "true");


                        if (camControl != null)
                        {
                            // In auto mode the value 0 is only a placeholder and the camera
                            // chooses the value itself.
                            if (isAutoFocus)
                                camControl.Set(DirectShowLib.CameraControlProperty.Focus, 0, DirectShowLib.CameraControlFlags.Auto);
                            else
                                camControl.Set(DirectShowLib.CameraControlProperty.Focus, 0, DirectShowLib.CameraControlFlags.Manual);

                            if (isAutoExposure)
                                camControl.Set(DirectShowLib.CameraControlProperty.Exposure, 0, DirectShowLib.CameraControlFlags.Auto);
                            else
                                camControl.Set(DirectShowLib.CameraControlProperty.Exposure, Convert.ToInt32(exposure), DirectShowLib.CameraControlFlags.Manual);
                        }

                        if (procAmp != null)
                        {
                            if (isAutoWB)
                                procAmp.Set(VideoProcAmpProperty.WhiteBalance, 0, VideoProcAmpFlags.Auto);
                            else
                                procAmp.Set(VideoProcAmpProperty.WhiteBalance, Convert.ToInt32(temperature), VideoProcAmpFlags.Manual);

                            // Gain is only forced when exposure is manual; under auto exposure it
                            // is left to the camera.
                            if (!isAutoExposure)
                                procAmp.Set(VideoProcAmpProperty.Gain, Convert.ToInt32(gain), VideoProcAmpFlags.Manual);

                            // These four image controls are always set manually from the given
                            // values.
                            procAmp.Set(VideoProcAmpProperty.Brightness, Convert.ToInt32(brightness), VideoProcAmpFlags.Manual);
                            procAmp.Set(VideoProcAmpProperty.Contrast, Convert.ToInt32(contrast), VideoProcAmpFlags.Manual);
                            procAmp.Set(VideoProcAmpProperty.Saturation, Convert.ToInt32(saturation), VideoProcAmpFlags.Manual);
                            procAmp.Set(VideoProcAmpProperty.Sharpness, Convert.ToInt32(sharpness), VideoProcAmpFlags.Manual);
                        }
                    }
                }
            }
            catch { }
        }
    }
}
