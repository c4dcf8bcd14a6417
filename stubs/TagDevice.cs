// Stand-in for a TAG sensor device, which is not rebuilt here. It opens a pseudo-terminal (libc's
// openpty, Linux) and answers DeviceService's serial protocol on it from the state that its
// constructor and the commands give it, so that the program's device jobs run over a real serial
// port. After "#DU" it acts as the boot loader and takes the image by YMODEM.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace PritaLia.Stubs
{
    public class TagDevice : IDisposable
    {
        #region libc
        [StructLayout(LayoutKind.Sequential)]
        private struct PollFd
        {
            public int fd;
            public short events;
            public short revents;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termp, IntPtr winp);
        [DllImport("libc")]
        private static extern int ttyname_r(int fd, byte[] buf, IntPtr buflen);
        [DllImport("libc")]
        private static extern int tcgetattr(int fd, byte[] termios);
        [DllImport("libc")]
        private static extern void cfmakeraw(byte[] termios);
        [DllImport("libc")]
        private static extern int tcsetattr(int fd, int action, byte[] termios);
        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr read(int fd, byte[] buf, IntPtr count);
        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr write(int fd, byte[] buf, IntPtr count);
        [DllImport("libc")]
        private static extern int poll(ref PollFd fds, UIntPtr nfds, int timeout);
        [DllImport("libc")]
        private static extern int close(int fd);
        #endregion

        private const byte SOH = 0x01;
        private const byte STX = 0x02;
        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;

        private readonly int _master;
        private readonly int _slave;
        private readonly Thread _thread;
        private readonly Timer _timer;
        private volatile bool _disposed;

        private readonly string _type;
        private readonly string _version;
        private readonly string _model;
        private readonly string _band;
        private readonly List<string> _records;
        private readonly StringBuilder _text = new StringBuilder();

        /// <summary>
        /// The reply keys of each #D5nn, in order; the values in _values stand at the same places.
        /// </summary>
        private readonly Dictionary<string, string[]> _keys = new Dictionary<string, string[]>();
        private Dictionary<string, string[]> _values;
        private Dictionary<string, string[]> _saved;

        // Boot loader state.
        private bool _boot;
        private bool _started;
        private bool _eot;
        private bool _ended;
        private int _block;
        private int _size;
        private List<byte> _frame = new List<byte>();
        private MemoryStream _image;

        // Clock fields of the last *04 or *06.
        private string _clock;

        /// <summary>
        /// The slave end, for AppServer.PortName.
        /// </summary>
        public string PortName { get; private set; }

        public string IMEI { get; set; }

        public bool IsDebugging { get; private set; }

        /// <summary>
        /// A *nn code that it answers with ERROR, as a device does with a value it does not take.
        /// </summary>
        public string Refuse { get; set; }

        /// <summary>
        /// The last image received by the boot loader, cut to the size its block 0 gave.
        /// </summary>
        public byte[] Firmware { get; private set; }

        /// <param name="type">The Type that #SystemInfo reports, such as "TAG08B_V1_EU868_A".</param>
        /// <param name="records">The record lines its flash holds.</param>
        public TagDevice(string type, string version, string imei, params string[] records)
        {
            _type = type;
            _version = version;
            IMEI = imei;
            _records = new List<string>(records);
            string[] parts = type.Split('_');
            _model = parts[0].ToUpper();
            _band = parts.Length > 2 ? parts[2].ToUpper() : "";
            IsDebugging = true;

            _keys["00"] = new[] { "ID" };
            _keys["02"] = new[] { "Per" };
            if (_model == "TAG11" || _model == "DTU01")
            {
                _keys["03"] = new[] { "Mode", "HighAI", "LowAI", "HighMA", "LowMA", "Per" };
                _keys["42"] = new[] { "Mode", "AI Cal", "MA Cal" };
            }
            else
            {
                _keys["03"] = _model == "TAG08B" ? new[] { "Mode", "TempH", "TempL", "RhH", "RhL", "Per" }
                    : new[] { "Mode", "TempH", "TempL", "Per" };
                _keys["42"] = new[] { "Mode", "TempCal", "RhCal" };
            }
            _keys["05"] = _band == "EU868" ? new[] { "freq1", "freq2", "freq3", "RX2freq" } : new[] { "Channel", "freq2" };
            _keys["11"] = new[] { "Val" };
            _keys["12"] = new[] { "Val" };
            _keys["36"] = new[] { "Val" };
            _keys["50"] = new[] { "channel1", "channel2" };
            FactorySettings();

            byte[] raw = new byte[256];
            if (openpty(out _master, out _slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
            {
                throw new IOException("openpty failed: " + Marshal.GetLastWin32Error());
            }
            tcgetattr(_slave, raw);
            cfmakeraw(raw);
            tcsetattr(_slave, 0, raw);
            byte[] name = new byte[256];
            ttyname_r(_slave, name, (IntPtr)name.Length);
            PortName = Encoding.ASCII.GetString(name, 0, Array.IndexOf(name, (byte)0));

            _thread = new Thread(ReadLoop) { IsBackground = true };
            _thread.Start();
            _timer = new Timer(state => SendC(), null, 1000, 1000);
        }

        private void FactorySettings()
        {
            bool analog = _keys["42"][1] == "AI Cal";
            _values = new Dictionary<string, string[]>();
            _values["02"] = new[] { "60" };
            _values["03"] = analog ? new[] { "00", "10", "0", "20", "4", "60" }
                : _keys["03"].Length == 6 ? new[] { "00", "50", "-10", "90", "20", "60" }
                : new[] { "00", "50", "-10", "60" };
            _values["05"] = _band == "EU868" ? new[] { "868100000", "868300000", "868500000", "869525000" }
                : _band == "US915" ? new[] { "8 9 10 11 12 13 14 15", "923300000" }
                : new[] { "0 1 2 3 4 5 6 7", "505300000" };
            _values["11"] = new[] { "0000000000000000" };
            _values["12"] = new[] { "00000000000000000000000000000000" };
            _values["36"] = new[] { "0" };
            _values["42"] = analog ? new[] { "00", "0", "0" } : new[] { "00", "0C", "0%" };
            _values["50"] = new[] { "00", "00" };
            _saved = Copy(_values);
        }

        private static Dictionary<string, string[]> Copy(Dictionary<string, string[]> values)
        {
            return values.ToDictionary(v => v.Key, v => (string[])v.Value.Clone());
        }

        #region Serial line
        private void ReadLoop()
        {
            byte[] buffer = new byte[4096];
            while (!_disposed)
            {
                PollFd pollFd = new PollFd { fd = _master, events = 1 };
                if (poll(ref pollFd, (UIntPtr)1, 100) <= 0 || (pollFd.revents & 1) == 0)
                {
                    continue;
                }
                int count = (int)read(_master, buffer, (IntPtr)buffer.Length);
                if (count <= 0)
                {
                    Thread.Sleep(50);
                    continue;
                }
                lock (this)
                {
                    Receive(buffer.Take(count).ToArray());
                }
            }
        }

        private void Write(byte[] bytes)
        {
            int offset = 0;
            while (offset < bytes.Length && !_disposed)
            {
                byte[] rest = bytes.Skip(offset).ToArray();
                int count = (int)write(_master, rest, (IntPtr)rest.Length);
                if (count <= 0)
                {
                    Thread.Sleep(10);
                    continue;
                }
                offset += count;
            }
        }

        private void Write(string text)
        {
            Write(Encoding.ASCII.GetBytes(text));
        }

        private void Receive(byte[] bytes)
        {
            if (_boot)
            {
                _frame.AddRange(bytes);
                Boot();
                return;
            }
            // Commands end with "\n"; it never echoes.
            _text.Append(Encoding.ASCII.GetString(bytes));
            string text = _text.ToString();
            int end;
            while ((end = text.IndexOf('\n')) >= 0 && !_boot)
            {
                string line = text.Substring(0, end).Trim();
                text = text.Substring(end + 1);
                if (line.Length > 0)
                {
                    Command(line);
                }
            }
            _text.Clear();
            if (!_boot)
            {
                _text.Append(text);
            }
        }

        /// <summary>
        /// The "Key: value" lines first, then the status line in a write of its own.
        /// </summary>
        private void Answer(string status, IEnumerable<string> lines)
        {
            string text = string.Concat(lines.Select(l => l + "\r\n"));
            if (text.Length > 0)
            {
                Write(text);
            }
            Write("@" + status + "#\r\n");
        }
        #endregion

        #region Commands
        private void Command(string cmd)
        {
            string[] none = new string[0];
            if (cmd == "#SystemInfo")
            {
                Answer("SystemInfo,OK", new[] { "Type: " + _type, "Ver: " + _version, "IMEI: " + IMEI,
                    "Debugging: " + (IsDebugging ? "Enable" : "Disable") });
            }
            else if (cmd == "#Debug" || cmd == "#Debug,Exit")
            {
                IsDebugging = cmd == "#Debug";
                Answer("Debug,OK", none);
            }
            else if (cmd == "#Configuration" || cmd == "#Configuration,Exit")
            {
                Answer("Configuration,OK", none);
            }
            else if (cmd.StartsWith("#D5") && cmd.Length == 5 && (_values.ContainsKey(cmd.Substring(3)) || cmd == "#D500"))
            {
                string code = cmd.Substring(3);
                string[] values = code == "00" ? new[] { Group(IMEI) } : _values[code];
                Answer("CMD," + cmd.Substring(1) + ",OK", _keys[code].Select((k, i) => k + ": " + values[i]));
            }
            else if (cmd.StartsWith("*") && cmd.EndsWith("#") && cmd.Length > 3 && Store(cmd.Substring(1, 2), cmd.Substring(4, Math.Max(0, cmd.Length - 5)).Split(',')))
            {
                Answer("CMD," + cmd.Substring(1, 2) + ",OK", none);
            }
            else if (cmd == "#DS")
            {
                _saved = Copy(_values);
                Answer("DS,OK", none);
            }
            else if (cmd == "#DP")
            {
                Answer("DP,OK", _records);
            }
            else if (cmd == "#DA")
            {
                _records.Clear();
                Answer("DA,OK", none);
            }
            else if (cmd == "#DO")
            {
                FactorySettings();
                Answer("DO,OK", none);
            }
            else if (cmd == "#DR")
            {
                Answer("DR,OK", none);
                Restart();
            }
            else if (cmd == "#DU")
            {
                _boot = true;
                _started = false;
                _eot = false;
                _ended = false;
                _block = 0;
                _frame.Clear();
            }
            else
            {
                string key = cmd.StartsWith("*") ? "CMD," + cmd.Substring(1).Split(',')[0] : cmd.TrimStart('#').Split(',')[0];
                Answer(key + ",ERROR", none);
            }
        }

        /// <summary>
        /// Stores the fields of a *nn command; false when the code or the field count is wrong.
        /// </summary>
        private bool Store(string code, string[] fields)
        {
            if (code == Refuse)
            {
                return false;
            }
            if (code == "04" || code == "06")
            {
                if (fields.Length != 6)
                {
                    return false;
                }
                _clock = string.Join(",", fields);
                return true;
            }
            if (!_values.ContainsKey(code))
            {
                return false;
            }
            string[] values;
            if (code == "05" && _band != "EU868")
            {
                if (fields.Length != 9)
                {
                    return false;
                }
                values = new[] { string.Join(" ", fields.Take(8)), fields[8] };
            }
            else if (code == "50")
            {
                values = new[] { fields[0].PadLeft(2, '0'), _values["50"][1] };
            }
            else
            {
                if (fields.Length != _keys[code].Length)
                {
                    return false;
                }
                values = (string[])fields.Clone();
                if (code == "03" || code == "42")
                {
                    values[0] = fields[0].PadLeft(2, '0');
                }
                if (code == "42" && _keys["42"][1] == "TempCal")
                {
                    values[1] = fields[1] + "C";
                    values[2] = fields[2] + "%";
                }
            }
            _values[code] = values;
            return true;
        }

        /// <summary>
        /// The IMEI in groups of four, as #D500 gives the ID.
        /// </summary>
        private static string Group(string imei)
        {
            StringBuilder id = new StringBuilder();
            for (int i = 0; i < imei.Length; i += 4)
            {
                id.Append((i > 0 ? " " : "") + imei.Substring(i, Math.Min(4, imei.Length - i)));
            }
            return id.ToString();
        }

        /// <summary>
        /// Unsaved settings are lost, and it starts in debug mode.
        /// </summary>
        private void Restart()
        {
            _values = Copy(_saved);
            IsDebugging = true;
            _boot = false;
        }
        #endregion

        #region Boot loader
        private void SendC()
        {
            lock (this)
            {
                if (_boot && !_started && !_disposed)
                {
                    Write("C");
                }
            }
        }

        private void Boot()
        {
            while (_frame.Count > 0 && _boot)
            {
                byte first = _frame[0];
                if (first == EOT && _started)
                {
                    _frame.RemoveAt(0);
                    // The first EOT is refused once, as YMODEM receivers do.
                    if (_eot)
                    {
                        _ended = true;
                        Write(new[] { ACK, (byte)'C' });
                    }
                    else
                    {
                        _eot = true;
                        Write(new[] { NAK });
                    }
                    continue;
                }
                if (first != SOH && first != STX)
                {
                    _frame.RemoveAt(0);
                    continue;
                }
                int size = first == SOH ? 128 : 1024;
                if (_frame.Count < size + 5)
                {
                    return;
                }
                byte[] frame = _frame.Take(size + 5).ToArray();
                _frame.RemoveRange(0, size + 5);
                byte[] data = frame.Skip(3).Take(size).ToArray();
                int crc = (frame[size + 3] << 8) | frame[size + 4];
                if (frame[1] != (byte)~frame[2] || crc != Crc(data))
                {
                    Write(new[] { NAK });
                    continue;
                }
                Block(frame[1], data);
            }
        }

        private void Block(byte number, byte[] data)
        {
            if (number == 0 && _ended)
            {
                // The empty block 0 ends the batch: the image is kept and the device restarts.
                Firmware = _image.ToArray().Take(_size).ToArray();
                Write(new[] { ACK });
                Restart();
            }
            else if (number == 0 && !_started)
            {
                string[] info = Encoding.ASCII.GetString(data).Split('\0');
                _size = int.Parse(info[1].Split(' ')[0]);
                _image = new MemoryStream();
                _started = true;
                _block = 1;
                Write(new[] { ACK, (byte)'C' });
            }
            else if (number == (byte)_block && _started && !_eot)
            {
                _image.Write(data, 0, data.Length);
                _block++;
                Write(new[] { ACK });
            }
            else if (number == (byte)(_block - 1))
            {
                // A block sent again after a lost ACK.
                Write(new[] { ACK });
            }
            else
            {
                Write(new[] { NAK });
            }
        }

        /// <summary>
        /// CRC-16 with the polynomial 0x1021 and start value 0, bit by bit.
        /// </summary>
        private static int Crc(byte[] data)
        {
            int crc = 0;
            foreach (byte b in data)
            {
                crc ^= b << 8;
                for (int i = 0; i < 8; i++)
                {
                    crc = (crc & 0x8000) != 0 ? ((crc << 1) ^ 0x1021) & 0xFFFF : (crc << 1) & 0xFFFF;
                }
            }
            return crc;
        }
        #endregion

        public void Dispose()
        {
            _disposed = true;
            _timer.Dispose();
            _thread.Join(1000);
            close(_master);
            close(_slave);
        }
    }
}
