/*
 * Stored equipment row with an auto-increment key, a serial number and GUID text; the license list
 * is marked Ignore, so it is not kept in the table.
 */
using Ralvitra.Model.User;
using SQLite;
using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace Ralvitra.Model.Hardware
{
    public class Equipment
    {
        [PrimaryKey, AutoIncrement]
        public int EquipmentId { get; set; }
        public string SerialNumber { get; set; }
        public string Guid { get; set; }
        [Ignore]
        public List<System.ComponentModel.License> Licenses { get; set; }
    }
}
