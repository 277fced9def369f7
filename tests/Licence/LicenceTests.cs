/*
 * Checks the licence message: RSA encryption and decryption of a Message, signing and verification
 * through LicenceHelper's joining and splitting of body and signature, option masks read from
 * version tags, and the major-version check. Each test creates a fresh 1024-bit RSA key pair, so
 * nothing depends on a stored key.
 */
using System.Security.Cryptography;
using Calvarex.Drawer.Main;
using Xunit;

namespace Drawer.Tests.Licence
{
    public class LicenceTests
    {
        /// <summary>
        /// Every field gets a non-default value, including an error, and the version is built from
        /// the current major number plus a tag.
        /// </summary>
        private static Message NewMessage() => new Message
        {
            Seed = 12.5, UpdateTime = 2, User = "user", LicenceName = "licence", Password = "secret",
            MachineId = "#*disk#cpu#board", Version = CalvaRex.Drawer.Model.Version.Major + ".1Boq", Error = MessageError.Expired
        };

        [Fact]
        public void EncryptedMessageDecryptsToTheSameMessage()
        {
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                var message = NewMessage();
                // The same key object holds both halves of the pair, so it can decrypt what it
                // encrypted.
                var decrypted = new Message(rsa, message.Encript(rsa));
                Assert.Equal(message, decrypted);
                Assert.Equal("licence", decrypted.LicenceName);
                Assert.Equal(MessageError.Expired, decrypted.Error);
            }
        }

        [Fact]
        public void SignedLicenceVerifiesAndTamperingIsRefused()
        {
            using (var rsa = new RSACryptoServiceProvider(1024))
            {
                var message = NewMessage();
                var joined = LicenceHelper.JoinMessageAndSignature(message.ToByteArray(), message.GetSignature(rsa));

                // Split must accept what Join produced and return the body and signature
                // separately.
                Assert.True(LicenceHelper.SplitMessageAndSignature(joined, out var body, out var signature));
                Assert.Equal(message, Message.Verify(rsa, body, signature));

                var tamperedBody = (byte[])body.Clone();
                // Flipping one bit in the body, or in the signature below, makes Verify return
                // null instead of a message.
                tamperedBody[12] ^= 1;
                Assert.Null(Message.Verify(rsa, tamperedBody, signature));
                var tamperedSignature = (byte[])signature.Clone();
                tamperedSignature[0] ^= 1;
                Assert.Null(Message.Verify(rsa, body, tamperedSignature));
                // A bare message body with no signature joined to it does not split.
                Assert.False(LicenceHelper.SplitMessageAndSignature(message.ToByteArray(), out _, out _));
            }
        }

        [Fact]
        public void VersionTagsGiveTheirOptions()
        {
            // The Boq suffix maps to the bill-of-quantities option; an unknown suffix and null
            // both map to None.
            Assert.Equal(LicenceOptions.BillOfQuantities, LicenceOptionsConverter.GetOptionMask("V5Boq"));
            Assert.Equal(LicenceOptions.None, LicenceOptionsConverter.GetOptionMask("5.0Fnx"));
            Assert.Equal(LicenceOptions.None, LicenceOptionsConverter.GetOptionMask(null));
        }

        [Fact]
        public void LicenceVersionMustReachTheProgramsMajorVersion()
        {
            int major = CalvaRex.Drawer.Model.Version.Major;
            // A version is valid when its leading number is at least the program's major version,
            // whatever follows; a non-numeric or null version is invalid.
            Assert.True(LicenceHelper.IsVersionValid(major + ".2.1"));
            Assert.True(LicenceHelper.IsVersionValid((major + 1) + ".0"));
            Assert.False(LicenceHelper.IsVersionValid((major - 1) + ".9"));
            Assert.False(LicenceHelper.IsVersionValid("Boq"));
            Assert.False(LicenceHelper.IsVersionValid(null));
        }
    }
}
