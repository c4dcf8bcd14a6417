/*
 * Splits a character stream into lines that end in "\r\n", keeping each terminator on its line.
 * Text after the last terminator is held in _Buffer and put in front of the next Analysis call's
 * input, so a line, or a "\r\n" itself, can arrive across several calls.
 */
using System;
using System.Collections.Generic;
using System.Text;
using PritaLia.Common;

namespace PritaLia.SerialPortUtility.Protocol
{
    /// <summary>
    /// 命令行接收筛选器
    /// </summary>
    public class CommandLineReceiveFilter : IReceiveFilter<string>
    {
        /// <summary>
        /// Holds only the unterminated tail left by the previous call; Analysis empties it before
        /// splitting again.
        /// </summary>
        StringBuilder _Buffer = new StringBuilder();


        /// <summary>
        /// 分析数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public override List<string> Analysis(string data)
        {
            lock(this)
            {
                try
                {
                    if (string.IsNullOrEmpty(data))
                    {
                        // Null or empty input leaves _Buffer as it is for the next call.
                        return null;
                    }
                    string sData = _Buffer.ToString() + data;

                    _Buffer.Clear();

                    List<string> datas = new List<string>();

                    // With "AB" held and data "C\r\nDE", sData is "ABC\r\nDE": the list gets
                    // "ABC\r\n" and "DE" goes back into _Buffer. Input with no terminator at all
                    // gives an empty list, not null.
                    SplitPackets(sData,ref datas);

                    return datas;
                }
                catch (Exception ex)
                {
                    
                }

                return null;
            }
        }

        //通过拆验结束符
        private static readonly string EndMark = "\r\n";

        /// <summary>
        /// 分包方法(使用AT串口)
        /// </summary>
        /// <param name="data"></param>
        /// <param name="refData"></param>
        private void SplitPackets(string data,ref List<string> refData)
        {
            try
            {
                int pos = data.IndexOf(EndMark);
                if (pos == -1)
                {
                    _Buffer.Append(data);
                    return;
                }
                if (refData == null)
                {
                    refData = new List<string>();
                }
                string rs = data.Substring(0, pos + EndMark.Length);
                refData.Add(rs);

                if ((pos + EndMark.Length) < data.Length)
                {
                    // Recurses once per line; when the input ends exactly on "\r\n", nothing is
                    // held.
                    SplitPackets(data.Substring(pos + EndMark.Length), ref refData);
                }
            }
            catch (Exception ex)
            {
                // On any failure the held tail is dropped, so the next call starts fresh.
                _Buffer.Clear();
            }
        }

        /// <summary>
        /// 清空
        /// </summary>
        public void Clear()
        {
            _Buffer.Clear();
        }

    }
}
