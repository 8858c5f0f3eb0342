/*
 * Keeps a local store of equipment and licenses in step with a device list, and answers whether
 * the user's paired equipment holds live licenses. InitLicenses and UpdateLicense both feed a
 * device list into UpdateLicenseInternal, which deletes local equipment missing from that list,
 * creates new equipment, and rebuilds each equipment's licenses. The query methods then read
 * paired equipment and licenses back through IModelProvider and compare ExpiresOn with
 * DateTime.UtcNow. Most public entry points catch every exception, report it to App Center
 * Crashes, and return false or an empty result instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Ralvitra.AppResources;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Hardware;
using Ralvitra.Model.User;
using Ralvitra.Services.DataAccess;
using Ralvitra.Services.DataAccess.OData.DSC.Model.LCMSDataModel.Hardware;
using Microsoft.AppCenter.Crashes;

namespace Ralvitra.ViewModels.Common
{
    public class AccountUtils
    {
        public enum AuthReruestState
        {
            Canceled,
            Ok,
            BrowserPrerequisite,
            PasswordReset,
            AccessDenied,
            Unknown
        }

        /// <summary>
        /// Determines whether [has pro license] [the specified model provider].
        /// </summary>
        /// <param name="modelProvider">The model provider.</param>
        /// <param name="equipmentId">The device serial number.</param>
        public static async Task<bool> HasProLicense(IModelProvider modelProvider,
            string equipmentId = null)
        {
            // Stays false unless some paired device has a paid license that has not yet expired; a
            // device list with no paired entries returns false at once.
            var state = false;
            try
            {
                var pairedDevicesList =
                    (await modelProvider.GetPairedEquipments()).ToList();

                if (pairedDevicesList.Any())
                {
                  // A null equipmentId checks every paired device; otherwise only entries whose
                  // DeviceSn equals the given value are kept, so an unknown serial leaves an empty
                  // list and yields false.
                  if (equipmentId != null)
                  {
                            pairedDevicesList = pairedDevicesList.Where(f => f.DeviceSn == equipmentId)
                                .ToList();
                  }
                  
                  foreach (var pairedDevice in pairedDevicesList)
                  {
                            var l =
                                await modelProvider.GetLicenses(pairedDevice.EquipmentId);


                            if (l != null && l.Any())
                            {
                                // Free licenses are ignored and the paid ones are sorted by
                                // expiry, so Last() is the one expiring latest; with paid licenses
                                // ending yesterday and next month, the next-month one decides and
                                // gives true.
                                var pl = l.Where(i => i.Type == Model.User.LicenseType.Paid)
                                    .OrderBy(i => i.ExpiresOn).ToList();


                                if (pl.Any())
                                {
                                    state = pl.Last().ExpiresOn.CompareTo(DateTime.UtcNow) > 0;

                                    // Stops at the first device with a live paid license, so the
                                    // true result is not overwritten by a later device whose paid
                                    // licenses have lapsed.
                                    if (state)
                                        break;
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
            {
                // The error is logged and the value reached so far is returned rather than
                // rethrown.
                Crashes.TrackError(e);
                return state;
            }

          


            return state;
        }

        public static async Task<bool> HasProData(IModelProvider modelProvider, int locationId)
        {
            var state = false;

            try
            {
                var li = await GetPairedDevicesLicenses(modelProvider);
                if (li != null && li.Any())
                {
                    // Licenses of any type count here, so an unexpired free license also lets the
                    // drop check run.
                    var nonexpired = GetNonExpiredLicenses(li);
                    if (nonexpired.Any())
                    {
                        var drops = await modelProvider.GetRalvitraDrops(locationId);
                        // True when any drop at the location comes from equipment that owns one of
                        // the unexpired licenses.
                        var hasLicensedDrop = drops.Any(k => nonexpired.Any(j => j.EquipmentId == k.EquipmentId));

                        if (!hasLicensedDrop)
                        {
                            //// proccess daylight drops
                            var pairedDevices   = await modelProvider.GetPairedEquipments();
                            // Falls back to matching drops against all paired equipment, whatever
                            // their licenses, so a drop from any paired device also gives true.
                            hasLicensedDrop = drops.Any(k => pairedDevices.Any(j => j.EquipmentId == k.EquipmentId));
                        }

                        return hasLicensedDrop;
                    }
                }
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return state;
            }
            return state;
        }

        public static List<Model.User.License> GetSoonExpiringLicenses(List<Model.User.License> li)
        {
            var expiring = new List<Model.User.License>();
            foreach (var m in li)
            {
                // Keeps licenses still valid but ending within 30 days: one ending in 10 days is
                // kept, while one ending in 45 days or one already expired is left out.
                if (m.ExpiresOn.CompareTo(DateTime.UtcNow) > 0 && m.ExpiresOn - DateTime.UtcNow < TimeSpan.FromDays(30))
                {
                    expiring.Add(m);
                }
            }

            return expiring;
        }

        public static List<Model.User.License> GetNonExpiredLicenses(List<Model.User.License> li)
        {
            var nonexpired = new List<Model.User.License>();
            foreach (var m in li)
            {
                // Expiry is compared with the current UTC time, so a license whose ExpiresOn
                // equals now counts as expired.
                if (m.ExpiresOn.CompareTo(DateTime.UtcNow) > 0)
                {
                    nonexpired.Add(m);
                }
            }

            return nonexpired;
        }

        public static async Task<bool> InitLicenses(IModelProvider modelProvider)
        {
            var state = false;
            try
            {
                // Seeds the local store from the device list returned by RalvitraDevices.GetDevices
                // instead of the server.
                await UpdateLicenseInternal(RalvitraDevices.GetDevices(), modelProvider);
                // Only set once the sync has finished without throwing; on an exception the method
                // returns false.
                state = true;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            return state;
        }

        public static async Task<bool> UpdateLicense(IModelProvider modelProvider, IOdataModelProvider odataProvider)
        {
            var state = false;
            try
            {
                //// try to refresh devices
                var devices =
                    await odataProvider.GetDevices(h => h.Licenses);

                //// sync devices and licenses 
                await UpdateLicenseInternal(devices, modelProvider);
                // A false result can still follow partial changes, since deletions and creations
                // made before the exception stay in the store.
                state = true;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }

            return state;
        }


        private static async Task UpdateLicenseInternal(List<RalvitraDevice> devices, IModelProvider modelProvider)
        {
            // Stored equipment and pairings are read once before any change and reused for the
            // whole sync.
            var storedEquipments = await modelProvider.GetEquipments();
            //// delete removed devices
            var paired = await modelProvider.GetPairedEquipments();
            // An empty device list skips the whole sync, so nothing local is deleted or created in
            // that case.
            if (devices.Any())
            {
                var removedEquipments = storedEquipments
                    .Where(j => devices.All(i => i.Guid != j.Guid)).ToList();
                foreach (var rm in removedEquipments)
                {
                    var pe = paired.FirstOrDefault(g => g.EquipmentId == rm.EquipmentId);
                    // The pairing that refers to the equipment is deleted before the equipment
                    // itself.
                    if (pe != null) await modelProvider.DeletePairedEquipment(pe.PairedEquipmentId);
                    await modelProvider.DeleteEquipment(rm.EquipmentId);
                }

                //// create  new devices & licenses
                foreach (var device in devices)
                {
                    // New equipment gets only Guid and SerialNumber; its EquipmentId is then read
                    // back to look up and attach licenses.
                    var eq = storedEquipments.FirstOrDefault(i => i.Guid == device.Guid);
                    if (eq == null)
                    {
                        eq = new Equipment
                        {
                            Guid = device.Guid,
                            SerialNumber = device.SerialNumber
                        };
                        await modelProvider.CreateEquipment(eq);
                    }

                    var licenses = await modelProvider.GetLicenses(eq.EquipmentId);
                    // When the store returns null for this equipment, its licenses are neither
                    // removed nor created.
                    if (licenses != null)
                    {
                        //// remove local gone licenses
                        var remove = licenses.Where(h =>
                            device.Licenses.All(k => k.LicenseId != h.OdataLicenseId));

                        foreach (var r in remove) await modelProvider.DeleteLicense(r.LicenseId);

                        foreach (var odataLicense in device.Licenses)
                        {
                            var ll = licenses
                                .FirstOrDefault(k => k.OdataLicenseId == odataLicense.LicenseId);

                            // A matching local license is deleted and a new one created, so every
                            // remote license is rebuilt from current remote data and gets a new
                            // local LicenseId.
                            if (ll != null) await modelProvider.DeleteLicense(ll.LicenseId);
                            ll = new Model.User.License
                            {
                                EquipmentId = eq.EquipmentId,
                                IssuedOn = odataLicense.IssuedOn.UtcDateTime,
                                ExpiresOn = odataLicense.ExpiresOn.UtcDateTime,
                                Type = odataLicense.RalvitraLicenseType == RalvitraLicenseType.Pro
                                    ? Model.User.LicenseType.Paid
                                    : Model.User.LicenseType.Free,
                                OdataLicenseId = odataLicense.LicenseId
                            };


                            if (ll != null) await modelProvider.CreateLicense(ll);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves list of all licenses for all paired devices.
        /// </summary>
        /// <returns> List of licenses with parent Equipment included</returns>
        public static async Task<List<Model.User.License>> GetPairedDevicesLicenses(IModelProvider modelProvider)
        {
            var licenses = new List<Model.User.License>();
            try
            {
                var pairedDevices = await modelProvider.GetPairedEquipments();
                foreach (var eq in pairedDevices)
                {
                    // Each license is given its parent Equipment so callers can read device data
                    // without another lookup.
                    var ee = await modelProvider.GetEquipment(eq.EquipmentId);
                    var l = await modelProvider.GetLicenses(eq.EquipmentId);
                    if (l != null)
                        foreach (var i in l)
                        {
                            i.Equipment = ee;
                            licenses.Add(i);
                        }
                }
            }
            catch (Exception e)
            {
                // On failure the licenses gathered before the exception are still returned,
                // possibly an empty list.
                Crashes.TrackError(e);
            }

            return licenses;
        }
    }
}
