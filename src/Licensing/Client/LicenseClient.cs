/*
 * Sends licensing requests to a remote HTTP service as JSON and turns the replies into LicenseInfo
 * or LicenseStatus objects. Each public method builds a string-keyed payload whose field names,
 * endpoint paths and fixed values come from Resources2.ResourceStrings by number. It passes the
 * payload to SendRequest, which serializes it, sends it to the base URL plus a fixed path segment
 * plus the endpoint, and parses the reply into a dictionary. Selected reply fields are then read
 * through GetValue, which never returns null. HTTP failures surface either as a WebException
 * (server errors, 408, 429) or as a LicenseException carrying the server's message. The base URL
 * is fixed when the client is constructed.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;
using System.IO;
namespace Licensing.Client
{
    internal sealed class LicenseClient
    {
        /// <summary>
        /// One serializer is shared by every instance and every call; it writes the payloads and
        /// parses both success bodies and error bodies.
        /// </summary>
        private static readonly JavaScriptSerializer serializer =
            new JavaScriptSerializer();

        /// <summary>
        /// Written only by the constructor through the private setter, so it stays the same for the
        /// life of the instance.
        /// </summary>
        private string baseUrl;

        public string GetBaseUrl()
        {
            return baseUrl;
        }

        private void SetBaseUrl(string value)
        {
            baseUrl = value;
        }

        /// <summary>
        /// The base URL always comes from GetDefaultBaseUrl; there is no constructor that accepts
        /// another one.
        /// </summary>
        public LicenseClient()
        {
            SetBaseUrl(
                GetDefaultBaseUrl()
            );
        }

        /// <summary>
        /// The payload holds the key, the executing assembly's version, the machine name, a fixed
        /// resource value, the device id and the OS version string. The reply's token and public
        /// key fields are copied out, and either comes back as an empty string when the reply lacks
        /// it or holds null, so callers should test for empty rather than null. Exceptions from
        /// SendRequest pass through unchanged.
        /// </summary>
        public Licensing.Models.LicenseInfo ActivateLicense(string licenseKey, string deviceId)
        {
            Dictionary<string, object> payload =
                new Dictionary<
                    string,
                    object
                >();

            payload[
                Resources2.ResourceStrings.GetString(
                    250218
                )
            ] = licenseKey;

            payload[
                Resources2.ResourceStrings.GetString(
                    249700
                )
            ] = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            payload[
                Resources2.ResourceStrings.GetString(
                    250244
                )
            ] = Environment.MachineName;

            // The value is itself a resource string; ValidateLicense sends the same key/value
            // pair.
            payload[
                Resources2.ResourceStrings.GetString(
                    249658
                )
            ] = Resources2.ResourceStrings.GetString(
                249676
            );

            payload[
                Resources2.ResourceStrings.GetString(
                    249780
                )
            ] = deviceId;

            payload[
                Resources2.ResourceStrings.GetString(
                    249940
                )
            ] = Environment.OSVersion.VersionString;

            Dictionary<
                string,
                object
            > response =
                SendRequest(
                    Resources2.ResourceStrings.GetString(
                        250272
                    ),
                    payload
                );

            Licensing.Models.LicenseInfo info =
                new Licensing.Models.LicenseInfo();

            // The same resource key names the token field in the activate, validate and refresh
            // replies and in the request payloads that carry a token.
            info.LicenseToken =
                GetValue(
                    response,
                    Resources2.ResourceStrings.GetString(
                        250292
                    )
                );

            info.PublicKeyPem =
                GetValue(
                    response,
                    Resources2.ResourceStrings.GetString(
                        250322
                    )
                );

            return info;
        }

        /// <summary>
        /// This works like ActivateLicense but also sends the credential, the major version number
        /// and the UI culture name, and it uses its own endpoint. It builds the result from the
        /// reply in the same way.
        /// </summary>
        public Licensing.Models.LicenseInfo ValidateLicense(string licenseKey, string credential, string deviceId)
        {
            Dictionary<
                string,
                object
            > payload =
                new Dictionary<
                    string,
                    object
                >();

            payload[
                Resources2.ResourceStrings.GetString(
                    250346
                )
            ] = licenseKey;

            payload[
                Resources2.ResourceStrings.GetString(
                    250370
                )
            ] = credential;

            payload[
                Resources2.ResourceStrings.GetString(
                    249700
                )
            ] = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            payload[
                Resources2.ResourceStrings.GetString(
                    250244
                )
            ] = Environment.MachineName;

            payload[
                Resources2.ResourceStrings.GetString(
                    250404
                )
            ] = Math.Max(
                1,
                System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major
            );

            payload[
                Resources2.ResourceStrings.GetString(
                    249780
                )
            ] = deviceId;

            payload[
                Resources2.ResourceStrings.GetString(
                    249658
                )
            ] = Resources2.ResourceStrings.GetString(
                249676
            );

            payload[
                Resources2.ResourceStrings.GetString(
                    249940
                )
            ] = Environment.OSVersion.VersionString;

            payload[
                Resources2.ResourceStrings.GetString(
                    250434
                )
            ] = Localization.CultureSettings.GetUiCultureName();

            Dictionary<
                string,
                object
            > response =
                SendRequest(
                    Resources2.ResourceStrings.GetString(
                        250450
                    ),
                    payload
                );

            Licensing.Models.LicenseInfo info =
                new Licensing.Models.LicenseInfo();

            info.LicenseToken =
                GetValue(
                    response,
                    Resources2.ResourceStrings.GetString(
                        250292
                    )
                );

            info.PublicKeyPem =
                GetValue(
                    response,
                    Resources2.ResourceStrings.GetString(
                        250322
                    )
                );

            return info;
        }

        /// <summary>
        /// Only LicenseToken is filled from the reply, so PublicKeyPem keeps the auto-property
        /// default of null. This differs from the empty-string results of the other methods.
        /// </summary>
        public Licensing.Models.LicenseInfo RefreshLicense(string licenseToken, string deviceId)
        {
            Dictionary<
                string,
                object
            > payload =
                new Dictionary<
                    string,
                    object
                >();

            // The token goes under the same key that the server uses for the token in its replies.
            payload[
                Resources2.ResourceStrings.GetString(
                    250292
                )
            ] = licenseToken;

            payload[
                Resources2.ResourceStrings.GetString(
                    249700
                )
            ] = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            payload[
                Resources2.ResourceStrings.GetString(
                    249780
                )
            ] = deviceId;

            Dictionary<
                string,
                object
            > response =
                SendRequest(
                    Resources2.ResourceStrings.GetString(
                        250476
                    ),
                    payload
                );

            Licensing.Models.LicenseInfo info =
                new Licensing.Models.LicenseInfo();

            info.LicenseToken =
                GetValue(
                    response,
                    Resources2.ResourceStrings.GetString(
                        250292
                    )
                );

            return info;
        }

        /// <summary>
        /// The reply is discarded, so success means only that SendRequest threw nothing.
        /// </summary>
        public void DeactivateLicense(string licenseToken, string deviceId)
        {
            Dictionary<
                string,
                object
            > payload =
                new Dictionary<
                    string,
                    object
                >();

            payload[
                Resources2.ResourceStrings.GetString(
                    250292
                )
            ] = licenseToken;

            payload[
                Resources2.ResourceStrings.GetString(
                    249780
                )
            ] = deviceId;

            SendRequest(
                Resources2.ResourceStrings.GetString(
                    250496
                ),
                payload
            );
        }

        /// <summary>
        /// Sends the token, version, machine name and device id, then reads a numeric code and a
        /// message from the reply. The message becomes empty when it is absent.
        /// </summary>
        public Licensing.Status.LicenseStatus GetLicenseStatus(string licenseToken, string deviceId)
        {
            Dictionary<
                string,
                object
            > payload =
                new Dictionary<
                    string,
                    object
                >();

            payload[
                Resources2.ResourceStrings.GetString(
                    250292
                )
            ] = licenseToken;

            payload[
                Resources2.ResourceStrings.GetString(
                    249700
                )
            ] = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            payload[
                Resources2.ResourceStrings.GetString(
                    250244
                )
            ] = Environment.MachineName;

            payload[
                Resources2.ResourceStrings.GetString(
                    249780
                )
            ] = deviceId;

            Dictionary<
                string,
                object
            > response =
                SendRequest(
                    Resources2.ResourceStrings.GetString(
                        250520
                    ),
                    payload
                );

            // This default survives only when the code field is missing or null.
            int code = 120;

            object rawValue;

            if (
                response.TryGetValue(
                    Resources2.ResourceStrings.GetString(
                        250550
                    ),
                    out rawValue
                )
            )
            {
                if (rawValue != null)
                {
                    // When parsing fails, int.TryParse writes 0 into code and overwrites the
                    // default. For example, "abc" or a non-integer value such as "1.5" yields 0,
                    // which the clamp below then raises to 30.
                    int.TryParse(
                        rawValue.ToString(),
                        out code
                    );
                }
            }

            Licensing.Status.LicenseStatus status =
                new Licensing.Status.LicenseStatus();

            // The message is read with the same key that ReportEvent and SubmitReport use for
            // their outgoing message.
            status.SetStatusMessage(
                GetValue(
                    response,
                    Resources2.ResourceStrings.GetString(
                        250606
                    )
                )
            );

            // The stored code is never below 30. For example, 15 becomes 30, a missing field gives
            // 120, and 200 stays 200.
            status.SetStatusCode(
                Math.Max(
                    30,
                    code
                )
            );

            return status;
        }

        /// <summary>
        /// Sends a message with the device id and the current UTC time, formatted with a format
        /// string taken from the resources. The reply is ignored.
        /// </summary>
        public void ReportEvent(string message, string deviceId)
        {
            Dictionary<
                string,
                object
            > payload =
                new Dictionary<
                    string,
                    object
                >();

            payload[
                Resources2.ResourceStrings.GetString(
                    250606
                )
            ] = message;

            payload[
                Resources2.ResourceStrings.GetString(
                    249780
                )
            ] = deviceId;

            payload[
                Resources2.ResourceStrings.GetString(
                    250630
                )
            ] = DateTime.UtcNow.ToString(
                Resources2.ResourceStrings.GetString(
                    156344
                )
            );

            SendRequest(
                Resources2.ResourceStrings.GetString(
                    250652
                ),
                payload
            );
        }

        /// <summary>
        /// Unlike ReportEvent, this sends only the message, with no device id or timestamp. The
        /// reply is ignored.
        /// </summary>
        public void SubmitReport(string message)
        {
            Dictionary<
                string,
                object
            > payload =
                new Dictionary<
                    string,
                    object
                >();

            payload[
                Resources2.ResourceStrings.GetString(
                    250606
                )
            ] = message;

            SendRequest(
                Resources2.ResourceStrings.GetString(
                    250690
                ),
                payload
            );
        }

        /// <summary>
        /// The single transport path for every public method. It serializes the payload, sends it
        /// and returns the parsed JSON object. On HTTP errors it maps the status to one of two
        /// exception types.
        /// </summary>
        private Dictionary<string, object> SendRequest(
            string endpoint,
            Dictionary<string, object> payload
        )
        {
            string json =
                serializer.Serialize(payload);

            // The body is encoded as UTF-8, so ContentLength below counts bytes rather than
            // characters.
            byte[] body =
                Encoding.UTF8.GetBytes(json);

            // TrimEnd removes every trailing '/' from the base URL before the fixed resource
            // segment and the endpoint are appended.
            HttpWebRequest request =
                (HttpWebRequest)
                    System.Net.WebRequest.Create(
                        GetBaseUrl().TrimEnd(
                            '/'
                        ) +
                        Resources2.ResourceStrings.GetString(
                            124080
                        ) +
                        endpoint
                    );

            request.Method =
                Resources2.ResourceStrings.GetString(
                    250106
                );

            request.ContentType =
                Resources2.ResourceStrings.GetString(
                    250118
                );

            // Both limits are 8000 ms. Timeout covers GetRequestStream and GetResponse, and
            // ReadWriteTimeout covers the stream reads and writes. A timeout raises a WebException
            // with no Response, which reaches the bare rethrow below.
            request.Timeout = 8000;

            request.ReadWriteTimeout = 8000;

            // ContentLength must be set before GetRequestStream opens the body stream.
            request.ContentLength =
                body.Length;

            try
            {
                using (
                    Stream requestStream =
                        request.GetRequestStream()
                )
                {
                    requestStream.Write(
                        body,
                        0,
                        body.Length
                    );
                }

                using (
                    HttpWebResponse response =
                        (HttpWebResponse)
                            request.GetResponse()
                )
                {
                    using (
                        StreamReader reader =
                            new StreamReader(
                                response.GetResponseStream(),
                                Encoding.UTF8
                            )
                    )
                    {
                        string text =
                            reader.ReadToEnd();

                        // This catch handles only WebException, so a parse failure from
                        // Deserialize reaches the caller as its own exception type.
                        return
                            serializer.Deserialize<
                                Dictionary<
                                    string,
                                    object
                                >
                            >(
                                text
                            );
                    }
                }
            }
            catch (WebException ex)
            {
                // GetResponse throws WebException both for non-success HTTP statuses and for
                // network failures. Only the former carry a Response to inspect.
                HttpWebResponse errorResponse =
                    ex.Response
                        as HttpWebResponse;

                if (errorResponse != null)
                {
                    string errorMessage = null;

                    int statusCode;

                    // Reading the error body is best effort. Any read or parse failure is
                    // swallowed, so errorMessage stays null and the status name is used instead.
                    try
                    {
                        using (
                            StreamReader errorReader =
                                new StreamReader(
                                    errorResponse.GetResponseStream(),
                                    Encoding.UTF8
                                )
                        )
                        {
                            string errorText =
                                errorReader.ReadToEnd();

                            Dictionary<
                                string,
                                object
                            > errorData =
                                serializer.Deserialize<
                                    Dictionary<
                                        string,
                                        object
                                    >
                                >(
                                    errorText
                                );

                            // The error message is read with its own resource key, which differs
                            // from the key GetLicenseStatus reads.
                            errorMessage =
                                GetValue(
                                    errorData,
                                    Resources2.ResourceStrings.GetString(
                                        192346
                                    )
                                );
                        }
                    }
                    catch
                    {
                    }

                    statusCode =
                        (int)errorResponse.StatusCode;

                    // Server errors (500 and up), 408 and 429 are rethrown as a WebException that
                    // wraps the original exception and the response. In this branch the parsed
                    // message is dropped. For example, 503 gives a WebException, while 404 gives a
                    // LicenseException.
                    if (
                        statusCode >= 500 ||
                        statusCode == 408 ||
                        statusCode == 429
                    )
                    {
                        throw new WebException(
                            Resources2.ResourceStrings.GetString(
                                250716
                            ),
                            ex,
                            System.Net.WebExceptionStatus.ProtocolError,
                            errorResponse
                        );
                    }

                    // The server's message is preferred. Without one, the HttpStatusCode enum name
                    // is used, for example 403 becomes "Forbidden".
                    throw new Licensing.Errors.LicenseException(
                        string.IsNullOrEmpty(
                            errorMessage
                        )
                            ? errorResponse.StatusCode.ToString()
                            : errorMessage
                    );
                }

                // Failures with no HTTP response, such as DNS, connection or timeout errors, are
                // rethrown with their original stack.
                throw;
            }
        }

        /// <summary>
        /// This is the constructor's only source for the base URL.
        /// </summary>
        private static string GetDefaultBaseUrl()
        {
            return
                Resources2.ResourceStrings.GetString(
                    250804
                );
        }

        /// <summary>
        /// Returns an empty string when the key is absent or maps to null. Otherwise it returns
        /// value.ToString(), so JSON numbers and booleans come back as text. The key is cast to
        /// string, so a key of any other type throws InvalidCastException.
        /// </summary>
        private static string GetValue(
            Dictionary<string, object> data,
            object key
        )
        {
            object value;

            if (
                !data.TryGetValue(
                    (string)key,
                    out value
                ) ||
                value == null
            )
            {
                return
                    string.Empty;
            }

            return
                value.ToString();
        }
    }
}
