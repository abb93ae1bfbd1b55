/*
 * Turns strings or byte arrays into owned byte copies and computes an MD5 hex digest of a string.
 * MD5ChangingEventArgs and MD5ChangedEventArgs copy their input element by element, and MD5Helper
 * reuses the string constructor of MD5ChangingEventArgs to get the bytes it hashes.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace WebCompanionInstaller.Utils
{
    public class MD5ChangingEventArgs : EventArgs
    {
        public readonly byte[] NewData;

        public MD5ChangingEventArgs(byte[] data)
        {
            // The array is copied element by element, so later edits to the caller's array don't
            // show in NewData.
            byte[] newData = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                newData[i] = data[i];
            }
            NewData = newData;
        }

        public MD5ChangingEventArgs(string data)
        {
            // Each char becomes one byte by keeping its low 8 bits: 'A' gives 0x41, but U+0100
            // gives 0x00, so this is not UTF-8 and distinct strings can share bytes.
            byte[] newData = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                newData[i] = (byte)data[i];
            }
            NewData = newData;
        }
    }
    public class MD5ChangedEventArgs : EventArgs
    {
        public readonly byte[] NewData;
        public readonly string Value;

        public MD5ChangedEventArgs(byte[] data, string hashedValue)
        {
            byte[] newData = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                newData[i] = data[i];
            }
            NewData = newData;
            Value = hashedValue;
        }

        public MD5ChangedEventArgs(string data, string hashedValue)
        {
            byte[] newData = new byte[data.Length];
            for (int i = 0; i < data.Length; i++)
            {
                newData[i] = (byte)data[i];
            }
            NewData = newData;
            Value = hashedValue;
        }
    }
    /// <summary>
    /// MD5 of a string, taken over the bytes MD5ChangingEventArgs makes of it.
    /// </summary>
    public class MD5Helper
    {
        public string StringValue { get; set; }

        /// <summary>
        /// 32 lower-case hex digits.
        /// </summary>
        public string HexDigest
        {
            get
            {
                using (var md5 = MD5.Create())
                {
                    // The digest is recomputed on every read, and a null StringValue throws from
                    // data.Length. For "abc" the bytes are 61 62 63 and the result is
                    // 900150983cd24fb0d6963f7d28e17f72.
                    var digest = md5.ComputeHash(new MD5ChangingEventArgs(StringValue).NewData);
                    return string.Concat(digest.Select(b => b.ToString("x2")));
                }
            }
        }
    }
}
