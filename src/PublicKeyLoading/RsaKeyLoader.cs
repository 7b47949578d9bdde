/*
 * Turns a base64-encoded public key into an RSA provider by parsing its DER structure by hand.
 * LoadPublicKey strips four resource strings from the text, decodes the base64, and walks the
 * outer sequence with nested DerReader instances, each over a copied slice of bytes. The algorithm
 * identifier is read and discarded, and the bit string's contents are parsed again as a sequence
 * of two integers, modulus then exponent. The provider built inside the callback is handed out
 * through a thread-static field.
 */
using System;
using System.Security.Cryptography;

namespace PublicKeyLoading
{
    internal static class RsaKeyLoader
    {
        [ThreadStatic] private static RSACryptoServiceProvider loadedKey;

        public static RSACryptoServiceProvider LoadPublicKey(object pem)
        {
            // Each marker string is removed wherever it appears, then Trim runs; what remains must
            // be valid base64, or FromBase64String throws FormatException.
            string base64 = ((string)pem)
                .Replace(ResolveString(257018), string.Empty)
                .Replace(ResolveString(257074), string.Empty)
                .Replace(ResolveString(157958), string.Empty)
                .Replace(ResolveString(157964), string.Empty)
                .Trim();
            byte[] der = Convert.FromBase64String(base64);
            DerReader reader = new DerReader(der);
            reader.ReadSequence(spki =>
            {
                spki.ReadSequence(algorithm =>
                {
                    algorithm.ReadObjectIdentifier();
                    // The NULL parameter is optional, so it is read only when bytes remain in the
                    // algorithm sequence.
                    if (algorithm.HasRemaining)
                        algorithm.ReadNull();
                });
                byte[] keyBits = spki.ReadBitString();
                DerReader keyReader = new DerReader(keyBits);
                RSAParameters parameters = default(RSAParameters);
                keyReader.ReadSequence(rsa =>
                {
                    // DER integers carry a leading zero when the high bit is set, as in 00 C3;
                    // ImportParameters takes unsigned big-endian bytes, so that zero is dropped.
                    parameters.Modulus = ToUnsignedBytes(rsa.ReadInteger());
                    parameters.Exponent = ToUnsignedBytes(rsa.ReadInteger());
                });
                RSACryptoServiceProvider provider = new RSACryptoServiceProvider();
                provider.ImportParameters(parameters);
                // ReadSequence takes an Action, so the lambda cannot return the provider; it is
                // stored here and read back after the call.
                loadedKey = provider;
            });
            return loadedKey;
        }

        private static byte[] ToUnsignedBytes(byte[] value)
        {
            // A single byte, even 00, is kept, and only one leading zero is removed, so 00 00 7F
            // becomes 00 7F.
            if (value.Length <= 1 || value[0] != 0)
                return value;

            byte[] trimmed = new byte[value.Length - 1];
            Buffer.BlockCopy(value, 1, trimmed, 0, trimmed.Length);
            return trimmed;
        }

        private static string ResolveString(int id)
        {
            return (string)Resources2.ResourceStrings.GetString(id);
        }

        private sealed class DerReader
        {
            private readonly byte[] data;
            private int position;

            public DerReader(byte[] data)
            {
                this.data = data;
            }

            public bool HasRemaining
            {
                get { return position < data.Length; }
            }

            public void ReadSequence(Action<DerReader> action)
            {
                // 48 is the DER SEQUENCE tag; the action gets a fresh reader over just this
                // content, so its position starts at zero and cannot pass the element's end.
                byte[] content = ReadElement(48);
                action(new DerReader(content));
            }

            public string ReadObjectIdentifier()
            {
                ReadElement(6);
                // The identifier bytes are consumed but never decoded.
                return string.Empty;
            }

            public void ReadNull()
            {
                ReadElement(5);
            }

            public byte[] ReadBitString()
            {
                byte[] content = ReadElement(3);
                // The first content byte counts unused bits and is skipped, so 03 03 00 AB CD
                // yields AB CD.
                if (content.Length == 0)
                    return content;

                byte[] bits = new byte[content.Length - 1];
                Buffer.BlockCopy(content, 1, bits, 0, bits.Length);
                return bits;
            }

            public byte[] ReadInteger()
            {
                return ReadElement(2);
            }

            private byte[] ReadElement(int tag)
            {
                // The tag byte is consumed even when it does not match.
                if (position >= data.Length || data[position++] != tag)
                    throw new InvalidOperationException(ResolveString(273914));

                int length = ReadLength();
                if (length < 0 || position + length > data.Length)
                    throw new InvalidOperationException(ResolveString(273970));

                byte[] content = new byte[length];
                Buffer.BlockCopy(data, position, content, 0, length);
                position += length;
                return content;
            }

            private int ReadLength()
            {
                int first = data[position++];
                // A clear high bit means this byte is the length itself.
                if ((first & 128) == 0)
                    return first;

                // Long form: the low seven bits count the following big-endian length bytes, so 82
                // 01 0A gives 266.
                int count = first & 127;
                int length = 0;
                for (int index = 0; index < count; index++)
                    length = (length << 8) | data[position++];

                return length;
            }
        }
    }
}
