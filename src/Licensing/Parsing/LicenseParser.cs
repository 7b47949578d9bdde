/*
 * Turns a signed licence key of the form payload.signature into a LicenseInfo. ParseLicense checks
 * that both inputs are non-empty and splits the key at '.'. It then verifies an RSA signature over
 * the ASCII text of the payload part, using a key from PublicKeyLoading.RsaKeyLoader. Only after
 * that does it base64url-decode the payload as UTF-8 JSON and copy its values into a new
 * LicenseInfo. The Get*Value helpers turn missing or malformed JSON values into empty strings,
 * zero, false or an empty list instead of failing; error messages come from
 * Resources2.ResourceStrings by numeric id, and one JavaScriptSerializer built in the static
 * constructor serves every call.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Web.Script.Serialization;
using Licensing.Model;

namespace Licensing.Parsing
{
    internal static class LicenseParser
    {
        /// <summary>
        /// Typed as object and cast at its one use in ParseLicense; it is created once in the
        /// static constructor, after InitializeDependencies has run.
        /// </summary>
        private static readonly object Serializer;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static LicenseInfo ParseLicense(object licenseKey, object publicKey)
        {
            // A null or empty key or public key fails here before any decoding; IsEmpty casts to
            // string, so a non-string argument throws InvalidCastException instead.
            if (IsEmpty(licenseKey))
            {
                throw new InvalidOperationException((string)LookupString(255236));
            }
            if (IsEmpty(publicKey))
            {
                throw new InvalidOperationException((string)LookupString(255284));
            }
            // The key must contain exactly one '.': "abc" gives one part and "a.b.c" gives three,
            // and both are rejected, while "a." gives two parts with the second empty.
            string[] parts = (string[])SplitString(licenseKey, new char[] { '.' });
            if (parts.Length != 2)
            {
                throw new InvalidOperationException((string)LookupString(255326));
            }
            // The signature covers the encoded payload text as ASCII bytes, not the decoded JSON,
            // so the payload part must reach the verifier exactly as it appears in the key.
            byte[] signedData = (byte[])GetBytes3(GetAsciiEncoding(), parts[0]);
            // The signature part is base64url text and is decoded the same way as the payload.
            byte[] signature = (byte[])DecodeBase64Bytes(parts[1]);
            // Loaded outside the try block, so if loading throws there is no provider to dispose.
            RSACryptoServiceProvider rsa = (RSACryptoServiceProvider)GetRsaProvider(publicKey);
            try
            {
                // The hash algorithm name is read from the resource table and mapped to an OID,
                // which VerifyData takes as its hash selector; a false result aborts before any
                // payload is parsed.
                if (!VerifySignature(rsa, signedData, GetHashOid(LookupString(255388)), signature))
                {
                    throw new InvalidOperationException((string)LookupString(255404));
                }
            }
            finally
            {
                // Disposed whether verification passed, failed or threw, and always before the
                // JSON work starts.
                if (rsa != null) DisposeObject(rsa);
            }
            // parts[0] is decoded a second time here, now as payload bytes, and read as UTF-8
            // text.
            string json = (string)BytesToString(GetUtf8Encoding(), DecodeBase64Bytes(parts[0]));
            // Invalid JSON makes the deserializer throw, and that exception is not caught here.
            Dictionary<string, object> values = ((JavaScriptSerializer)Serializer).Deserialize<Dictionary<string, object>>(json);
            LicenseInfo license = new LicenseInfo();
            // Keeps the key string exactly as passed in, signature included.
            AssignRawData(license, licenseKey);
            AssignProduct(license, GetStringValue(values, LookupString(249658)));
            AssignCustomer(license, GetStringValue(values, LookupString(249726)));
            AssignEmail(license, GetStringValue(values, LookupString(249750)));
            AssignOrganization(license, GetStringValue(values, LookupString(255460)));
            AssignLicenseType(license, GetStringValue(values, LookupString(255480)));
            AssignEdition(license, GetStringValue(values, LookupString(255508)));
            AssignSerialNumber(license, GetStringValue(values, LookupString(249780)));
            // Each date key is read as text and then parsed; a missing key gives an empty string,
            // which ParseUtcDate turns into DateTime.MinValue.
            AssignIssuedDate(license, ParseUtcDateValue(GetStringValue(values, LookupString(255526))));
            AssignExpiryDate(license, ParseUtcDateValue(GetStringValue(values, LookupString(255550))));
            AssignMaintenanceDate(license, ParseUtcDateValue(GetStringValue(values, LookupString(255598))));
            // Counts fall back to 0 for missing or non-integer values, so a licence without a seat
            // key parses with a seat count of 0.
            AssignSeatCount(license, GetIntValue(values, LookupString(255620)));
            AssignMaxUsers(license, GetIntValue(values, LookupString(255644)));
            AssignRevision(license, GetIntValue(values, LookupString(250404)));
            AssignIsTrial(license, GetBoolValue(values, LookupString(255680)));
            // Set directly rather than through an Assign helper, this replaces the empty list the
            // constructor made; GetStringList returns a new non-null list on every path.
            license.SetFeatures(GetStringList(values, LookupString(255732)));
            return license;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static DateTime ParseUtcDate(object value)
        {
            // A null format provider means the current culture's date rules apply; text carrying
            // an offset such as +02:00 is shifted to UTC during parsing.
            if (!DateTime.TryParse((string)value, null, System.Globalization.DateTimeStyles.AdjustToUniversal, out DateTime num))
            {
                // Empty, missing or unreadable text yields DateTime.MinValue rather than an
                // exception.
                return DateTime.MinValue;
            }
            return num.ToUniversalTime();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GetStringValue(Dictionary<string, object> values, object key)
        {
            // A missing key and a JSON null both become an empty string; any other value, numbers
            // and booleans included, becomes text through ToString, so JSON true gives "True".
            if (!values.TryGetValue((string)key, out object obj) || obj == null)
            {
                return string.Empty;
            }
            return obj.ToString();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static int GetIntValue(Dictionary<string, object> values, object key)
        {
            if (!values.TryGetValue((string)key, out object obj) || obj == null)
            {
                return 0;
            }
            // Works from the text form of the value: 5 or "5" gives 5, while 2.5, "abc" or a
            // number beyond the int range gives 0.
            if (!int.TryParse(obj.ToString(), out int result))
            {
                return 0;
            }
            return result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool GetBoolValue(Dictionary<string, object> values, object key)
        {
            if (!values.TryGetValue((string)key, out object obj) || obj == null)
            {
                return false;
            }
            // JSON true and strings such as "true" or "False" parse directly, since bool.TryParse
            // ignores case.
            if (bool.TryParse(obj.ToString(), out bool result))
            {
                return result;
            }
            // Numbers are accepted as a fallback: 0 gives false and any other integer, such as 1
            // or -3, gives true; anything else gives false.
            if (int.TryParse(obj.ToString(), out int num))
            {
                return num != 0;
            }
            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static List<string> GetStringList(Dictionary<string, object> values, object key)
        {
            // Every exit returns this fresh list, so callers never receive null.
            List<string> list = new List<string>();
            if (!values.TryGetValue((string)key, out object obj) || obj == null)
            {
                return list;
            }
            // A string is an IEnumerable of characters, so it is excluded explicitly; a single
            // string value therefore gives an empty list rather than one item per letter.
            if (!(obj is System.Collections.IEnumerable enumerable) || obj is string)
            {
                return list;
            }
            foreach (object item in enumerable)
            {
                // Null entries are dropped and every other entry is stored in its ToString form,
                // so [1, null, "x"] gives "1" and "x".
                if (item != null)
                {
                    list.Add(item.ToString());
                }
            }
            return list;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static byte[] DecodeBase64Url(object value)
        {
            // Maps the base64url alphabet back to standard base64 by turning '-' into '+' and '_'
            // into '/'.
            string txt = (string)ReplaceChars(ReplaceChars(value, '-', '+'), '_', '/');
            // Base64 text must be a multiple of four characters long; a 22-character input has
            // remainder 2 and a 23-character one remainder 3, and each remainder gets its own
            // padding suffix from the resource table.
            int num = GetLength(txt) % 4;
            if (num == 2)
            {
                txt = (string)ConcatStrings(txt, LookupString(255752));
            }
            else if (num == 3)
            {
                txt = (string)ConcatStrings(txt, LookupString(255760));
            }
            // Remainders 0 and 1 pass through unchanged, so Convert.FromBase64String decides
            // whether such text is valid.
            return (byte[])ConvertFromBase64(txt);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static LicenseParser()
        {
            // Runs the bootstrapper before the serializer exists, once, the first time the type is
            // used.
            InitializeDependencies();
            Serializer = new JavaScriptSerializer();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool IsEmpty(object value)
        {
            // Casts before testing, so null counts as empty but a non-string object throws.
            return string.IsNullOrEmpty((string)value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object LookupString(int id)
        {
            return Resources2.ResourceStrings.GetString(id);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object SplitString(object value, object separators)
        {
            return ((string)value).Split((char[])separators);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetAsciiEncoding()
        {
            return Encoding.ASCII;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetBytes3(object encoding, object text)
        {
            // Encoding.ASCII turns any character above 127 into '?', so the verified bytes match
            // the key text only when that text is plain ASCII.
            return ((Encoding)encoding).GetBytes((string)text);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object DecodeBase64Bytes(object value)
        {
            return DecodeBase64Url(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetRsaProvider(object publicKey)
        {
            // ParseLicense owns the returned provider and disposes it after verification.
            return PublicKeyLoading.RsaKeyLoader.LoadPublicKey(publicKey);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetHashOid(object name)
        {
            // Returns null when CryptoConfig does not know the name.
            return CryptoConfig.MapNameToOID((string)name);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static bool VerifySignature(object rsa, object data, object hashAlgorithm, object signature)
        {
            // A signature that does not match gives false rather than an exception.
            return ((RSACryptoServiceProvider)rsa).VerifyData((byte[])data, hashAlgorithm, (byte[])signature);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void DisposeObject(object value)
        {
            ((IDisposable)value).Dispose();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object GetUtf8Encoding()
        {
            return Encoding.UTF8;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object BytesToString(object encoding, object bytes)
        {
            // Encoding.UTF8 replaces invalid byte sequences instead of rejecting them.
            return ((Encoding)encoding).GetString((byte[])bytes);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AssignRawData(object license, object value)
        {
            ((LicenseInfo)license).SetRawData((string)value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AssignProduct(object license, object value)
        {
            ((LicenseInfo)license).SetProduct((string)value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AssignCustomer(object license, object value)
        {
            ((LicenseInfo)license).SetCustomer((string)value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AssignEmail(object license, object value)
        {
            ((LicenseInfo)license).SetEmail((string)value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AssignOrganization(object license, object value)
        {
            ((LicenseInfo)license).SetOrganization((string)value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AssignLicenseType(object license, object value)
        {
            ((LicenseInfo)license).LicenseType = (string)value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AssignEdition(object license, object value)
        {
            ((LicenseInfo)license).SetEdition((string)value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AssignSerialNumber(object license, object value)
        {
            ((LicenseInfo)license).SetSerialNumber((string)value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static DateTime ParseUtcDateValue(object value)
        {
            return ParseUtcDate(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AssignIssuedDate(object license, DateTime value)
        {
            ((LicenseInfo)license).SetIssuedDate(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AssignExpiryDate(object license, DateTime value)
        {
            ((LicenseInfo)license).SetExpiryDate(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AssignMaintenanceDate(object license, DateTime value)
        {
            ((LicenseInfo)license).SetMaintenanceDate(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AssignSeatCount(object license, int value)
        {
            ((LicenseInfo)license).SetSeatCount(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AssignMaxUsers(object license, int value)
        {
            ((LicenseInfo)license).SetMaxUsers(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AssignRevision(object license, int value)
        {
            ((LicenseInfo)license).SetRevision(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void AssignIsTrial(object license, bool value)
        {
            ((LicenseInfo)license).SetIsTrial(value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ReplaceChars(object value, char oldChar, char newChar)
        {
            return ((string)value).Replace(oldChar, newChar);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static int GetLength(object value)
        {
            return ((string)value).Length;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static object ConvertFromBase64(object value)
        {
            return Convert.FromBase64String((string)value);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void InitializeDependencies()
        {
            // This is the same initializer that LicenseInfo's constructor calls; here it runs from
            // the static constructor.
            Diagnostics2.Bootstrapper.Initialize();
        }
    }
}
