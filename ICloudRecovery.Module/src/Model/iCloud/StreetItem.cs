/*
 * Holds the parts of one contact's postal address as plain settable strings. None of them is
 * checked or required, so any may be null.
 */
namespace ICloudRecovery.Module.Model.iCloud
{
    /// <summary>
    /// One postal address of a contact.
    /// </summary>
    public class StreetItem
    {
        public string Street { get; set; }

        public string SubLocality { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string PostalCode { get; set; }

        public string Country { get; set; }

        public string CountryCode { get; set; }
    }
}
