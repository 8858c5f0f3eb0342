/*
 * Stored license with a type, issue and expiry times, and an optional indexed equipment id; the
 * Equipment object is marked Ignore, so it is not stored and must be set separately.
 */
using System;
using SQLite;
using Ralvitra.Model.Hardware;

namespace Ralvitra.Model.User
{
	public class License
	{
        [PrimaryKey, AutoIncrement]
        public int LicenseId { get; set; }
		public LicenseType Type { get; set; }
		public DateTime IssuedOn { get; set; }
		public DateTime ExpiresOn { get; set; }
        [Indexed]
        public int? EquipmentId { get; set; }
        [Ignore]
        public Equipment Equipment { get; set; }
        public int OdataLicenseId { get; set; }
	}
}
