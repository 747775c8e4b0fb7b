/*
 * Holds a company's ID, name and encryption flag, storing a null or single-space name as an empty
 * string.
 */
namespace AscentFunctions.Models
{
    // this is DTO for reading Company info from AWS -
    internal class CompanyModel
    {
        private string _name;

        public string CompanyID { get; set; }
        /// <summary>
        /// Name reads as null until first assigned, because only the setter normalises.
        /// </summary>
        public string Name
        {
            get
            {
                if (_name == " ") return "";
                else return _name;
            }
            set
            {
                if (value == null || value == " ") _name = "";
                else _name = value;
            }
        }
        public bool EncryptData { get; set; }

        public CompanyModel() { }
    }
}
