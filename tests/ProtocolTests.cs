/*
 * Tests the serial protocol layer without AppServer: SerialPortHelper sending commands to the stub
 * and matching replies by command name, the static data-line splitter, and the two receive filters
 * that rebuild whole lines or frames across calls. It also covers the hex conversions and the file
 * logger. ReadLog is shared with ConnectTests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PritaLia.Common;
using PritaLia.SerialPortUtility;
using PritaLia.SerialPortUtility.Protocol;
using PritaLia.Stubs;
using Xunit;

namespace PritaLia.Tests
{
    public class ProtocolTests
    {
        [Fact]
        public void CommandStatusPassesOnlyItsOwnCommandsOkReply()
        {
            using (TagDevice device = new TagDevice("TAG08_V1_EU868_A", "V1.0", "861234567890123"))
            {
                SerialPortHelper helper = new SerialPortHelper(device.PortName, 115200);
                Assert.True(helper.Start());
                string[] status;
                Dictionary<string, string> param;
                string[] lines;

                string reply = helper.ExecutCMD("SystemInfo", "#SystemInfo", true);
                // GetCMDStatus passes only an OK reply for the name it is given; an OK for another
                // command and an ERROR for this one both fail.
                Assert.True(helper.GetCMDStatus("SystemInfo", reply, out status, out param));
                Assert.Equal("TAG08_V1_EU868_A", param["Type"]);
                Assert.Equal("861234567890123", param["IMEI"]);
                Assert.False(helper.GetCMDStatus("SystemInfo", "@DS,OK#", out status, out param));
                Assert.False(helper.GetCMDStatus("SystemInfo", "@SystemInfo,ERROR#", out status, out param));

                reply = helper.ExecutCMD("CMD", "#D502", true);
                // This overload gives the reply's lines instead of key/value pairs, and the #D502
                // reply holds one line.
                Assert.True(helper.GetCMDStatus("CMD", reply, out status, out lines));
                // The lines are split on Environment.NewLine's characters, so on Linux the CR stays.
                Assert.Equal("Per: 60", Assert.Single(lines).TrimEnd('\r'));
                Assert.False(helper.GetCMDStatus("CMD", "@CMD,D502,ERROR#", out status, out lines));

                // The text of a command that timed out does not lead the next reply.
                helper.TimeOut = 1000;
                // #D502 is answered under the CMD name, as shown above, so waiting for a Debug
                // reply can only time out and return null.
                Assert.Null(helper.ExecutCMD("Debug", "#D502", true));
                reply = helper.ExecutCMD("SystemInfo", "#SystemInfo", true);
                Assert.True(helper.GetCMDStatus("SystemInfo", reply, out status, out param));
                helper.Dispose();
            }
        }

        [Fact]
        public void DataLinesLeaveOutStatusAndBlankLines()
        {
            // Lines starting with * or @ and lines of only whitespace are dropped; when none is
            // left the result is null, not an empty array.
            Assert.Equal(new[] { "a_1", "b_2" }, SerialPortHelper.GetDataLine("a_1\n*02,60#\n \n@DP,OK#\nb_2"));
            Assert.Null(SerialPortHelper.GetDataLine("\n@DP,OK#\n"));
        }

        [Fact]
        public void CommandLinesWaitForTheirLineEnd()
        {
            CommandLineReceiveFilter filter = new CommandLineReceiveFilter();
            // The unfinished B is kept inside the filter and joined with the next call's C.
            Assert.Equal(new[] { "A\r\n" }, filter.Analysis("A\r\nB"));
            Assert.Equal(new[] { "BC\r\n", "D\r\n" }, filter.Analysis("C\r\nD\r\n"));
        }

        [Fact]
        public void FixedHeaderFramesComeOutWhole()
        {
            FixedHeaderReceiveFilter filter = new FixedHeaderReceiveFilter();
            // Bytes before 0x40 are dropped and a frame is held until complete. As the two frames
            // show, the two bytes after 0x40 count the bytes that follow: 0x0003 then three,
            // 0x0001 then one.
            Assert.Empty(filter.Analysis(new byte[] { 0x11, 0x22, 0x40, 0x00, 0x03, 0x01 }));
            List<byte[]> frames = filter.Analysis(new byte[] { 0x02, 0x03, 0x40, 0x00 });
            Assert.Equal(new[] { new byte[] { 0x40, 0x00, 0x03, 0x01, 0x02, 0x03 } }, frames);
            Assert.Equal(new[] { new byte[] { 0x40, 0x00, 0x01, 0x09 } }, filter.Analysis(new byte[] { 0x01, 0x09 }));

            // A header past MaxPackageLength is skipped.
            Assert.Empty(filter.Analysis(new byte[] { 0x40, 0x04, 0x00, 0x01 }));
            Assert.Empty(filter.Analysis(new byte[] { 0x02 }));
        }

        [Fact]
        public void HexTextConvertsBothWays()
        {
            Assert.Equal(new byte[] { 0x0A, 0xFF }, "0a FF".FromHexString());
            Assert.Equal("0AFF", new byte[] { 0x0A, 0xFF }.ToHexString());
            // A non-hex digit and an odd number of digits both give null, while a space between
            // pairs and lower case are accepted.
            Assert.Null("0G".FromHexString());
            Assert.Null("ABC".FromHexString());
        }

        [Fact]
        public void LoggedLinesReachTheLogFile()
        {
            string marker = Guid.NewGuid().ToString();
            // A fresh Guid makes the line unique, so an entry written by another test cannot
            // satisfy the check.
            new LogUtil(typeof(ProtocolTests)).Info("LogTest", marker);
            Assert.Contains("LogTest => " + marker, ReadLog());
        }

        public static string ReadLog()
        {
            string path = Path.Combine(AppContext.BaseDirectory, "Logs", "debug.log");
            // FileShare.ReadWrite lets the file be opened while the logger still holds it open for
            // writing.
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
