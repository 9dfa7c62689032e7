using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Common
{
    /// <summary>
    /// Conversions between bytes and their text forms, the simulator variables, and the events
    /// through which scripts and tools drive the main form. Text and bytes map one to one through
    /// ISO-8859-1, as everywhere else in the simulator.
    /// </summary>
    public static class Utilities
    {
        private static readonly Encoding mStandardStringEncoder = Encoding.GetEncoding("ISO-8859-1");

        #region Events raised for the main form

        public static event Action<byte[], bool> SendMessageEvent;
        public static event Action<object> SimulatorConnectEvent;
        public static event Action<object> SimulatorDisconnectEvent;
        public static event Action<string> WriteToOutputWindowEvent;
        public static event Action<bool> RepeatCurrentSendBoxValueEvent;
        public static event Action<string> SetSendBoxTextEvent;

        /// <summary>
        /// Sends the bytes through the open connection, with the send terminators when asked.
        /// </summary>
        public static void SendMessage(byte[] message, bool includeTerminators)
        {
            SendMessageEvent?.Invoke(message, includeTerminators);
        }

        public static void SimulatorConnect()
        {
            SimulatorConnectEvent?.Invoke(null);
        }

        public static void SimulatorDisconnect()
        {
            SimulatorDisconnectEvent?.Invoke(null);
        }

        public static void WriteToOutputWindow(string message)
        {
            WriteToOutputWindowEvent?.Invoke(message);
        }

        /// <summary>
        /// true starts repeating the send box's text, false stops it.
        /// </summary>
        public static void RepeatCurrentSendBoxValue(bool repeating)
        {
            RepeatCurrentSendBoxValueEvent?.Invoke(repeating);
        }

        public static void SetSendBoxText(string text)
        {
            SetSendBoxTextEvent?.Invoke(text);
        }

        #endregion

        #region Simulator variables

        /// <summary>
        /// The variable list the whole program shares; the main form sets it.
        /// </summary>
        public static SyncList<AutoResponseStaticVariable> SimulatorVariablesReference { get; set; }

        /// <summary>
        /// Sets the variable of that name, adding it when there is none yet.
        /// </summary>
        public static void SetSimulatorVariableValue(string name, string value)
        {
            var variables = SimulatorVariablesReference;
            if (variables == null)
            {
                return;
            }
            lock (variables)
            {
                var variable = variables.FirstOrDefault(v => v.Name == name);
                if (variable == null)
                {
                    variables.Add(new AutoResponseStaticVariable() { Name = name, Value = value });
                }
                else
                {
                    variable.Value = value;
                }
            }
        }

        /// <summary>
        /// Replaces each %Name% with the value of the simulator variable Name. A name that is no
        /// variable stays as written.
        /// </summary>
        public static string ReplaceVariablesNameWithValues(string text)
        {
            var variables = SimulatorVariablesReference;
            if ((variables == null) || string.IsNullOrEmpty(text))
            {
                return text;
            }
            lock (variables)
            {
                return Regex.Replace(text, "%([^%]+)%", match =>
                {
                    var variable = variables.FirstOrDefault(v => v.Name == match.Groups[1].Value);
                    return (variable == null) ? match.Value : variable.Value;
                });
            }
        }

        #endregion

        #region Bracket data

        /// <summary>
        /// Turns text such as "&lt;02&gt;ABC&lt;13&gt;" into bytes. The number inside the brackets
        /// is decimal for the Decimal types and hex for the Hex types, so "&lt;13&gt;" is byte 13
        /// or byte 0x13. Brackets holding anything else stay text.
        /// </summary>
        public static byte[] BracketsToBytes(string text, BracketDataType bracketDataType)
        {
            if (string.IsNullOrEmpty(text))
            {
                return new byte[0];
            }
            string replaced;
            if (IsHex(bracketDataType))
            {
                replaced = Regex.Replace(text, "<([0-9A-Fa-f]{1,2})>", match => ((char)Convert.ToByte(match.Groups[1].Value, 16)).ToString());
            }
            else
            {
                replaced = Regex.Replace(text, "<([0-9]{1,3})>", match =>
                {
                    int value = int.Parse(match.Groups[1].Value);
                    return (value > 255) ? match.Value : ((char)value).ToString();
                });
            }
            return StringToByteArray(replaced);
        }

        /// <summary>
        /// Shows control characters and spaces as their codes in brackets: a CR is "&lt;13&gt;"
        /// (Decimal) or "&lt;0D&gt;" (Hex). The SkipSpaces types leave spaces as they are.
        /// </summary>
        public static string ReplaceWhitespaceWithBracketsInString(string text, BracketDataType bracketDataType)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }
            bool skipSpaces = (bracketDataType == BracketDataType.DecimalSkipSpaces) || (bracketDataType == BracketDataType.HexSkipSpaces);
            var result = new StringBuilder();
            foreach (char c in text)
            {
                if ((char.IsControl(c) || char.IsWhiteSpace(c)) && !(skipSpaces && (c == ' ')))
                {
                    result.Append("<").Append(IsHex(bracketDataType) ? ((int)c).ToString("X2") : ((int)c).ToString()).Append(">");
                }
                else
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        private static bool IsHex(BracketDataType bracketDataType)
        {
            return (bracketDataType == BracketDataType.Hex) || (bracketDataType == BracketDataType.HexSkipSpaces);
        }

        #endregion

        #region Bytes and text

        public static string ByteArrayToString(this byte[] data)
        {
            return mStandardStringEncoder.GetString(data);
        }

        public static byte[] StringToByteArray(string text)
        {
            return mStandardStringEncoder.GetBytes(text);
        }

        /// <summary>
        /// "0A-1B-2C": two upper-case digits a byte, joined by dashes.
        /// </summary>
        public static string ByteArrayToHexString(this byte[] data)
        {
            return BitConverter.ToString(data);
        }

        /// <summary>
        /// The hex digits with spaces and dashes left out, so "0A 1B-2C" is valid. It takes at
        /// least one pair of digits and no other characters.
        /// </summary>
        public static bool HexStringCheckIfValid(string text)
        {
            string digits = RemoveHexSeparators(text);
            return (digits.Length > 0) && ((digits.Length % 2) == 0) && Regex.IsMatch(digits, "^[0-9A-Fa-f]+$");
        }

        /// <summary>
        /// Reads each pair of hex digits as a byte; spaces and dashes are left out first, and a
        /// last single digit is ignored. A character that is no hex digit throws FormatException.
        /// </summary>
        public static byte[] HexStringToByteArray(this string text)
        {
            string digits = RemoveHexSeparators(text);
            var bytes = new byte[digits.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(digits.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        private static string RemoveHexSeparators(string text)
        {
            return (text ?? "").Replace(" ", "").Replace("-", "");
        }

        public static string ByteArrayToDecString(this byte[] data, string separator)
        {
            return string.Join(separator, data.Select(b => b.ToString()));
        }

        /// <summary>
        /// Reads each decimal number as a byte, whatever separates the numbers ("1 2 3",
        /// "001-002-003"). A number above 255 throws OverflowException.
        /// </summary>
        public static byte[] DecStringToByteArray(this string text)
        {
            return Regex.Matches(text ?? "", "[0-9]+").Cast<Match>().Select(m => byte.Parse(m.Value)).ToArray();
        }

        /// <summary>
        /// Eight digits a byte, most significant bit first, with no separators.
        /// </summary>
        public static string ByteArrayToBinaryString(byte[] data)
        {
            return string.Concat(data.Select(b => Convert.ToString(b, 2).PadLeft(8, '0')));
        }

        public static string ByteArrayToIPV4String(byte[] data)
        {
            return string.Join(".", data.Take(4).Select(b => b.ToString()));
        }

        #endregion

        #region Byte arrays

        /// <summary>
        /// Same length and same bytes. Two nulls are equal; null and an array are not.
        /// </summary>
        public static bool ByteArrayCompare(byte[] first, byte[] second)
        {
            if ((first == null) || (second == null))
            {
                return first == second;
            }
            return first.SequenceEqual(second);
        }

        /// <summary>
        /// The parts one after another; a null part counts as empty.
        /// </summary>
        public static byte[] ByteArrayCombine(params byte[][] parts)
        {
            return parts.Where(p => p != null).SelectMany(p => p).ToArray();
        }

        public static byte[] ByteArrayCombine(byte[] data, byte last)
        {
            return ByteArrayCombine(data, new byte[] { last });
        }

        /// <summary>
        /// A copy of length bytes from start; a range outside the data throws ArgumentException.
        /// </summary>
        public static byte[] ByteArraySubset(byte[] data, int start, int length)
        {
            var subset = new byte[length];
            Array.Copy(data, start, subset, 0, length);
            return subset;
        }

        /// <summary>
        /// Replaces every find byte with replace, in the array itself, and returns it.
        /// </summary>
        public static byte[] ByteArrayReplaceByte(byte[] data, byte find, byte replace)
        {
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] == find)
                {
                    data[i] = replace;
                }
            }
            return data;
        }

        #endregion

        #region Bits

        // Bit i of a byte array is bit i % 8 of byte i / 8, as System.Collections.BitArray counts.

        public static bool ByteArrayIsBitSet(byte[] data, int bit)
        {
            return new BitArray(data).Get(bit);
        }

        /// <summary>
        /// The bits from startBit on, length of them but none past the end of the data, packed
        /// from bit 0 of a new array of length / 8 bytes, rounded up.
        /// </summary>
        public static byte[] ByteArrayBitSubset(byte[] data, int startBit, int length)
        {
            length = Math.Max(0, Math.Min(length, data.Length * 8 - startBit));
            var source = new BitArray(data);
            var subset = new BitArray((length + 7) / 8 * 8);
            for (int i = 0; i < length; i++)
            {
                subset.Set(i, source.Get(startBit + i));
            }
            var bytes = new byte[(length + 7) / 8];
            subset.CopyTo(bytes, 0);
            return bytes;
        }

        #endregion
    }
}
