/*
 * Turns AppServer's event-based calls into blocking helpers for the tests. Each helper subscribes
 * a handler that completes a TaskCompletionSource, starts the call, then waits with a time limit.
 * If no event comes, an assertion fails the test. Connect, Read and Save remove their handler
 * afterwards; Call cannot, since it only gets a subscribe action.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PritaLia.Model;
using PritaLia.Stubs;
using Xunit;

namespace PritaLia.Tests
{
    /// <summary>
    /// Drives AppServer through its events as MainWindow does, with a time limit on every wait.
    /// </summary>
    public static class Drive
    {
        static Drive()
        {
            // Parallel classes each keep several pool threads busy in the serial helper's loops.
            ThreadPool.SetMinThreads(64, 64);
        }

        public static T Wait<T>(TaskCompletionSource<T> source, int seconds = 90)
        {
            // A timed-out wait returns false and fails the assertion, so Result is only read on a
            // completed task and never blocks.
            Assert.True(source.Task.Wait(TimeSpan.FromSeconds(seconds)), "no event within " + seconds + " s");
            return source.Task.Result;
        }

        public static void Until(Func<bool> condition, int seconds = 30)
        {
            DateTime start = DateTime.Now;
            while (!condition())
            {
                Assert.True((DateTime.Now - start).TotalSeconds < seconds, "condition not met within " + seconds + " s");
                // The elapsed time is checked after each failed condition and before each 100 ms
                // sleep, so a 30 s limit fails on the first check at or after 30 s.
                Thread.Sleep(100);
            }
        }

        public static Device Connect(AppServer server)
        {
            var connected = new TaskCompletionSource<Device>();
            // TrySetResult, not SetResult, so a second event reaching the same handler is ignored
            // instead of throwing.
            Action<Device> handler = (device) => connected.TrySetResult(device);
            server.OnConnected += handler;
            // The handler is attached before Start so that an event raised during start-up is not
            // missed.
            server.Start();
            Device result = Wait(connected, 60);
            server.OnConnected -= handler;
            return result;
        }

        public static AppServer Connect(TagDevice device)
        {
            AppServer server = new AppServer { PortName = device.PortName };
            Assert.NotNull(Connect(server));
            return server;
        }

        public static ErrorCode Read(AppServer server, out DeviceConfig config)
        {
            var done = new TaskCompletionSource<Tuple<ErrorCode, DeviceConfig>>();
            Action<ErrorCode, DeviceConfig> handler = (code, value) => done.TrySetResult(Tuple.Create(code, value));
            server.OnGetDeviceConfig += handler;
            server.GetDeviceConfig();
            var result = Wait(done);
            server.OnGetDeviceConfig -= handler;
            config = result.Item2;
            return result.Item1;
        }

        public static ErrorCode Save(AppServer server, DeviceConfig config)
        {
            var done = new TaskCompletionSource<ErrorCode>();
            Action<ErrorCode> handler = (code) => done.TrySetResult(code);
            server.OnSetDeviceConfig += handler;
            server.SetDeviceConfig(config);
            ErrorCode result = Wait(done);
            server.OnSetDeviceConfig -= handler;
            return result;
        }

        public static Tuple<bool, T> Call<T>(Action<Action<bool, T>> subscribe, Action start)
        {
            var done = new TaskCompletionSource<Tuple<bool, T>>();
            // The handler stays subscribed after the call. When the same event is used again, as
            // with OnGetData in DataTests, the old handler's TrySetResult on its finished source
            // does nothing.
            subscribe((isOK, value) => done.TrySetResult(Tuple.Create(isOK, value)));
            start();
            return Wait(done);
        }

        public static bool Call(Action<Action<bool>> subscribe, Action start)
        {
            var done = new TaskCompletionSource<bool>();
            subscribe((isOK) => done.TrySetResult(isOK));
            start();
            return Wait(done);
        }
    }
}
