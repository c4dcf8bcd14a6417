/*
 * Extension helpers for searching, slicing and converting byte data, written generically over
 * IList<T> or over byte arrays. The two IndexOf overloads search only inside a caller-given window
 * but return indexes measured from the start of the source. CloneRange copies a slice out. The hex
 * and bit helpers turn bytes into readable text, and FromHexString parses hex text back into
 * bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace PritaLia.Common
{
    public static class BytesUtil
    {
        /// <summary>
        /// Checks source[pos] through source[pos + length - 1] in order. It returns the first
        /// matching absolute index, or -1 if there is none. For example, {1,2,3,2} with target 2,
        /// pos 2 and length 2 returns 3.
        /// </summary>
        public static int IndexOf<T>(this IList<T> source, T target, int pos, int length) where T : IEquatable<T>
        {
            for (int i = pos; i < pos + length; i++)
            {
                if (source[i].Equals(target))
                {
                    return i;
                }
            }
            return -1;
        }

        public static int IndexOf<T>(this IList<T> source, T[] target, int pos, int length) where T : IEquatable<T>
        {
            // A start i is tried only while the whole target still fits inside the window. With
            // pos 0, length 5 and a target of 2 elements, i runs from 0 to 3. An empty target
            // matches at once and returns pos.
            for (int i = pos; i + target.Length <= pos + length; i++)
            {
                bool isExist = true;
                for (int j = 0; j < target.Length; j++)
                {
                    if (!source[i + j].Equals(target[j]))
                    {
                        isExist = false;
                        break;
                    }
                }
                if (isExist)
                {
                    return i;
                }
            }
            return -1;
        }

        public static T[] CloneRange<T>(this IList<T> source, int offset, int length)
        {
            // Arrays use a single Array.Copy. Any other IList is copied one element at a time from
            // source[offset] onward.
            if (source is T[] array)
            {
                T[] result = new T[length];
                Array.Copy(array, offset, result, 0, length);
                return result;
            }
            else
            {
                T[] target = new T[length];
                for (int i = 0; i < length; i++)
                {
                    target[i] = source[offset + i];
                }
                return target;
            }
        }

        //byte转16
        public static string ToHexString(this byte[] bytes)
        {
            return ToHexString(bytes, "");
        }

        //1byte → 2h. add split-character..
        public static string ToHexString(this byte[] bytes, string separator)
        {
            // A null input gives an empty string rather than null.
            string hexString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Each byte becomes two uppercase hex digits followed by the separator, so the
                    // separator also trails the last byte. For example, {0x0A, 0xFF} with " "
                    // gives "0A FF ".
                    strB.Append(bytes[i].ToString("X2") + separator);
                }
                hexString = strB.ToString();
            }
            return hexString;
        }

        //16转byte数组
        public static byte[] FromHexString(this string hexString)
        {
            //检验是否全为16进制
            hexString = hexString.Replace(" ", "");
            hexString = hexString.ToUpper();
            // Spaces are stripped first, so "0a ff" becomes "0AFF" and parses to {0x0A, 0xFF}. An
            // odd number of digits gives null.
            if (hexString.Length % 2 != 0)
            {
                return null;
            }
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < hexString.Length / 2; i++)
            {
                string tempStr = hexString.Substring(i * 2, 2);
                // Any pair that is not two hex digits makes the whole result null.
                if (Regex.IsMatch(tempStr, "[A-F0-9]{2}"))
                {
                    returnBytes[i] = Convert.ToByte(tempStr, 16);
                }
                else
                {
                    return null;
                }
            }
            return returnBytes;
        }

        public static string ToBitString(this byte[] bytes)
        {
            return ToBitString(bytes, "");
        }

        public static string ToBitString(this byte[] bytes, string separator)
        {
            string bitString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();
                for (int i = 0; i < bytes.Length; i++)
                {
                    // Each byte becomes exactly 8 binary digits, so 5 gives "00000101".
                    strB.Append(Convert.ToString(bytes[i], 2).PadLeft(8, '0') + separator);
                }
                bitString = strB.ToString();
            }
            return bitString;
        }
    }
}
