/*
 * Tests drive ArduinoHandler against the ArduinoBoard imitation, whose static PluggedIn list
 * stands for the boards attached to the machine. Search stores the port it finds in the static
 * ArduinoHandler.ArduinoPort. Send and LoadHex act on the board at that port and fail with
 * "Arduino bulunamadı" while the port is empty.
 */
using Manager.ArduinoHandlers;
using Solid.Arduino;
using Solid.Arduino.Firmata;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace Manager.Tests
{
    public class ArduinoTests
    {
        public ArduinoTests()
        {
            // xUnit builds a new instance for each test, so this reset runs before every test;
            // without it a board or port left by an earlier test would let Search, Send or LoadHex
            // succeed.
            ArduinoBoard.PluggedIn.Clear();
            ArduinoHandler.ArduinoPort = string.Empty;
        }

        [Fact]
        public void SearchFindsTheBoardAndSendSetsItsPins()
        {
            var board = new ArduinoBoard("/dev/ttyUSB0");
            ArduinoBoard.PluggedIn.Add(board);

            var result = ArduinoHandler.Search();
            Assert.True(result.Success);
            Assert.Equal("/dev/ttyUSB0", result.Port);
            Assert.Equal("/dev/ttyUSB0", ArduinoHandler.ArduinoPort);

            // Each tuple is (pin, value): pin 3 gets 128 and pin 5 gets 255, and both pins are put
            // in PWM output mode.
            Assert.True(ArduinoHandler.Send(new List<Tuple<int, int>> { Tuple.Create(3, 128), Tuple.Create(5, 255) }).Success);
            Assert.Equal(PinMode.PwmOutput, board.PinModes[3]);
            Assert.Equal(PinMode.PwmOutput, board.PinModes[5]);
            Assert.Equal(128, board.PinValues[3]);
            Assert.Equal(255, board.PinValues[5]);
        }

        [Fact]
        public void SearchWithoutBoardFallsBackToWmiAndSendFails()
        {
            // With no board in the list, Search falls through to a WMI query, and that query's
            // failure text comes back in Message.
            var result = ArduinoHandler.Search();
            Assert.False(result.Success);
            Assert.StartsWith("WMI hatası: ", result.Message);

            var send = ArduinoHandler.Send(new List<Tuple<int, int>> { Tuple.Create(3, 128) });
            Assert.False(send.Success);
            Assert.Equal("Arduino bulunamadı", send.Message);
        }

        [Fact]
        public void LoadHexWritesFirmataToTheBoardOnThePort()
        {
            Assert.Equal("Arduino bulunamadı", ArduinoHandler.LoadHex().Message);

            var board = new ArduinoBoard("COM3");
            ArduinoBoard.PluggedIn.Add(board);
            ArduinoHandler.ArduinoPort = "COM3";
            Assert.True(ArduinoHandler.LoadHex().Success);
            // Only the first four bytes of the written image are compared with a fixed start, plus
            // a length check, rather than the whole firmware.
            Assert.Equal(new byte[] { 0x0C, 0x94, 0x74, 0x00 }, new ArraySegment<byte>(board.Firmware, 0, 4));
            Assert.True(board.Firmware.Length > 10000);

            var hex = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "StandardFirmata.ino.hex");
            // Renaming the bundled hex file makes LoadHex fail to read it; the finally block moves
            // it back so later tests still find it.
            File.Move(hex, hex + ".bak");
            try
            {
                Assert.StartsWith("Arduino Hex yükleme sırasında bir hata oluştu: ", ArduinoHandler.LoadHex().Message);
            }
            finally
            {
                File.Move(hex + ".bak", hex);
            }
        }
    }
}
