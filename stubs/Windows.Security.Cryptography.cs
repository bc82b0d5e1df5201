// Stand-in for Windows.Security.Cryptography.CryptographicBuffer, which only Windows has: the members
// this program calls. A byte[] serves as the buffer.
using System;
using System.Text;

namespace Windows.Security.Cryptography
{
    public enum BinaryStringEncoding
    {
        Utf8 = 0,
    }

    public static class CryptographicBuffer
    {
        public static string EncodeToBase64String(byte[] buffer)
        {
            return Convert.ToBase64String(buffer);
        }

        /// <summary>Lowercase hex, as on Windows.</summary>
        public static string EncodeToHexString(byte[] buffer)
        {
            return Convert.ToHexStringLower(buffer);
        }

        public static byte[] CreateFromByteArray(byte[] value)
        {
            return (byte[])value.Clone();
        }

        public static void CopyToByteArray(byte[] buffer, out byte[] value)
        {
            value = (byte[])buffer.Clone();
        }

        public static byte[] ConvertStringToBinary(string value, BinaryStringEncoding encoding)
        {
            return Encoding.UTF8.GetBytes(value);
        }
    }
}
