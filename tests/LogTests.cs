/*
 * Calls a decorated Canon handler method and checks that the log file in the logs folder next to
 * the binaries holds its Init, Enter and Exit lines, each with the full method name and the
 * arguments joined by ", ".
 */
using Manager.CameraHandlers;
using System;
using System.IO;
using Xunit;

namespace Manager.Tests
{
    public class LogTests
    {
        [Fact]
        public void DecoratedCallWritesInitEnterExitWithNameAndArguments()
        {
            CanonCameraHandler.Instance.Settings("Av", "5.6", "ISO 400", "Daylight", "+1/3", "Small2Jpeg", "3,2,1,0");

            string log;
            // FileShare.ReadWrite lets the file be read while the logger may still hold it open
            // for writing.
            using (var stream = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs", "Manager.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(stream))
            {
                log = reader.ReadToEnd();
            }
            foreach (var type in new[] { "Init", "Enter", "Exit" })
            {
                Assert.Contains($"] {type}: Manager.CameraHandlers.CanonCameraHandler.Settings | Params: Av, 5.6, ISO 400, Daylight, +1/3, Small2Jpeg, 3,2,1,0", log);
            }
        }
    }
}
