// Kiosk'un çağıran tarafını yapan kısa örnek: her türden bir taklit cihaz takar, taklit Pavo terminalini başlatır
// ve her işleyicinin işlerini bir kiosk sırasıyla birer kez çalıştırıp sonuçlarını yazar.
using AForge.Video.DirectShow;
using DirectShowLib;
using EOSDigital.API;
using Manager.ArduinoHandlers;
using Manager.CameraHandlers;
using Pavo;
using Solid.Arduino;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using PavoHandler = Manager.PavoHandlers.PavoHandlers;

public static class Program
{
    public static void Main()
    {
        // The stub lookups CanonAPI.GetCameraList, FilterInfoCollection, DsDevice.GetDevicesOfCat
        // and EnhancedSerialConnection.Find all read these static PluggedIn lists, so devices must
        // be added before any handler connects.
        Camera.PluggedIn.Add(new Camera());
        // One capability, 1920x1080 at 30 fps, so the stub capture thread waits 1000 / 30 = 33 ms
        // per frame.
        Webcam.PluggedIn.Add(new Webcam("Logitech BRIO", "brio", new VideoCapabilities(new Size(1920, 1080), 30)));
        ArduinoBoard.PluggedIn.Add(new ArduinoBoard("/dev/ttyUSB0"));
        PavoHandler.SubnetPrefix = "127.0.0.";

        using (var terminal = new PavoTerminal("PAV123456", "FP-9F3A"))
        {
            terminal.Start();

            // .Result blocks until each task ends, so the Pavo jobs run strictly in order; a
            // faulted task throws an AggregateException here.
            var info = PavoHandler.GetDeviceInfoAsync().Result;
            Console.WriteLine($"Pavo GetDeviceInfo: seri {info?.TransactionHandle?.SerialNumber}, hata {info?.HasError}");
            var pairing = PavoHandler.PairDeviceAsync().Result;
            Console.WriteLine($"Pavo Pairing: hata {pairing?.HasError}, sıra {pairing?.TransactionHandle?.TransactionSequence}");
            var payment = PavoHandler.StartPaymentAsync(150, "Foto Menü", false).Result;
            Console.WriteLine($"Pavo StartPayment: ödendi {payment?.Data?.isSuccessful}, hata {payment?.HasError}, mesaj {payment?.Message}");
            var abort = PavoHandler.CancelPaymentAsync().Result;
            Console.WriteLine($"Pavo AbortCurrentPayment: hata {abort?.HasError}, mesaj {abort?.Message}");

            Print("Arduino Search", ArduinoHandler.Search());
            Print("Arduino LoadHex", ArduinoHandler.LoadHex());
            Print("Arduino Send", ArduinoHandler.Send(new List<Tuple<int, int>> { Tuple.Create(3, 255), Tuple.Create(5, 128) }));

            var canon = CanonCameraHandler.Instance;
            Print("Canon Connect", canon.Connect());
            // These texts are keys of the EOSDigital.SDK tables, such as "5.6" in AvValues and
            // "ISO 400" in ISOValues.
            canon.Settings("Av", "5.6", "ISO 400", "Daylight", "0", "Small2Jpeg", "3,0,0,0");
            // Camera.PluggedIn[0] is the camera added at start, so this prints what was stored on
            // it, each entry as [key, value].
            Console.WriteLine("Canon Settings: " + string.Join(", ", Camera.PluggedIn[0].Settings));
            Print("Canon StartLiveView", canon.StartLiveView());
            Print("Canon TakePhoto", canon.TakePhoto());
            Print("Canon StopLiveView", canon.StopLiveView());
            Print("Canon Disconnect", canon.Disconnect());
            var photo = Path.Combine(Path.GetTempPath(), "kiosk-photo.png");
            // This is a blank 1920x1080 PNG for RotateImageIfNeeded to work on; the bitmap is
            // disposed before the file is opened again.
            using (var image = new Bitmap(1920, 1080)) image.Save(photo);
            CanonCameraHandler.RotateImageIfNeeded(photo);
            using (var image = new Bitmap(photo)) Console.WriteLine($"Canon RotateImageIfNeeded: {image.Width}x{image.Height}");

            var webcam = LogitechCameraHandler.Instance;
            var snapshot = new ManualResetEventSlim();
            // The handler is attached before Connect so no snapshot is missed, and it releases the
            // wait on snapshot.
            webcam.OnSnapshot += frame => { Console.WriteLine($"Webcam OnSnapshot: {frame.Width}x{frame.Height}"); snapshot.Set(); };
            webcam.OnFrameReceived += frame => frame.Dispose();
            Print("Webcam Connect", webcam.Connect(0, true));
            webcam.Settings("1", "1", "1", "0", "0", "1", "4000", "128", "128", "128", "128");
            Print("Webcam StartLiveView", webcam.StartLiveView());
            // At 33 ms per stub frame, about six frames arrive in these 200 ms before the photo is
            // taken.
            Thread.Sleep(200);
            Print("Webcam TakePhoto", webcam.TakePhoto());
            // Waits at most 5 seconds; without a snapshot the run carries on after the timeout.
            snapshot.Wait(5000);
            Print("Webcam StopLiveView", webcam.StopLiveView());
            Print("Webcam Disconnect", webcam.Disconnect());

            // End of day runs last, before the using block disposes the terminal.
            var eod = PavoHandler.EndOfDayAsync().Result;
            Console.WriteLine($"Pavo PerformEOD: gün sonu {eod?.Data?.gunSonu}, hata {eod?.HasError}");
        }
    }

    private static void Print(string job, CameraHandlerResult result)
    {
        Console.WriteLine($"{job}: Success {result.Success}, Message {result.Message}");
    }

    private static void Print(string job, ArduinoResult result)
    {
        Console.WriteLine($"{job}: Success {result.Success}, Message {result.Message}");
    }
}
