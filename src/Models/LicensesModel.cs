/*
 * Holds one license record: registration code, owning company, licensee names, key, renewal and
 * version text, numeric counts and types, flags and dates. Each string property except
 * RegistrationCode stores null or a single space as an empty string, so a value that was assigned
 * never reads back as null or " ". These strings still read as null until first assigned, because
 * their backing fields start null and only the setters normalise. The non-string members are plain
 * auto-properties with no checks.
 */
namespace AscentFunctions.Models
{
    // this is DTO for reading licenses from AWS -
    internal class LicensesModel
    {
        private string _firstName;
        private string _middleName;
        private string _lastName;
        private string _encryptionKey;
        private string _saRenewalRate;
        private string _ascentVersion;

        public string RegistrationCode { get; set; }
		/// <summary>
		/// Backing store for CompanyID, declared as a private auto-property rather than a field;
		/// the public wrapper below is the only code that writes it.
		/// </summary>
		private string _companyID { get; set; }
        /// <summary>
        /// Same rule as the other strings: null or " " becomes "", so "ABC" stays "ABC" while " "
        /// reads back as "".
        /// </summary>
        public string CompanyID
        {
            get
            {
                if (_companyID == " ") return "";
                else return _companyID;
            }
            set
            {
                if (value == null || value == " ") _companyID = "";
                else _companyID = value;
            }
        }
        public string FirstName
        {
            get
            {
                if (_firstName == " ") return "";
                else return _firstName;
            }
            set
            {
                if (value == null || value == " ") _firstName = "";
                else _firstName = value;
            }
        }
        public string MiddleName
        {
            get
            {
                if (_middleName == " ") return "";
                else return _middleName;
            }
            set
            {
                if (value == null || value == " ") _middleName = "";
                else _middleName = value;
            }
        }
        public string LastName
        {
            get
            {
                if (_lastName == " ") return "";
                else return _lastName;
            }
            set
            {
                if (value == null || value == " ") _lastName = "";
                else _lastName = value;
            }
        }
        /// <summary>
        /// Only a value that is exactly one space is blanked; "  " with two spaces or " x" is
        /// stored unchanged.
        /// </summary>
        public string EncryptionKey
        {
            get
            {
                if (_encryptionKey == " ") return "";
                else return _encryptionKey;
            }
            set
            {
                if (value == null || value == " ") _encryptionKey = "";
                else _encryptionKey = value;
            }
        }
        public string SARenewalRate
        {
            get
            {
                if (_saRenewalRate == " ") return "";
                else return _saRenewalRate;
            }
            set
            {
                if (value == null || value == " ") _saRenewalRate = "";
                else _saRenewalRate = value;
            }
        }
        /// <summary>
        /// Stored as text, so any version format passes through as given, with no parsing or
        /// checks.
        /// </summary>
        public string AscentVersion
        {
            get
            {
                if (_ascentVersion == " ") return "";
                else return _ascentVersion;
            }
            set
            {
                if (value == null || value == " ") _ascentVersion = "";
                else _ascentVersion = value;
            }
        }

        /// <summary>
        /// The int members default to 0 when not set, and no range is checked.
        /// </summary>
        public int InstancesAllowed { get; set; }
        public int RegistrationType { get; set; }

        public int RenewalType { get; set; }


        public bool Restricted { get; set; }
        public bool ISNOrderRequired { get; set; }
        public bool Owner { get; set; }
        public bool Expires { get; set; }

		/// <summary>
		/// Unset dates hold DateTime.MinValue, and nothing here ties ExpirationDate to the Expires
		/// flag.
		/// </summary>
		public System.DateTime ExpirationDate { get; set; }
		public System.DateTime LastAccess { get; set; }
		public System.DateTime SAExpiration { get; set; }

		public LicensesModel() { }
    }
}
