using System;
using System.Security.Cryptography;
using System.Text;
using App.Licensing;
using ei;
using Licensing.Messages;
using Licensing.Parsing;
using Licensing2;
using Licensing3;
using LicenseVerification;
using MachineId;
using Xunit;

namespace Tests.Licensing
{
    public class LicensingTests
    {
        [Fact]
        public void WithoutAStoredLicenceTheStartFailsWithItsMessageThenSilently()
        {
            // These tests read the real licence store and expect nothing stored in it. With a
            // stored licence, the first start would not fail.
            Assert.Null(LicenseStore.LoadLicenseState());

            LicenseCheckResult first = LicenseManager.RunActivationFlow();
            Assert.False(first.GetSuccess());
            Assert.False(first.GetCached());
            Assert.Equal(Resources2.ResourceStrings.agwv(248000), first.GetMessage());
            Assert.Null(LicenseManager.GetCurrentLicense());
            Assert.False(LicenseManager.HasActiveLicense());

            // The failure was reported once; a second start gets the cached result, with no message.
            LicenseCheckResult second = LicenseManager.RunActivationFlow();
            Assert.False(second.GetSuccess());
            Assert.True(second.GetCached());
            Assert.Null(second.GetMessage());
        }

        [Fact]
        public void ATokenSignedWithAnotherKeyIsRejectedByThePublicKeyCheck()
        {
            // 1536-bit keys give a 192-byte modulus, so every DER length here stays within the
            // one- and two-byte forms that Der writes.
            using (RSACryptoServiceProvider trusted = new RSACryptoServiceProvider(1536))
            using (RSACryptoServiceProvider other = new RSACryptoServiceProvider(1536))
            {
                // The signature covers the ASCII text of the encoded payload, not the JSON bytes.
                // The token is the payload, a dot, then the signature with '+' and '/' swapped for
                // '-' and '_'.
                string payload = Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"a\":\"licensed\"}")).TrimEnd('=');
                byte[] signature = other.SignData(Encoding.ASCII.GetBytes(payload), "SHA256");
                string token = payload + "." + Convert.ToBase64String(signature).Replace('+', '-').Replace('/', '_');

                // ThrowsAny counts any exception type as a refusal.
                Assert.ThrowsAny<Exception>(() => LicenseParser.ParseLicense(token, PublicKeyBase64(trusted.ExportParameters(false))));
                // The program checks stored tokens against its built-in key, which refuses it too.
                Assert.ThrowsAny<Exception>(() => LicenseParser.ParseLicense(token, LicenseMessages.LookupText(PublicKeyBase64(other.ExportParameters(false)))));
            }
        }

        [Fact]
        public void WithoutALicenceTheHighQualityModeIsDowngraded()
        {
            // With no licence, NormalizeState lowers only HighQuality (to Bilinear); other modes,
            // such as DcbVng, pass through unchanged.
            Assert.False(LicenseChecks.CheckLicense());
            Assert.Equal(DemosaicMode.Bilinear, LicenseChecks.NormalizeState(DemosaicMode.HighQuality));
            Assert.Equal(DemosaicMode.DcbVng, LicenseChecks.NormalizeState(DemosaicMode.DcbVng));
            Assert.False(LicenseChecks.IsValidState(DemosaicMode.HighQuality));
            Assert.True(LicenseChecks.IsValidState(DemosaicMode.Manual));
        }

        [Fact]
        public void TheMachineIdIsStable()
        {
            string first = MachineIdentity.ComputeMachineHash();
            string second = MachineIdentity.ComputeMachineHash();
            Assert.Equal(first, second);
            // A prefix, then the SHA-256 of the machine's details in lowercase hex (the separator
            // between the bytes is removed by a hidden string, so it is dropped here too).
            string prefix = Resources2.ResourceStrings.agwv(251346);
            Assert.StartsWith(prefix, first);
            Assert.Matches("^[0-9a-f]{64}$", first.Substring(prefix.Length).Replace("-", ""));
        }

        // The DER SubjectPublicKeyInfo of an RSA key, Base64 encoded: what a PEM public key holds
        // between its header and footer lines.
        private static string PublicKeyBase64(RSAParameters key)
        {
            byte[] rsaKey = Der(0x30, Concat(Der(0x02, Unsigned(key.Modulus)), Der(0x02, Unsigned(key.Exponent))));
            // The algorithm identifier is a SEQUENCE of an OBJECT IDENTIFIER (tag 06) and empty
            // NULL parameters (tag 05).
            byte[] algorithm = Der(0x30, Concat(Der(0x06, new byte[] { 0x2A, 0x86, 0x48, 0x86, 0xF7, 0x0D, 0x01, 0x01, 0x01 }), Der(0x05, new byte[0])));
            // A BIT STRING's content starts with its count of unused bits, here 0, then the
            // RSAPublicKey SEQUENCE.
            return Convert.ToBase64String(Der(0x30, Concat(algorithm, Der(0x03, Concat(new byte[] { 0 }, rsaKey)))));
        }

        private static byte[] Der(byte tag, byte[] content)
        {
            // DER length: short form below 128, then 0x81 with one byte, then 0x82 with two bytes
            // big-endian. For example, 193 is written 81 C1 and 270 is written 82 01 0E. Contents
            // of up to 65535 bytes are covered.
            byte[] length = content.Length < 128 ? new[] { (byte)content.Length }
                : content.Length < 256 ? new[] { (byte)0x81, (byte)content.Length }
                : new[] { (byte)0x82, (byte)(content.Length >> 8), (byte)content.Length };
            return Concat(new[] { tag }, length, content);
        }

        private static byte[] Unsigned(byte[] value)
        {
            // DER INTEGERs are signed, so a leading byte of 0x80 or more would read as negative. A
            // zero byte is put in front: a 192-byte modulus starting 0xC3 becomes 193 bytes. value
            // must not be empty.
            return value[0] >= 0x80 ? Concat(new byte[] { 0 }, value) : value;
        }

        private static byte[] Concat(params byte[][] parts)
        {
            int total = 0;
            foreach (byte[] part in parts) total += part.Length;
            byte[] result = new byte[total];
            int offset = 0;
            foreach (byte[] part in parts)
            {
                Buffer.BlockCopy(part, 0, result, offset, part.Length);
                offset += part.Length;
            }
            return result;
        }
    }
}
