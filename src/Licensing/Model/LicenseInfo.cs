/*
 * Holds the fields of one license as plain private storage. Each field is read and written through
 * a matching get/set method pair, except LicenseType, which is a property. No setter validates or
 * converts its value, so ranges and defaults come from whoever fills the object; in LicenseParser
 * that is ParseLicense. Construction first runs Diagnostics2.Bootstrapper.Initialize and then
 * gives the instance an empty feature list, so a new object starts with non-null features until
 * SetFeatures stores something else.
 */
using System;
using System.Collections.Generic;

namespace Licensing.Model
{
    internal sealed partial class LicenseInfo
    {
        /// <summary>
        /// Text fields are null on a new object; ParseLicense instead stores an empty string for
        /// any key that is missing from the payload or holds JSON null.
        /// </summary>
        private string product;
        private string customer;
        private string email;
        private string organization;
        private string licenseType;
        private string edition;
        private string serialNumber;
        /// <summary>
        /// Dates are DateTime.MinValue on a new object, which is also what ParseLicense stores when
        /// the payload value is missing or does not parse.
        /// </summary>
        private DateTime issuedDate;
        private DateTime expiryDate;
        private DateTime maintenanceDate;
        /// <summary>
        /// Counts are 0 by default, and ParseLicense also stores 0 for a missing, null or
        /// non-integer value, so 0 cannot be told apart from an explicit zero.
        /// </summary>
        private int seatCount;
        private int maxUsers;
        private int revision;

        /// <summary>
        /// False by default, and also when the payload value is missing or is neither a boolean nor
        /// an integer.
        /// </summary>
        private bool isTrial;
        /// <summary>
        /// Created empty by InitializeInstance; SetFeatures replaces this reference rather than
        /// copying items into it.
        /// </summary>
        private List<string> features;
        /// <summary>
        /// ParseLicense stores here the whole licence key string it was given, signature part
        /// included, not the decoded payload.
        /// </summary>
        private string rawData;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public string GetProduct()
        {
            return product;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetProduct(string value)
        {
            // Setters accept any value, null included; nothing is trimmed or checked here.
            product = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public string GetCustomer()
        {
            return customer;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetCustomer(string value)
        {
            customer = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public string GetEmail()
        {
            return email;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetEmail(string value)
        {
            email = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public string GetOrganization()
        {
            return organization;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetOrganization(string value)
        {
            organization = value;
        }

        /// <summary>
        /// Unlike the other fields this one is exposed as a property, but its accessors read and
        /// write the field just as directly as the method pairs do.
        /// </summary>
        public string LicenseType
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return licenseType; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set { licenseType = value; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public string GetEdition()
        {
            return edition;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetEdition(string value)
        {
            edition = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public string GetSerialNumber()
        {
            return serialNumber;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetSerialNumber(string value)
        {
            serialNumber = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public DateTime GetIssuedDate()
        {
            // Dates are returned exactly as stored; this class never compares them with the
            // current time or with each other.
            return issuedDate;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetIssuedDate(DateTime value)
        {
            issuedDate = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public DateTime GetExpiryDate()
        {
            return expiryDate;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetExpiryDate(DateTime value)
        {
            expiryDate = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public DateTime GetMaintenanceDate()
        {
            return maintenanceDate;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetMaintenanceDate(DateTime value)
        {
            maintenanceDate = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public int GetSeatCount()
        {
            // Seat count and maximum users are separate fields, and nothing here enforces any
            // relation between them.
            return seatCount;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetSeatCount(int value)
        {
            seatCount = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public int GetMaxUsers()
        {
            return maxUsers;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetMaxUsers(int value)
        {
            maxUsers = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public int GetRevision()
        {
            return revision;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetRevision(int value)
        {
            revision = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public bool GetIsTrial()
        {
            return isTrial;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetIsTrial(bool value)
        {
            isTrial = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public List<string> GetFeatures()
        {
            // Returns the stored list itself, so adding or removing items through the result
            // changes this license.
            return features;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetFeatures(List<string> value)
        {
            // Stores the caller's list by reference, so later changes to that list show through
            // GetFeatures; a null argument replaces the empty list created at construction.
            features = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public string GetRawData()
        {
            return rawData;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.Runtime.CompilerServices.SpecialName]
        public void SetRawData(string value)
        {
            rawData = value;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public LicenseInfo()
        {
            // The bootstrapper call runs before the feature list exists, and it runs again for
            // every instance created, not once per type.
            InitializeRuntime();
            InitializeInstance(this);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        internal static void InitializeRuntime()
        {
            // LicenseParser's static constructor calls this same initializer through its
            // InitializeDependencies method.
            Diagnostics2.Bootstrapper.Initialize();
        }

        /// <summary>
        /// The instance initialiser: a new licence has an empty feature list.
        /// </summary>
        internal static void InitializeInstance(LicenseInfo license)
        {
            // Each instance gets its own new list, so two licenses share feature storage only if
            // SetFeatures is handed the same list for both.
            license.features = new List<string>();
        }
    }
}
