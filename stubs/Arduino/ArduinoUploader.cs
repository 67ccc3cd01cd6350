// ArduinoUploader kütüphanesinin yerine geçen taklit (NuGet burada sunmuyor): Intel HEX dosyasını okur ve
// görüntüyü seçilen porttaki taklit karta (Solid.Arduino.ArduinoBoard) yazar.
namespace ArduinoUploader
{
    using ArduinoUploader.Hardware;
    using Solid.Arduino;
    using System;
    using System.Globalization;
    using System.IO;

    public class ArduinoSketchUploaderOptions
    {
        public string FileName { get; set; }
        public string PortName { get; set; }
        public ArduinoModel ArduinoModel { get; set; }
    }

    public class ArduinoSketchUploader
    {
        private readonly ArduinoSketchUploaderOptions _options;

        public ArduinoSketchUploader(ArduinoSketchUploaderOptions options)
        {
            _options = options;
        }

        public void UploadSketch()
        {
            var image = ReadIntelHex(File.ReadAllLines(_options.FileName));
            // ArduinoModel is never read: the image goes to the stub board on PortName, while the
            // real uploader picks its bootloader protocol from the model.
            ArduinoBoard.OnPort(_options.PortName).Firmware = image;
        }

        // Veri (00), dosya sonu (01) ve genişletilmiş adres (02, 04) kayıtlarını okur; sağlama toplamını denetler
        private static byte[] ReadIntelHex(string[] lines)
        {
            var image = new MemoryStream();
            int baseAddress = 0;
            foreach (var line in lines)
            {
                if (line.Trim().Length == 0) continue;
                if (line[0] != ':' || line.Length < 11 || line.Length % 2 == 0) throw new FormatException("Geçersiz HEX kaydı: " + line);
                var bytes = new byte[(line.Length - 1) / 2];
                for (int i = 0; i < bytes.Length; i++)
                    bytes[i] = byte.Parse(line.Substring(1 + 2 * i, 2), NumberStyles.HexNumber);

                int sum = 0;
                foreach (var b in bytes) sum += b;
                if (bytes[0] + 5 != bytes.Length || (sum & 0xFF) != 0) throw new FormatException("Geçersiz HEX kaydı: " + line);

                int address = (bytes[1] << 8) | bytes[2];
                switch (bytes[3])
                {
                    case 0x00:
                        image.Position = baseAddress + address;
                        image.Write(bytes, 4, bytes[0]);
                        break;
                    case 0x01:
                        return image.ToArray();
                    case 0x02:
                        baseAddress = ((bytes[4] << 8) | bytes[5]) << 4;
                        break;
                    case 0x04:
                        baseAddress = ((bytes[4] << 8) | bytes[5]) << 16;
                        break;
                }
            }
            throw new FormatException("HEX dosyası sonu kaydı yok");
        }
    }
}

namespace ArduinoUploader.Hardware
{
    public enum ArduinoModel
    {
        UnoR3
    }
}
