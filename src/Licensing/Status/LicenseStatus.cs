/*
 * Mutable holder for the message and numeric code that LicenseClient.GetLicenseStatus reads from
 * the server, accessed through paired getter and setter methods.
 */
namespace Licensing.Status
{
    internal sealed class LicenseStatus
    {
        private string statusMessage;

        /// <summary>
        /// Stays 0 until set. Values set by GetLicenseStatus are already clamped to at least 30.
        /// </summary>
        private int statusCode;

        public string GetStatusMessage()
        {
            return statusMessage;
        }

        public void SetStatusMessage(string value)
        {
            statusMessage = value;
        }

        public int GetStatusCode()
        {
            return statusCode;
        }

        public void SetStatusCode(int value)
        {
            statusCode = value;
        }
    }
}
