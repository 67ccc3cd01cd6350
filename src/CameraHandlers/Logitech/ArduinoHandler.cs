/*
 * Finds the serial port of an attached Arduino, flashes StandardFirmata onto it, and sets pin
 * outputs over Firmata. Search first tries Solid.Arduino's connection finder up to three times,
 * which fills both _connection and ArduinoPort. If that fails, it falls back to a WMI lookup for a
 * CH340 adapter, which fills only ArduinoPort. LoadHex depends on ArduinoPort, while Send depends
 * on _connection. All three methods return an ArduinoResult instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Reflection;
using ArduinoUploader;
using ArduinoUploader.Hardware;
using global::Manager.LogHandlers;
using Solid.Arduino;
using Solid.Arduino.Firmata;

namespace Manager.ArduinoHandlers
{
    public static class ArduinoHandler
    {
        /// <summary>
        /// Empty until one of the search paths succeeds; LoadHex refuses to run while it is empty.
        /// </summary>
        public static string ArduinoPort { get; set; } = string.Empty;
        /// <summary>
        /// Reassigned on every finder attempt, so a failed attempt leaves it null. It is kept
        /// closed between calls: Search closes it after finding it, and Send opens and closes it
        /// around each batch.
        /// </summary>
        private static ISerialConnection _connection = null;

        [LogAspect]
        public static ArduinoResult Search()
        {
            // A null result and an exception each use up one attempt. For example, null, then an
            // exception, then null exhausts all three attempts and moves on to the WMI fallback.
            int attempt = 0;
            int maxAttempts = 3;

            while (attempt < maxAttempts)
            {
                try
                {
                    _connection = EnhancedSerialConnection.Find();

                    if (_connection != null)
                    {
                        string port = _connection.PortName;
                        ArduinoPort = port;

                        _connection.Close();

                        return new ArduinoResult { Success = true, Message = "", Port = port };
                    }
                    else
                    {
                        attempt++;
                        if (attempt < maxAttempts) continue;
                        break;
                    }
                }
                catch (Exception)
                {
                    attempt++;
                    if (attempt < maxAttempts) continue;
                    break;
                }
            }

            try
            {
                // Lists Plug and Play devices whose display name contains "(COM", meaning they
                // expose a COM port.
                using (var searcher = new ManagementObjectSearcher(
                           "SELECT * FROM Win32_PnPEntity WHERE Name LIKE '%(COM%'"))
                {
                    foreach (var device in searcher.Get())
                    {
                        string name = device["Name"]?.ToString();

                        if (!string.IsNullOrEmpty(name) && name.Contains("CH340"))
                        {
                            // For "USB-SERIAL CH340 (COM5)", LastIndexOf finds the "(" and +1
                            // skips it, giving "COM5)"; Trim then removes the ")", leaving "COM5".
                            string port = name.Substring(name.LastIndexOf("(COM") + 1).Trim('(', ')');
                            ArduinoPort = port;

                            // This path does not set _connection, so Send can still report no
                            // Arduino unless an earlier finder call succeeded.
                            return new ArduinoResult { Success = true, Message = "CH340 cihazı bulundu.", Port = port };
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                return new ArduinoResult { Success = false, Message = "WMI hatası: " + ex.Message, Port = "" };
            }

            return new ArduinoResult { Success = false, Message = "Arduino bulunamadı.", Port = "" };
        }

        /// <summary>
        /// The hex file must sit next to the executing assembly, and the board is treated as an Uno
        /// R3. A successful upload replaces whatever sketch was on the board.
        /// </summary>
        [LogAspect]
        public static ArduinoResult LoadHex()
        {
            try
            {
                if (string.IsNullOrEmpty(ArduinoPort))
                {
                    return new ArduinoResult { Success = false, Message = "Arduino bulunamadı", Port = "" };
                }

                var uploader = new ArduinoSketchUploader(
                    new ArduinoSketchUploaderOptions()
                    {
                        FileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "StandardFirmata.ino.hex"),
                        PortName = ArduinoPort,
                        ArduinoModel = ArduinoModel.UnoR3
                    });

                uploader.UploadSketch();

                return new ArduinoResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new ArduinoResult { Success = false, Message = "Arduino Hex yükleme sırasında bir hata oluştu: " + ex.Message };
            }
        }

        /// <summary>
        /// Each tuple is (pin number, value). Every listed pin is put into PWM output mode first,
        /// and only then are the values written, so all modes are set before any output changes.
        /// The connection is opened and closed on each call.
        /// </summary>
        [LogAspect]
        public static ArduinoResult Send(List<Tuple<int, int>> pins)
        {
            try
            {
                if (_connection == null) return new ArduinoResult { Success = false, Message = "Arduino bulunamadı" };

                _connection.Open();

                using (var session = new ArduinoSession(_connection))
                {
                    foreach (var pin in pins)
                        session.SetDigitalPinMode(pin.Item1, PinMode.PwmOutput);

                    foreach (var pin in pins)
                        session.SetDigitalPin(pin.Item1, pin.Item2);
                }

                _connection.Close();

                return new ArduinoResult { Success = true, Message = "" };
            }
            catch (Exception ex)
            {
                return new ArduinoResult { Success = false, Message = "Arduino Hata: " + ex.Message };
            }
        }
    }
    /// <summary>
    /// Port is filled only by Search; LoadHex and Send leave it null.
    /// </summary>
    public class ArduinoResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public string Port { get; set; }
    }
}
