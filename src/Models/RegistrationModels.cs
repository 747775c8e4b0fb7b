/*
 * Holds plain data shapes for registrations, registration companies, template-store entries,
 * machine instances and licenses, each with a list wrapper that carries an array of them in Items.
 * Most string properties sit over a private backing member and share one normalization: the setter
 * stores "" when given null or exactly one space, and the getter returns "" when the stored value
 * is exactly one space. The types hold no shared state and call nothing on one another, so
 * properties can be set in any order and each value stands alone. Non-string members are plain
 * auto-properties that keep their type's default until assigned.
 */
using System;

namespace AscentFunctions.Models
{
    /// <summary>
    /// Carries one registration record: name parts, company fields, licensing numbers, flags and
    /// dates. Only the string properties backed by underscore members are normalized;
    /// RegistrationCode and CompanyName keep whatever they are given, null included.
    /// </summary>
    internal class RegistrationModel
    {
        /// <summary>
        /// Backing fields start as null, so reading a property before any set returns null rather
        /// than ""; only after a set is the value non-null.
        /// </summary>
        private string _firstName;
        private string _middleName;
        private string _lastName;
        private string _encryptionKey;
        private string _saRenewalRate;
        private string _ascentVersion;

        /// <summary>
        /// Plain auto-property with no normalization, so setting null or " " keeps that exact
        /// value.
        /// </summary>
        public string RegistrationCode { get;set; }
        /// <summary>
        /// Backing value for CompanyID, declared as a private auto-property rather than a field; it
        /// starts as null like the backing fields above.
        /// </summary>
        private string _companyID {get;set; }
        public string CompanyID
        {
            get
            {
                // The check is exact string equality, so only a single space becomes ""; "  " (two
                // spaces) or " 42" come back unchanged.
                if (_companyID == " ")
                    return "";
                else
                    return _companyID;
            }
            set
            {
                // Worked cases: setting null stores "", setting " " stores "", and setting "A1 "
                // stores "A1 " as is, since no trimming is done.
                if (value == null || value == " ")
                    _companyID = "";
                else
                    _companyID = value;
            }
        }
        /// <summary>
        /// FirstName, MiddleName and LastName each repeat the CompanyID pattern over their own
        /// backing field; changing the normalization means changing every copy, including the
        /// matching ones in LicenseModel, or the classes will treat the same input differently.
        /// </summary>
        public string FirstName
        {
            get
            {
                if (_firstName == " ")
                    return "";
                else
                    return _firstName; 
            }
            set
            {
                if (value == null || value == " ")
                    _firstName = "";
                else
                    _firstName = value;
            }
        }
        public string MiddleName      
        { 
            get
            {
                if (_middleName == " ")
                    return "";
                else
                    return _middleName;
            }
            set
            {
                if (value == null || value == " ")
                    _middleName = "";
                else
                    _middleName = value;
            }
        }
        public string LastName       
        { 
            get
            {
                if (_lastName == " ")
                    return "";
                else
                    return _lastName;
            }
            set
            {
                if (value == null || value == " ")
                    _lastName = "";
                else
                    _lastName = value;
            }
        }
        /// <summary>
        /// After any set, a key assigned null reads back as "", so a cleared key and an empty one
        /// look the same to callers.
        /// </summary>
        public string EncryptionKey  
        { 
            get
            {
                if (_encryptionKey == " ")
                    return "";
                else
                    return _encryptionKey;
            }
            set
            {
                if (value == null || value == " ")
                    _encryptionKey = "";
                else
                    _encryptionKey = value;
            }
        }
        /// <summary>
        /// Held as text rather than a number; nothing here parses it or checks a range, so any
        /// string is accepted.
        /// </summary>
        public string SARenewalRate
        {
            get
            {
                if (_saRenewalRate == " ")
                    return "";
                else
                    return _saRenewalRate;
            }
            set
            {
                if (value == null || value == " ")
                    _saRenewalRate = "";
                else
                    _saRenewalRate = value;
            }
        }
        /// <summary>
        /// Kept as free text with the same normalization and no format check.
        /// </summary>
        public string AscentVersion       
        {
            get
            {
                if (_ascentVersion == " ")
                    return "";
                else
                    return _ascentVersion;
            }
            set
            {
                if (value == null || value == " ")
                    _ascentVersion = "";
                else
                    _ascentVersion = value;
            }
        }

        /// <summary>
        /// These counts and codes default to 0 and have no range checks, so negative or zero values
        /// are stored as given.
        /// </summary>
        public int InstancesAllowed { get;set; }
        public int RegistrationType { get;set; }
        public int RenewalType { get;set; }

        /// <summary>
        /// Flags default to false when never set.
        /// </summary>
        public bool Restricted { get;set; }
        public bool ISNOrderRequired { get;set; }
        public bool Owner { get;set; }
        public bool Expires { get;set; }
        /// <summary>
        /// An unset DateTime holds DateTime.MinValue because it is a value type; nothing here ties
        /// ExpirationDate to the Expires flag.
        /// </summary>
        public DateTime ExpirationDate { get;set; }
        public DateTime LastAccess { get;set; }
        public DateTime SAExpiration { get;set; }

        /// <summary>
        /// CompanyName and EncryptData exist only on this class, not on LicenseModel, and
        /// CompanyName is not normalized.
        /// </summary>
        public string CompanyName { get; set; }
        public bool EncryptData { get; set; }
    }

    /// <summary>
    /// Wrapper for an array of registrations; Items is a public field, not a property, and stays
    /// null until assigned, so readers should check it before iterating.
    /// </summary>
    internal class RegistrationListModel
    {
        /// <summary>
        /// Leaves Items null; an empty list needs an explicitly assigned zero-length array.
        /// </summary>
        public RegistrationListModel()
        {

        }

        public RegistrationModel[] Items;
    }

    /// <summary>
    /// Same wrapper shape for company entries, with Items null until assigned.
    /// </summary>
    internal class RegistrationCompanyListModel
    {
        public RegistrationCompanyListModel()
        {

        }
        public RegistrationCompanyModel[] Items;
    }


    /// <summary>
    /// CompanyID here is a plain auto-property while Name is normalized, so a null CompanyID stays
    /// null but a null Name becomes "".
    /// </summary>
    internal class RegistrationCompanyModel
    {
        private string _name;
        public string CompanyID { get; set; }
        /// <summary>
        /// Name follows the same single-space and null rule as the registration strings.
        /// </summary>
        public string Name
        {
            get
            {
                if (_name == " ")
                    return "";
                else
                    return _name;
            }
            set
            {
                if (value == null || value == " ")
                    _name = "";
                else
                    _name = value;
            }
        }
        /// <summary>
        /// Defaults to false; it is independent of the EncryptData flag on RegistrationModel, and
        /// nothing here keeps the two in step.
        /// </summary>
        public bool EncryptData { get; set; } 
    }

    /// <summary>
    /// Describes one template-store entry; all six string properties use the normalization, and the
    /// class has no other members.
    /// </summary>
    internal class TemplateStoreModel
    {
        private string _name;
        private string _version;
        private string _description;
        private string _samplePdf;
        private string _templateFile;
        private string _thumbnail;
        public string Name
        {
            get
            {
                if (_name == " ")
                    return "";
                else
                    return _name;
            }
            set
            {
                if (value == null || value == " ")
                    _name = "";
                else
                    _name = value;
            }
        }
        /// <summary>
        /// Version is plain text, so "1.10" and "1.9" are not compared or ordered here.
        /// </summary>
        public string Version
        {
            get
            {
                if (_version == " ")
                    return "";
                else
                    return _version;
            }
            set
            {
                if (value == null || value == " ")
                    _version = "";
                else
                    _version = value;
            }
        }
        public string Description
        {
            get
            {
                if (_description == " ")
                    return "";
                else
                    return _description;
            }
            set
            {
                if (value == null || value == " ")
                    _description = "";
                else
                    _description = value;
            }
        }
        /// <summary>
        /// SamplePdf, TemplateFile and Thumbnail are only strings; nothing here checks whether they
        /// hold a path, a link or encoded content.
        /// </summary>
        public string SamplePdf
        {
            get
            {
                if (_samplePdf == " ")
                    return "";
                else
                    return _samplePdf;
            }
            set
            {
                if (value == null || value == " ")
                    _samplePdf = "";
                else
                    _samplePdf = value;
            }
        }
        public string TemplateFile
        {
            get
            {
                if (_templateFile == " ")
                    return "";
                else
                    return _templateFile;
            }
            set
            {
                if (value == null || value == " ")
                    _templateFile = "";
                else
                    _templateFile = value;
            }
        }
        public string Thumbnail
        {
            get
            {
                if (_thumbnail == " ")
                    return "";
                else
                    return _thumbnail;
            }
            set
            {
                if (value == null || value == " ")
                    _thumbnail = "";
                else
                    _thumbnail = value;
            }
        }

    }

    /// <summary>
    /// Wrapper for template entries; Items stays null until assigned.
    /// </summary>
    internal class TemplateStoreListModel
    {
        public TemplateStoreListModel()
        {

        }
        public TemplateStoreModel[] Items;
    }

    /// <summary>
    /// Wrapper for instances; Items stays null until assigned.
    /// </summary>
    internal class InstanceListModel
    {
        public InstanceListModel()
        {

        }

        public InstanceModel[] Items;
    }
    /// <summary>
    /// One machine instance, with every string property normalized. It links to a registration only
    /// through the RegistrationCode text, and nothing here checks that such a registration exists.
    /// </summary>
    internal class InstanceModel
    {
        private string _id;
        private string _macAddress;
        private string _registrationCode;
        private string _computerName;
        private string _machineId;

        /// <summary>
        /// ID is a string, so "" is what an unset-then-cleared ID reads as, not zero.
        /// </summary>
        public string ID
        {
            get
            {
                if (_id == " ")
                    return "";
                else
                    return _id;
            }
            set
            {
                if (value == null || value == " ")
                    _id = "";
                else
                    _id = value;
            }
        }
        /// <summary>
        /// Stored as given; beyond the single-space rule there is no format or case normalization,
        /// so "aa-bb" and "AA:BB" stay distinct.
        /// </summary>
        public string MacAddress
        {
            get
            {
                if (_macAddress == " ")
                    return "";
                else
                    return _macAddress;
            }
            set
            {
                if (value == null || value == " ")
                    _macAddress = "";
                else
                    _macAddress = value;
            }
        }
        public string RegistrationCode
        {
            get
            {
                if (_registrationCode == " ")
                    return "";
                else
                    return _registrationCode;
            }
            set
            {
                if (value == null || value == " ")
                    _registrationCode = "";
                else
                    _registrationCode = value;
            }
        }
        public string ComputerName
        {
            get
            {
                if (_computerName == " ")
                    return "";
                else
                    return _computerName;
            }
            set
            {
                if (value == null || value == " ")
                    _computerName = "";
                else
                    _computerName = value;
            }
        }
        /// <summary>
        /// MachineID is held apart from ID and MacAddress; nothing here derives one from another.
        /// </summary>
        public string MachineID
        {
            get
            {
                if (_machineId == " ")
                    return "";
                else
                    return _machineId;
            }
            set
            {
                if (value == null || value == " ")
                    _machineId = "";
                else
                    _machineId = value;
            }
        }
    }

    /// <summary>
    /// Repeats RegistrationModel's members and normalization minus CompanyName and EncryptData; the
    /// two classes share no base type, so converting between them means copying each property by
    /// hand.
    /// </summary>
    internal class LicenseModel
    {

        private string _firstName;
        private string _middleName;
        private string _lastName;
        private string _encryptionKey;
        private string _saRenewalRate;
        private string _ascentVersion;

        public string RegistrationCode { get; set; }
        /// <summary>
        /// Private auto-property used as CompanyID's backing value; it starts as null.
        /// </summary>
        private string _companyID { get; set; }
        public string CompanyID
        {
            get
            {
                if (_companyID == " ")
                    return "";
                else
                    return _companyID;
            }
            set
            {
                if (value == null || value == " ")
                    _companyID = "";
                else
                    _companyID = value;
            }
        }
        public string FirstName
        {
            get
            {
                if (_firstName == " ")
                    return "";
                else
                    return _firstName;
            }
            set
            {
                if (value == null || value == " ")
                    _firstName = "";
                else
                    _firstName = value;
            }
        }
        public string MiddleName
        {
            get
            {
                if (_middleName == " ")
                    return "";
                else
                    return _middleName;
            }
            set
            {
                if (value == null || value == " ")
                    _middleName = "";
                else
                    _middleName = value;
            }
        }
        public string LastName
        {
            get
            {
                if (_lastName == " ")
                    return "";
                else
                    return _lastName;
            }
            set
            {
                if (value == null || value == " ")
                    _lastName = "";
                else
                    _lastName = value;
            }
        }
        public string EncryptionKey
        {
            get
            {
                if (_encryptionKey == " ")
                    return "";
                else
                    return _encryptionKey;
            }
            set
            {
                if (value == null || value == " ")
                    _encryptionKey = "";
                else
                    _encryptionKey = value;
            }
        }
        public string SARenewalRate
        {
            get
            {
                if (_saRenewalRate == " ")
                    return "";
                else
                    return _saRenewalRate;
            }
            set
            {
                if (value == null || value == " ")
                    _saRenewalRate = "";
                else
                    _saRenewalRate = value;
            }
        }
        public string AscentVersion
        {
            get
            {
                if (_ascentVersion == " ")
                    return "";
                else
                    return _ascentVersion;
            }
            set
            {
                if (value == null || value == " ")
                    _ascentVersion = "";
                else
                    _ascentVersion = value;
            }
        }

        /// <summary>
        /// Same int defaults of 0 and no range checks as on RegistrationModel.
        /// </summary>
        public int InstancesAllowed { get; set; }
        public int RegistrationType { get; set; }
        public int RenewalType { get; set; }

        public bool Restricted { get; set; }
        public bool ISNOrderRequired { get; set; }
        public bool Owner { get; set; }
        public bool Expires { get; set; }
        /// <summary>
        /// Unset dates hold DateTime.MinValue here as well.
        /// </summary>
        public DateTime ExpirationDate { get; set; }
        public DateTime LastAccess { get; set; }
        public DateTime SAExpiration { get; set; }
    }

    /// <summary>
    /// Wrapper for licenses; Items is a public field that stays null until assigned.
    /// </summary>
    internal class LicenseListModel
    {
        public LicenseListModel()
        {

        }

        public LicenseModel[] Items;
    }

}
