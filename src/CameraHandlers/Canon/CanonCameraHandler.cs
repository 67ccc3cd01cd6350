/*
 * Wraps one Canon camera session behind a lazily created singleton. Connect builds a fresh
 * CanonAPI, takes the first camera it reports, opens a session and sends captures to the host
 * computer. Settings, StartLiveView, StopLiveView and TakePhoto then act on MainCamera. The
 * connect, disconnect, live-view and capture methods catch exceptions and report them through
 * CameraHandlerResult instead of throwing. RotateImageIfNeeded is a standalone static helper that
 * turns landscape image files upright in place.
 */
namespace Manager.CameraHandlers
{
    using EOSDigital.API;
    using EOSDigital.SDK;
    using global::Manager.LogHandlers;
    using System;

    public class CanonCameraHandler
    {
        /// <summary>
        /// Lazy&lt;T&gt; delays construction until Instance is first read. In its default
        /// thread-safe mode it creates at most one handler, even under concurrent first access. The
        /// private constructor stops other code from making more.
        /// </summary>
        private static readonly Lazy<CanonCameraHandler> _instance = new Lazy<CanonCameraHandler>(() => new CanonCameraHandler());
        public static CanonCameraHandler Instance => _instance.Value;
        private CanonCameraHandler() { }

        /// <summary>
        /// Replaced on every Connect. Both Connect and Disconnect dispose the previous instance.
        /// </summary>
        public CanonAPI APIHandler { get; set; }
        /// <summary>
        /// Stays null until a Connect finds a camera. While it is null, the live-view and photo
        /// methods do nothing and still report success.
        /// </summary>
        public Camera MainCamera { get; set; }

        /// <summary>
        /// Each mode string is looked up in the SDK value table for its property, and the resulting
        /// int is sent to the camera. WhiteBalanceMode must exactly match a WhiteBalance member
        /// name (case-sensitive); otherwise white balance is left unchanged.
        /// </summary>
        [LogAspect]
        public void Settings(string AEMode, string AvFNumber, string IsoMode, string WhiteBalanceMode, string ExposureCompMode, string ImageQualityMode, string PictureStyleMode)
        {
            try
            {
                // Settings are sent one at a time. If a lookup or SetSetting throws, the values
                // already sent stay on the camera, every later one is skipped, and the exception
                // is swallowed.
                MainCamera.SetSetting(PropertyID.ISO, ISOValues.GetValue(IsoMode).IntValue);
                MainCamera.SetSetting(PropertyID.AEModeSelect, AEModeValues.GetValue(AEMode).IntValue);
                MainCamera.SetSetting(PropertyID.Av, AvValues.GetValue(AvFNumber).IntValue);

                MainCamera.SetSetting(PropertyID.ExposureCompensation, ExpCompValues.GetValue(ExposureCompMode).IntValue);
                // Metering is fixed to Evaluative whatever the caller passes.
                MainCamera.SetSetting(PropertyID.MeteringMode, MeteringModeValues.GetValue("Evaluative").IntValue);

                // The enum is scanned for the member named OneShot. If no member has that name, AF
                // mode is not touched.
                foreach (AFMode AF in Enum.GetValues(typeof(AFMode)))
                {
                    if (AF.ToString() == "OneShot")
                    {
                        MainCamera.SetSetting(PropertyID.AFMode, (int)AF);
                        break;
                    }
                }

                // PictureStyleMode must hold at least four comma-separated integers: sharpness,
                // contrast, saturation, color tone. For example, "3,0,0,0" gives Sharpness 3 and
                // zero for the rest. Fewer parts or non-numeric text throws, so style, quality and
                // white balance are then not applied.
                PictureStyleDesc desc = new PictureStyleDesc
                {
                    Sharpness = Convert.ToInt32(PictureStyleMode.Split(',')[0]),
                    Contrast = Convert.ToInt32(PictureStyleMode.Split(',')[1]),
                    Saturation = Convert.ToInt32(PictureStyleMode.Split(',')[2]),
                    ColorTone = Convert.ToInt32(PictureStyleMode.Split(',')[3])
                };

                foreach (PictureStyle Picture in Enum.GetValues(typeof(PictureStyle)))
                {
                    if (Picture.ToString() == "Standard")
                    {
                        MainCamera.SetSetting(PropertyID.PictureStyle, (int)Picture);
                        break;
                    }
                }
                // The parameter block is sent after the Standard style is selected. It is sent
                // even if no member named Standard was found.
                MainCamera.SetSetting(PropertyID.PictureStyleDesc, desc);

                // Image quality is fixed to the Small2Jpeg member whenever that name exists in the
                // enum.
                foreach (ImageQuality quality in Enum.GetValues(typeof(ImageQuality)))
                {
                    if (quality.ToString() == "Small2Jpeg")
                    {
                        MainCamera.SetSetting(PropertyID.ImageQuality, (int)quality);
                        break;
                    }
                }
                foreach (WhiteBalance wb in Enum.GetValues(typeof(WhiteBalance)))
                {
                    if (wb.ToString() == WhiteBalanceMode)
                    {
                        MainCamera.SetSetting(PropertyID.WhiteBalance, (int)wb);
                        break;
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Calling this repeatedly reconnects from scratch: the previous API instance is disposed
        /// first, and any open session on the old camera is closed before MainCamera is replaced.
        /// </summary>
        [LogAspect]
        public CameraHandlerResult Connect()
        {
            try
            {
                APIHandler?.Dispose();
                APIHandler = new CanonAPI();
                var cameraList = APIHandler.GetCameraList();

                if (cameraList.Count > 0)
                {
                    if (MainCamera?.SessionOpen ?? false) MainCamera.CloseSession();
                    MainCamera = cameraList[0];
                    MainCamera.OpenSession();
                    // Saving to the host means images are sent to the computer rather than to the
                    // card. The capacity call reports a very large free space to the camera so it
                    // does not treat the host as full.
                    MainCamera.SetSetting(PropertyID.SaveTo, (int)SaveTo.Host);
                    MainCamera.SetCapacity(4096, int.MaxValue);

                    return new CameraHandlerResult { Success = true, Message = "" };
                }
                else
                {
                    // When no camera is found, MainCamera keeps its previous reference.
                    return new CameraHandlerResult { Success = false, Message = "Kamera bulunamadı" };
                }
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult { Success = false, Message = ex.Message };
            }
        }

        [LogAspect]
        public CameraHandlerResult Disconnect()
        {
            try
            {
                // The session is closed before the API is disposed, since the camera belongs to
                // that API instance.
                if (MainCamera != null && MainCamera.SessionOpen) MainCamera.CloseSession();
                APIHandler.Dispose();
                return new CameraHandlerResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult { Success = false, Message = "Kameraya bağlantısı sonlandırılırken hata ile karşılaşıldı: " + ex.Message };
            }
        }

        [LogAspect]
        public CameraHandlerResult StartLiveView()
        {
            try
            {
                if (MainCamera != null) MainCamera.StartLiveView();
                return new CameraHandlerResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult { Success = false, Message = ex.Message };
            }
        }

        [LogAspect]
        public CameraHandlerResult StopLiveView()
        {
            try
            {
                if (MainCamera != null) MainCamera.StopLiveView();
                return new CameraHandlerResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult { Success = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// Success only means the shutter command was issued without an exception; it does not mean
        /// an image has arrived.
        /// </summary>
        [LogAspect]
        public CameraHandlerResult TakePhoto()
        {
            try
            {
                if (MainCamera != null) MainCamera.TakePhotoShutter();
                return new CameraHandlerResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult { Success = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// Reading the whole file into memory first keeps the Bitmap from holding the file open, so
        /// it can be saved back to the same path. Only landscape images are turned 90° clockwise;
        /// for example, 6000×4000 becomes 4000×6000. Square and portrait images are re-saved
        /// unrotated.
        /// </summary>
        public static void RotateImageIfNeeded(string filePath)
        {
            using (var bitmap = new System.Drawing.Bitmap(new System.IO.MemoryStream(System.IO.File.ReadAllBytes(filePath))))
            {
                if (bitmap.Width > bitmap.Height)
                {
                    bitmap.RotateFlip(System.Drawing.RotateFlipType.Rotate90FlipNone);
                }

                using (var rotatedBitmap = (System.Drawing.Bitmap)bitmap.Clone())
                {
                    rotatedBitmap.Save(filePath);
                }
            }
        }
    }
    /// <summary>
    /// Shared result type for both camera handlers. Message is empty on plain success, or holds an
    /// error or status text. Data is a free slot for payloads.
    /// </summary>
    public class CameraHandlerResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
    }
}
