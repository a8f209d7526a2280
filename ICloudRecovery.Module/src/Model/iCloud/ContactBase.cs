using System.Collections.Generic;

namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// An iCloud contact as the scan stores it (JSON in the file's Key).
    /// </summary>
    public class ContactBase
    {
        public string ContactId { get; set; }

        public string Prefix { get; set; }

        public string FirstName { get; set; }

        public string MiddleName { get; set; }

        public string LastName { get; set; }

        public string Suffix { get; set; }

        public string PhoneticFirstName { get; set; }

        public string PhoneticLastName { get; set; }

        public string NickName { get; set; }

        public string CompanyName { get; set; }

        public string Department { get; set; }

        public string JobTitle { get; set; }

        /// <summary>
        /// yyyy-MM-dd, or MM-dd when the year is unknown.
        /// </summary>
        public string Birthday { get; set; }

        public string Notes { get; set; }

        public List<LabelField> Phones { get; set; }

        public List<LabelField> EmailAddresses { get; set; }

        public List<LabelField> Urls { get; set; }

        public List<StreetLabelField> StreetAddresses { get; set; }

        public List<LabelField> Dates { get; set; }

        public List<LabelField> RelatedNames { get; set; }

        public List<IMLabelField> IMs { get; set; }

        public List<LabelUser> Profiles { get; set; }
    }
}
