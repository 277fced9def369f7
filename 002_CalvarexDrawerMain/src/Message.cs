/*
 * Message carries licence fields and converts them to and from one binary payload: an 8-byte Seed,
 * a 2-byte UpdateTime, then UTF-8 text of six newline-separated fields ending with the Error code.
 * ToByteArray builds that payload and the byte-array constructor reads it back. Encript and
 * Decript wrap the payload in block-wise RSA, while GetSignature and Verify sign and check the
 * same bytes with SHA-1. Verified and decrypted messages are rebuilt through the byte-array
 * constructor, so field order must match on both sides.
 */
using System;
using System.IO;
using CalvaRex.Drawer.Model;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Calvarex.Drawer.Main
{
    public class Message
    {
        public double Seed { get; set; }
        public string User { get; set; }
        public string LicenceName { get; set; }
        public string Password { get; set; }
        public string MachineId { get; set; }
        public string Version { get; set; }
        public short UpdateTime { get; set; }
        public MessageError Error { get; set; }
        /// <summary>
        /// These sizes suit a 128-byte RSA key: with PKCS#1 v1.5 padding, selected by the false
        /// argument, each block carries at most 117 plaintext bytes and encrypts to 128.
        /// </summary>
        private const int DecryptionBufferSize = 128;
        private const int EncryptionBufferSize = 117;

        public Message()
        {
            User = String.Empty;
            LicenceName = String.Empty;
            Password = String.Empty;
            MachineId = String.Empty;
            Version = String.Empty;
            Error = MessageError.None;
        }

        /// <summary>
        /// Needs at least five text fields after the 10-byte header, otherwise indexing throws. A
        /// sixth field sets Error; without it, Error keeps the enum's default. No field may contain
        /// a newline, since that would shift every later field.
        /// </summary>
        public Message(byte[] byteArray)
        {
            Seed = BitConverter.ToDouble(byteArray, 0);
            UpdateTime = BitConverter.ToInt16(byteArray, 8);
            var stringArray = Encoding.UTF8.GetString(byteArray.Skip(10).ToArray()).Split('\n');
            User = stringArray[0];
            LicenceName = stringArray[1];
            Password = stringArray[2];
            MachineId = stringArray[3];
            Version = stringArray[4];
            if (stringArray.Length > 5)
            {
                Error = (MessageError) short.Parse(stringArray[5]);
            }
        }

        public Message(RSACryptoServiceProvider rsa, byte[] secret) :
            this(Decript(rsa, secret))
        {
        }

        /// <summary>
        /// Decrypts secret in 128-byte blocks and stops after a shorter or empty chunk, so a
        /// 384-byte input gives three blocks and then one empty pass that decrypts nothing.
        /// </summary>
        public static byte[] Decript(RSACryptoServiceProvider rsa, byte[] secret)
        {
            int start = 0;
            int size = 0;
            MemoryStream memoryStream = new MemoryStream();
            do
            {
                size = Math.Min(secret.Length - start, DecryptionBufferSize);
                if (size > 0)
                {
                    byte[] buf = new byte[size];
                    Buffer.BlockCopy(secret, start, buf, 0, size);
                    start += size;
                    byte[] dec = rsa.Decrypt(buf, false);
                    memoryStream.Write(dec, 0, dec.Length);
                }
            } while (size == DecryptionBufferSize);
            return memoryStream.ToArray();
        }

        /// <summary>
        /// For example, a 250-byte payload is cut into 117, 117 and 16 bytes, giving 384 bytes of
        /// ciphertext. A payload of exactly 234 bytes also encrypts a final empty chunk, so a third
        /// block is produced that decrypts to nothing.
        /// </summary>
        public byte[] Encript(RSACryptoServiceProvider rsa)
        {
            var byteArray = ToByteArray();
            int start = 0;
            int size = 0;
            MemoryStream memoryStream = new MemoryStream();
            do
            {
                size = Math.Min(byteArray.Length - start, EncryptionBufferSize);
                byte[] buf = new byte[size];
                Buffer.BlockCopy(byteArray, start, buf, 0, size);
                start += size;
                byte[] enc = rsa.Encrypt(buf, false);
                memoryStream.Write(enc, 0, enc.Length);
            } while (size == EncryptionBufferSize);
            return memoryStream.ToArray();
        }

        /// <summary>
        /// Signs the plain ToByteArray payload, which is the same byte layout that Verify checks
        /// and then parses.
        /// </summary>
        public byte[] GetSignature(RSACryptoServiceProvider rsa)
        {
            byte[] byteArray = ToByteArray();
            return rsa.SignData(byteArray, new SHA1CryptoServiceProvider());
        }

        public byte[] ToByteArray()
        {
            string s = string.Format("{0}\n{1}\n{2}\n{3}\n{4}\n{5}",
                                     User, LicenceName, Password, MachineId, Version, (short)Error);
            byte[] byteArray = Encoding.UTF8.GetBytes(s);
            var seed = BitConverter.GetBytes(Seed);
            var updateTime = BitConverter.GetBytes(UpdateTime);
            byteArray = seed.Concat(updateTime).Concat(byteArray).ToArray();
            return byteArray;
        }

        /// <summary>
        /// Returns null instead of throwing when the signature does not match licence.
        /// </summary>
        public static Message Verify(RSACryptoServiceProvider rsa, byte[] licence, byte[] signature)
        {
            if (!rsa.VerifyData(licence, new SHA1CryptoServiceProvider(), signature))
            {
                return null;
            }
            return new Message(licence);
        }

        /// <summary>
        /// Compares Seed, UpdateTime and four of the text fields; LicenceName and Error take no
        /// part.
        /// </summary>
        public override bool Equals(object obj)
        {
            Message m = obj as Message;
            if (m == null)
            {
                return false;
            }
            return m.Seed == Seed 
                && m.UpdateTime == UpdateTime 
                && m.User == User && m.Password == Password 
                && m.MachineId == MachineId && m.Version == Version;
        }

        public override int GetHashCode()
        {
            return ToByteArray().GetHashCode();
        }
    }
}
