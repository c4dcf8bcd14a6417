/*
 * Runs a firmware update against the TagDevice stub and checks the statuses, the progress steps
 * and the bytes the stub ends up holding. Update starts the update with SetDfu and answers status
 * 1 with Dfu(path). Event handlers fill the result lists, and the first status other than 1
 * completes a TaskCompletionSource that the test waits on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PritaLia.Stubs;
using Xunit;

namespace PritaLia.Tests
{
    public class DfuTests
    {
        /// <summary>
        /// As MainWindow: SetDfu, then Dfu(path) on OnSetDfu(1), until OnSetDfu 0 or 2.
        /// </summary>
        private static List<int> Update(AppServer server, string path, List<int> progress)
        {
            List<int> statuses = new List<int>();
            var done = new TaskCompletionSource<bool>();
            server.OnSetDfuProgress += (value) => progress.Add(value);
            // Any status other than 1 completes the wait, so the returned list shows which final
            // status came: 1 then 2 for a good image, 1 then 0 for a missing file.
            server.OnSetDfu += (status) =>
            {
                statuses.Add(status);
                if (status == 1)
                {
                    server.Dfu(path);
                }
                else
                {
                    done.TrySetResult(true);
                }
            };
            server.SetDfu();
            Drive.Wait(done, 120);
            server.Dispose();
            return statuses;
        }

        [Fact]
        public void ImageGoesToTheDeviceByYmodem()
        {
            byte[] image = new byte[5000];
            // A fixed seed gives the same 5000 bytes on each run, and the test expects five
            // progress reports, 20 to 100 in steps of 20.
            new Random(7).NextBytes(image);
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
            File.WriteAllBytes(path, image);
            using (TagDevice device = new TagDevice("TAG08_V1_EU868_A", "V1.0", "861234567890123"))
            {
                AppServer server = Drive.Connect(device);
                List<int> progress = new List<int>();
                Assert.Equal(new[] { 1, 2 }, Update(server, path, progress));
                Assert.Equal(new[] { 20, 40, 60, 80, 100 }, progress);
                Assert.Equal(image, device.Firmware);
                Assert.True(device.IsDebugging);
            }
            File.Delete(path);
        }

        [Fact]
        public void MissingImageFailsTheUpdate()
        {
            using (TagDevice device = new TagDevice("TAG08_V1_EU868_A", "V1.0", "861234567890123"))
            {
                AppServer server = Drive.Connect(device);
                Assert.Equal(new[] { 1, 0 }, Update(server, "/no/such/image.bin", new List<int>()));
                Assert.Null(device.Firmware);
            }
        }
    }
}
