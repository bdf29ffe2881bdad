/*
 * Encrypts a string with Rijndael in CBC mode and returns the ciphertext as Base64. DecryptString
 * creates an encryptor, not a decryptor, then calls the small static helpers below in a fixed
 * order: set mode, create transform, encode, write, flush, read bytes, close, convert. Each helper
 * wraps one library call.
 */
namespace Licensing
{
    using System;
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Security.Cryptography;
    using System.Text;

    internal partial class LicenseKeyProvider : LicenseProvider
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static string DecryptString(string e)
        {
            // Key material is supplied at build time.
            byte[] encryptionKey = new byte[32];
            // The 16-byte IV matches Rijndael's default 128-bit block size, and the 32-byte key
            // makes this a 256-bit key.
            byte[] initializationVector = new byte[16];

            RijndaelManaged encryptionAlgorithm = new RijndaelManaged();
            SetCipherMode(encryptionAlgorithm, CipherMode.CBC);
            ICryptoTransform transformer = (ICryptoTransform)CreateEncryptor2(encryptionAlgorithm, encryptionKey, initializationVector);

            MemoryStream encryptedStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(encryptedStream, transformer, CryptoStreamMode.Write);

            // UTF-16 little-endian gives two bytes per character, so "AB" becomes 4 bytes.
            byte[] plainBytes = ((Encoding)GetUnicodeEncoding()).GetBytes(e);
            WriteStreamBytes(cryptoStream, plainBytes, 0, plainBytes.Length);
            // This must come before ToArray, since the padded last block reaches the memory stream
            // only here; with default PKCS7 padding, the 4 bytes of "AB" become one 16-byte block.
            FlushCryptoStream(cryptoStream);

            byte[] encryptedBytes = (byte[])ToByteArray(encryptedStream);
            CloseStream(encryptedStream);
            CloseStream(cryptoStream);

            // Sixteen ciphertext bytes become a 24-character Base64 string.
            return (string)ToBase64String(encryptedBytes);
        }

        internal static void SetCipherMode(SymmetricAlgorithm algorithm, CipherMode mode)
        {
            algorithm.Mode = mode;
        }

        internal static ICryptoTransform CreateEncryptor2(SymmetricAlgorithm algorithm, byte[] key, byte[] iv)
            => algorithm.CreateEncryptor(key, iv);

        internal static Encoding GetUnicodeEncoding()
            => Encoding.Unicode;

        internal static void WriteStreamBytes(Stream stream, byte[] buffer, int offset, int count)
        {
            stream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Writes the final padded block through to the underlying stream.
        /// </summary>
        internal static void FlushCryptoStream(CryptoStream stream)
        {
            stream.FlushFinalBlock();
        }

        internal static byte[] ToByteArray(MemoryStream stream)
            => stream.ToArray();

        internal static void CloseStream(Stream stream)
        {
            stream.Close();
        }

        /// <summary>
        /// Uses the standard Base64 alphabet with '=' padding.
        /// </summary>
        internal static string ToBase64String(byte[] bytes)
            => Convert.ToBase64String(bytes);
    }
}
