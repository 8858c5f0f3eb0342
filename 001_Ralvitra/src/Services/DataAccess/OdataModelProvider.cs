/*
 * Downloads the full device list over HTTP from a primary configured endpoint and falls back to a
 * second endpoint when that download throws. Both public methods share one private fetch, which
 * sends Basic authorization, throws on a non-success status and passes the response text to
 * RalvitraDevices.GetDevices for parsing. Only an exception triggers the fallback: an empty or
 * non-matching result from the primary endpoint is returned as it is. Errors go to App Center
 * crash tracking and are not rethrown.
 */
using Ralvitra.AppResources;
using Ralvitra.Services.DataAccess.OData.DSC.Model.LCMSDataModel.Hardware;
using Microsoft.AppCenter.Crashes;
using Plugin.Connectivity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Ralvitra.Services.DataAccess
{
    public class OdataModelProvider : IOdataModelProvider
    {
        public OdataModelProvider()
        {
            odataUriDefault = new Uri(AppConfiguration.OdataEuropeUrlOld);
            odataUriNew = new Uri(AppConfiguration.OdataEuropeUrlNew);
        }

        /// <summary>
        /// Creates a new HttpClient for each call and disposes it, together with the response,
        /// before returning the parsed list.
        /// </summary>
        private async System.Threading.Tasks.Task<List<RalvitraDevice>> GetDevice(Uri endpoint)
        {
            List<RalvitraDevice> table = new List<RalvitraDevice>();
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", AppConfiguration.B64JustCred);
                using (var resp = await client.GetAsync(endpoint))
                {
                    // A non-2xx status throws HttpRequestException here. The public callers handle
                    // it like any other failure and move on to the fallback endpoint.
                    resp.EnsureSuccessStatusCode();
                    using (var content = resp.Content)
                    {
                        string contentResponse = await content.ReadAsStringAsync();
                        table = RalvitraDevices.GetDevices(contentResponse);
                    }
                }
            }

            return table;
        }

        /// <summary>
        /// Downloads the whole list and then picks the device by HardwareDefinitionId. It returns
        /// null when no entry matches or when both endpoints fail, and a failure of the primary
        /// endpoint alone is not reported.
        /// </summary>
        public async System.Threading.Tasks.Task<RalvitraDevice> GetDevice(int deviceId, params System.Linq.Expressions.Expression<Func<RalvitraDevice, object>>[] properties)
        {
            RalvitraDevice dev = null;

            try
            {
                List<RalvitraDevice> devTable = await GetDevice(odataUriDefault);
                dev = devTable.FirstOrDefault((k) => k.HardwareDefinitionId == deviceId);

            }
            catch
            {
                // Reached on any exception from the primary fetch, including one thrown while
                // parsing the response.
                try
                {
                    List<RalvitraDevice> devTableNew = await GetDevice(odataUriNew);
                    dev = devTableNew.FirstOrDefault((k) => k.HardwareDefinitionId == deviceId);
                }
                catch (Exception e)
                {
                    Crashes.TrackError(e);
                }
            }

            return dev;
        }

        /// <summary>
        /// Returns the whole device list. Unlike the single-device lookup, it reports the primary
        /// failure before it tries the second endpoint.
        /// </summary>
        public async System.Threading.Tasks.Task<List<RalvitraDevice>> GetDevices(params System.Linq.Expressions.Expression<Func<RalvitraDevice, object>>[] properties)
        {
            // Starts as an empty list, so the method returns an empty list, not null, when both
            // fetches fail.
            IEnumerable<RalvitraDevice> devs = new List<RalvitraDevice>().AsEnumerable();


            try
            {
                devs = await GetDevice(odataUriDefault);
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);

                try
                {
                    devs = await GetDevice(odataUriNew);
                }
                catch (Exception a)
                {
                    Crashes.TrackError(a);
                }
            }

            return devs.ToList();

        }

        /// <summary>
        /// Both URIs are set once, in the constructor. The old-URL setting is always tried first,
        /// and the new-URL one only as the fallback.
        /// </summary>
        private Uri odataUriDefault;

        private Uri odataUriNew;
    }
}
