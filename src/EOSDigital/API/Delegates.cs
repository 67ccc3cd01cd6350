/*
 * Callback signatures for EOSDigital API events: camera added, camera updates, downloads, general
 * exceptions and live-view frames delivered as streams.
 */
namespace EOSDigital.API
{
    using System;
    using System.IO;

    public delegate void CameraAddedHandler(CanonAPI sender);

    public delegate void CameraUpdateHandler(Camera sender);

    public delegate void DownloadHandler(Camera sender, DownloadInfo Info);

    public delegate void GeneralExceptionHandler(object sender, Exception ex);

    public delegate void LiveViewUpdate(Camera sender, Stream img);
}
