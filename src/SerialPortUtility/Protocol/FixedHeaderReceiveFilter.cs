/*
 * Cuts a byte stream into frames that start with 0x40, followed by two bytes giving the length of
 * the rest of the frame. Analysis joins any bytes held from the previous call with the new input
 * and passes them to SplitPackets. SplitPackets returns each whole frame, header included, and
 * keeps an unfinished frame from its 0x40 onward in _Buffer for the next call. Bytes before a 0x40
 * are dropped.
 */
using System;
using System.Collections.Generic;
using PritaLia.Common;

namespace PritaLia.SerialPortUtility.Protocol
{
    /// <summary>
    /// 固定包头接收筛选器
    /// </summary>
    public class FixedHeaderReceiveFilter:IReceiveFilter<byte[]>
    {
        //固定包头长度
        private static readonly int FixedHeaderLength = 3;
        
        //报文最大长度
        public int MaxPackageLength = 1024;
        
        /// <summary>
        /// Either null or an unfinished frame starting at its 0x40.
        /// </summary>
        byte[] _Buffer = null;

        //通过拆验字节
        private static readonly byte[] BeginMark = new byte[] { 0x40 };

        /// <summary>
        /// 分析数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override List<byte[]> Analysis(byte[] data)
        {
            lock(this)
            {
                try
                {
                    if (data == null)
                    {
                        // Null input returns null and keeps any held bytes.
                        return null;
                    }
                    byte[] sData = null;
                    if(_Buffer==null)
                    {
                        sData = data;
                    }
                    else
                    {
                        sData = new byte[_Buffer.Length + data.Length];

                        Array.Copy(_Buffer, 0, sData, 0, _Buffer.Length);
                        Array.Copy(data, 0, sData, _Buffer.Length, data.Length);
                    }

                    // Cleared before parsing. SplitPackets sets it again only when a frame is
                    // incomplete.
                    _Buffer = null;

                    List<byte[]> datas = new List<byte[]>();
                    SplitPackets(sData, ref datas);

                    return datas;

                }
                catch (Exception ex)
                {
                    
                }
                return null;
            }
        }

        /// <summary>
        /// 分包方法
        /// </summary>
        /// <param name="data"></param>
        /// <param name="refData"></param>
        private void SplitPackets(byte[] data,ref List<byte[]> refData)
        {
            try
            {
                int startIndex = BytesUtil.IndexOf(data,BeginMark,0,data.Length);

                // With no 0x40 anywhere, every byte is dropped and nothing is held.
                if (startIndex == -1) { return; }
                if (startIndex + FixedHeaderLength > data.Length)
                {
                    _Buffer = BytesUtil.CloneRange(data, startIndex, data.Length - startIndex);
                    return;
                }

                // The two bytes after 0x40 are read big-endian: 0x01 0x0A become "01-0A", then
                // "010A", then 266 in base 16.
                int packageLength = Convert.ToInt32(BitConverter.ToString(data, startIndex + BeginMark.Length, FixedHeaderLength - BeginMark.Length).Replace("-", ""), 16);

                // An oversize header is not a frame: parsing resumes after its 0x40.
                if (FixedHeaderLength + packageLength>MaxPackageLength)
                {
                    // MaxPackageLength bounds the whole frame, header included, so with 1024 any
                    // length field above 1021 is rejected.
                    _Buffer = null;
                    SplitPackets(BytesUtil.CloneRange(data, startIndex + BeginMark.Length, data.Length - startIndex - BeginMark.Length), ref refData);
                    return;
                }

                // Example: 40 00 02 AA gives 0 + 3 + 2 = 5 > 4 bytes, so these bytes are held
                // until the rest arrives.
                if (startIndex + FixedHeaderLength + packageLength > data.Length)
                {
                    _Buffer = BytesUtil.CloneRange(data, startIndex, data.Length - startIndex);
                    return;
                }
                byte[] rs = BytesUtil.CloneRange(data, startIndex,  FixedHeaderLength + packageLength );
                refData.Add(rs);

                startIndex = startIndex + FixedHeaderLength + packageLength;
                if (startIndex < data.Length)
                {
                    // Example: 40 00 02 AA BB 40 00 yields the frame 40 00 02 AA BB, and the
                    // recursive call holds 40 00 as an unfinished header.
                    SplitPackets(BytesUtil.CloneRange(data, startIndex, data.Length - startIndex), ref refData);
                }

            }
            catch (Exception ex)
            {
                // A failure drops any held bytes; frames already added stay in the result.
                _Buffer = null;
            }
        }

        /// <summary>
        /// 清空
        /// </summary>
        public void Clear()
        {
            _Buffer = null;
        }

    }
}
