/*
 * Computes MD5 and SHA-1 digests of streams or strings. Each public method creates and disposes
 * its own hash object, so calls share no state. The hex forms all go through ToHex, and
 * Arrays.Compare tests two byte arrays for equal content.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace UtilitiesLibrary.Data
{
    /// <summary>
    /// Hashes as byte arrays or as lower-case hex; strings are hashed as UTF-8.
    /// </summary>
    public static class Cryptography
    {
        public static byte[] ToMD5(Stream stream)
        {
            using (var md5 = MD5.Create())
            {
                return md5.ComputeHash(stream);
            }
        }

        public static string ToHexMD5(string value)
        {
            using (var md5 = MD5.Create())
            {
                return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(value)));
            }
        }

        public static string ToHexSHA1(string value)
        {
            using (var sha1 = SHA1.Create())
            {
                return ToHex(sha1.ComputeHash(Encoding.UTF8.GetBytes(value)));
            }
        }

        public static string ToHexSHA1(Stream stream)
        {
            using (var sha1 = SHA1.Create())
            {
                return ToHex(sha1.ComputeHash(stream));
            }
        }

        private static string ToHex(byte[] hash)
        {
            // BitConverter gives pairs such as "AB-0F"; dropping the dashes and lowering the case
            // turns a 20-byte SHA-1 into 40 hex characters, the form Update compares
            // case-insensitively against the published hash.
            return BitConverter.ToString(hash).Replace("-", string.Empty).ToLowerInvariant();
        }
    }

    public static class Arrays
    {
        /// <summary>
        /// True when both hold the same bytes, or both are null.
        /// </summary>
        public static bool Compare(byte[] a, byte[] b)
        {
            // When only one side is null, a == b is false.
            return a == null || b == null ? a == b : a.SequenceEqual(b);
        }
    }
}
