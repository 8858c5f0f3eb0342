/*
 * Abstract base for license records: a numeric key, issue and expiry instants stored with their
 * UTC offsets, a name, a type, a comment and an optional issuer id.
 */
using System;

namespace Ralvitra.Services.DataAccess.OData.DSC.Model.LCMSDataModel.Hardware
{
    public abstract class License
    {
        public int LicenseId { get; set; }
        public DateTimeOffset IssuedOn { get; set; }
        public DateTimeOffset ExpiresOn { get; set; }
        public string Name { get; set; }
        public LicenseType Type { get; set; }
        public string Comment { get; set; }
        public int? IssuedById { get; set; }
    }

}
