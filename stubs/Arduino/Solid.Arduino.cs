// SolidSoils4Arduino kütüphanesinin ve bir Arduino Uno kartının yerine geçen taklit (NuGet burada sunmuyor, kart bir aygıt).
// Takılı kartlar ArduinoBoard.PluggedIn listesindedir (varsayılan boş); bir test ya da örnek doldurur.
namespace Solid.Arduino
{
    using Solid.Arduino.Firmata;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    // Taklit kart: port adı, yüklü yazılım görüntüsü ve her pinin kipi ile değeri
    public class ArduinoBoard
    {
        public static readonly List<ArduinoBoard> PluggedIn = new List<ArduinoBoard>();

        public ArduinoBoard(string portName)
        {
            PortName = portName;
        }

        public string PortName { get; }
        public byte[] Firmware { get; internal set; }
        public Dictionary<int, PinMode> PinModes { get; } = new Dictionary<int, PinMode>();
        public Dictionary<int, int> PinValues { get; } = new Dictionary<int, int>();

        internal static ArduinoBoard OnPort(string portName)
        {
            var board = PluggedIn.FirstOrDefault(b => b.PortName == portName);
            if (board == null) throw new IOException("Port bulunamadı: " + portName);
            return board;
        }
    }

    public interface ISerialConnection
    {
        string PortName { get; }
        void Open();
        void Close();
    }

    public class EnhancedSerialConnection : ISerialConnection
    {
        private EnhancedSerialConnection(string portName)
        {
            PortName = portName;
        }

        public string PortName { get; }
        internal bool IsOpen { get; private set; }

        public static ISerialConnection Find()
        {
            // Takes the first plugged board without probing it, whereas the library scans serial
            // ports for a board that answers Firmata.
            var board = ArduinoBoard.PluggedIn.FirstOrDefault();
            if (board == null) return null;
            var connection = new EnhancedSerialConnection(board.PortName);
            connection.Open();
            return connection;
        }

        public void Open()
        {
            ArduinoBoard.OnPort(PortName);
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
        }
    }

    public class ArduinoSession : IDisposable
    {
        private readonly EnhancedSerialConnection _connection;

        public ArduinoSession(ISerialConnection connection)
        {
            // Any other ISerialConnection implementation throws InvalidCastException here, while
            // the library accepts any connection.
            _connection = (EnhancedSerialConnection)connection;
        }

        public void SetDigitalPinMode(int pinNumber, PinMode mode)
        {
            Board().PinModes[pinNumber] = mode;
        }

        public void SetDigitalPin(int pinNumber, int level)
        {
            Board().PinValues[pinNumber] = level;
        }

        public void Dispose()
        {
        }

        private ArduinoBoard Board()
        {
            if (!_connection.IsOpen) throw new InvalidOperationException("Bağlantı açık değil");
            return ArduinoBoard.OnPort(_connection.PortName);
        }
    }
}

namespace Solid.Arduino.Firmata
{
    // Firmata pin kipleri
    public enum PinMode
    {
        PwmOutput = 3
    }
}
