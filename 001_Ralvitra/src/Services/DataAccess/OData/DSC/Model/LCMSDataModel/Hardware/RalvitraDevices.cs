using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Ralvitra.Services.DataAccess.OData.DSC.Model.LCMSDataModel.Hardware
{
    /// <summary>
    /// Reads devices with their licences from an OData JSON feed: an object whose "value" array
    /// holds the devices. The built-in list is the same feed, embedded as
    /// AppResources/Data/RalvitraDevices.json.
    /// </summary>
    public static class RalvitraDevices
    {
        private static readonly JsonSerializerOptions options = new JsonSerializerOptions()
        {
            PropertyNameCaseInsensitive = true,
            Converters = { new JsonStringEnumConverter() }
        };

        private class Feed
        {
            public List<RalvitraDevice> Value { get; set; }
        }

        /// <summary>
        /// The built-in device list.
        /// </summary>
        public static List<RalvitraDevice> GetDevices()
        {
            using (var stream = typeof(RalvitraDevices).Assembly.GetManifestResourceStream("Ralvitra.AppResources.Data.RalvitraDevices.json"))
            {
                return GetDevices(new StreamReader(stream).ReadToEnd());
            }
        }

        /// <summary>
        /// Parses a feed. A body that is not a feed, such as a refusal from the server, throws
        /// JsonException, so the caller can try its other address.
        /// </summary>
        public static List<RalvitraDevice> GetDevices(string json)
        {
            var feed = JsonSerializer.Deserialize<Feed>(json, options);
            if (feed?.Value == null)
            {
                throw new JsonException("The response is not a device feed.");
            }
            return feed.Value;
        }
    }
}
