/*
 * Decodes a byte stream laid out as a three-byte header, a flag byte, then an optional DES cipher
 * section and an optional Deflate-compressed body, returning the resulting bytes. The flag byte is
 * stored inverted. The two working MemoryStreams are static and shared, so DecodeLocked serialises
 * decoding on syncRoot, and DecodeWithFallback retries without the lock when the host refuses it.
 * When the stream supplies an all-zero key, the key comes from the executing assembly's public key
 * token, which GetPublicKeyToken parses out of the assembly's full name.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;

namespace Numerics
{
    internal sealed class StreamCodec
    {
        #region Private Data Members

        // Synchronization object
        private static readonly object syncRoot = new object();

        // Buffers for decryption and decompress
        private static readonly MemoryStream decryptBuffer = new MemoryStream(0);
        /// <summary>
        /// The buffer is reset with Position = 0 and SetLength(0) before each use, so bytes from an
        /// earlier decode never remain in it.
        /// </summary>
        private static readonly MemoryStream inflateBuffer = new MemoryStream(0);

        private static readonly byte modeFlag;

        #endregion

        private static string GetAssemblyName(Assembly assembly)
        {
            // Returns the text before the first comma of the full name, which is the simple
            // assembly name. A name with no comma is returned whole.
            string name = assembly.FullName;
            int pos = name.IndexOf(',');
            if (pos >= 0)
                name = name.Substring(0, pos);
            return name;
        }


        /// <summary>
        /// Retrieve the public key token associated with this assembly
        /// </summary>
        /// <returns>The bytes of the public key token of the assembly, or null if there is none</returns>
        private static Byte[] GetPublicKeyToken(Assembly assembly)
        {
            try
            {
                string assm;
                assm = assembly.FullName;
                int pos;
                pos = assm.IndexOf("PublicKeyToken=");
                if (pos < 0)
                    pos = assm.IndexOf("publickeytoken=");
                if (pos < 0)
                    return null;
                // 15 is the length of "PublicKeyToken=", so pos now points at the token value. A
                // value beginning with n or N is taken as a null token and yields null.
                pos += 15;
                if (assm[pos] == 'n' || assm[pos] == 'N')
                    return null;
                string hexToken;
                hexToken = assm.Substring(pos, 16);
                Int64 v;
                v = Int64.Parse(hexToken, NumberStyles.HexNumber);
                byte[] bytes;
                // The 16 hex characters parse into one Int64. Reversing BitConverter's bytes puts
                // them in the same order as the hex text on a little-endian machine. Any parse or
                // substring failure falls through to return null.
                bytes = BitConverter.GetBytes(v);
                Array.Reverse(bytes);
                return bytes;

            }
            catch
            {
                // nothing to do
            }
            return null;
        }

        internal static byte[] DecodeLocked(Stream stream)
        {
            byte[] ret;
            lock (syncRoot)
            {
                // Both decode paths pass 97 as mode. DecodeWithFallback does not use its own mode
                // argument.
                ret = DecodeStream(97, stream);
            }
            return ret;
        }

        internal static byte[] DecodeWithFallback(long mode, Stream stream)
        {
            try
            {
                return DecodeLocked(stream);
            }
            catch (System.Security.HostProtectionException)
            {
                // This retry runs without syncRoot, so it is not serialised against other decodes.
                return DecodeStream(97, stream);
            }
        }

        internal static byte[] DecodeStream(long mode, Stream stream)
        {
            Stream source = stream;
            MemoryStream decryptedData = null;

            // Read past the header bytes
            for (Int32 licTokenCount = 1; licTokenCount < 4; licTokenCount++)
                stream.ReadByte();

            // Get the format flags
            UInt16 flags = (UInt16)stream.ReadByte();

            // The stored flag byte is complemented, so a bit cleared in the stream turns on the
            // feature it controls.
            flags = (UInt16)~flags;

            // Check the cipher flag
            if ((flags & 2) != 0)
            {
                DESCryptoServiceProvider tdesProvider = new DESCryptoServiceProvider();

                // Read in initialization vector
                byte[] IV = new byte[8];
                stream.Read(IV, 0, 8);
                tdesProvider.IV = IV;

                // Read in the key from the stream
                byte[] key = new byte[8];
                stream.Read(key, 0, 8);

                // If the key consists of 0, then get the key from assembly
                Boolean useCustom = true;
                foreach (byte keyByte in key)
                {
                    if (keyByte != 0)
                    {
                        useCustom = false;
                        break;
                    }
                }
                if (useCustom)
                    key = GetPublicKeyToken(Assembly.GetExecutingAssembly());
                tdesProvider.Key = key;

                // Decrypt the data
                decryptBuffer.Position = 0;
                decryptBuffer.SetLength(0);
                ICryptoTransform srmDec = tdesProvider.CreateDecryptor();
                Int32 blockSize = srmDec.InputBlockSize;
                Int32 outputSize = srmDec.OutputBlockSize;
                byte[] aes = new byte[outputSize];
                byte[] dec = new byte[blockSize];
                // Blocks are decrypted while at least one more byte follows the current block, and
                // the last 1 to blockSize bytes go through TransformFinalBlock. For example, with
                // 8-byte blocks starting at position 20 in a 44-byte stream, the blocks at 20 and
                // 28 are transformed and the final call takes bytes 36 to 43.
                int encIndex = (int)stream.Position;
                while (encIndex + blockSize < stream.Length)
                {
                    stream.Read(dec, 0, blockSize);
                    Int32 decSize = srmDec.TransformBlock(dec, 0, blockSize, aes, 0);
                    decryptBuffer.Write(aes, 0, decSize);
                    encIndex = encIndex + blockSize;
                }
                stream.Read(dec, 0, (int)(stream.Length - encIndex));
                byte[] aesFinal = srmDec.TransformFinalBlock(dec, 0, (int)(stream.Length - encIndex));
                decryptBuffer.Write(aesFinal, 0, aesFinal.Length);

                // Use the new decrypted stream instead
                source = decryptBuffer;
                // Rewinding is needed so the decompressor, or ToArray's caller, reads the
                // plaintext from its start.
                source.Position = 0;
                decryptedData = decryptBuffer;
            }

            // Check if decompress is needed
            if ((flags & 8) != 0)
            {
                inflateBuffer.Position = 0;
                inflateBuffer.SetLength(0);

                // Decompress the data into a memory stream
                DeflateStream decompressor;
                // The source is the decrypted buffer when the cipher flag was set, otherwise the
                // original stream at its current position.
                decompressor = new DeflateStream(source, CompressionMode.Decompress);
                int decompressed_length;
                int copy_buffer_size = 1000;
                byte[] copy_buffer = new byte[copy_buffer_size];
                do
                {
                    decompressed_length = decompressor.Read(copy_buffer, 0, copy_buffer_size);
                    if (decompressed_length > 0)
                        inflateBuffer.Write(copy_buffer, 0, decompressed_length);
                } while (decompressed_length >= copy_buffer_size);

                // When both flags are set, the inflated buffer replaces the decrypted one as the
                // result.
                decryptedData = inflateBuffer;
            }

            // Return the decoded buffer if there is one
            if (decryptedData != null)
                return decryptedData.ToArray();

            // Otherwise return the rest of the stream
            byte[] license;
            // With neither flag set, the bytes remaining after the header and flag byte are
            // returned as they are.
            license = new byte[stream.Length - stream.Position];
            stream.Read(license, 0, license.Length);
            return license;
        }
    }
}
