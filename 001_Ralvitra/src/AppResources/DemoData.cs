using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Ralvitra.AppResources
{
    /// <summary>
    /// Recorded device data for the demo project: drop frames and the calibration blob each was
    /// recorded with, at the same index. Read from the embedded file Data/DemoData.json, whose
    /// entries are base64 strings.
    /// </summary>
    public static class DemoData
    {
        private static readonly Lazy<Dictionary<string, List<string>>> data = new Lazy<Dictionary<string, List<string>>>(() =>
        {
            using (var stream = typeof(DemoData).Assembly.GetManifestResourceStream("Ralvitra.AppResources.Data.DemoData.json"))
            {
                return JsonSerializer.Deserialize<Dictionary<string, List<string>>>(new StreamReader(stream).ReadToEnd());
            }
        });

        public static IList<byte[]> DropRawData => data.Value["DropRawData"].Select(Convert.FromBase64String).ToList();

        public static IList<byte[]> CalibrationRawData => data.Value["CalibrationRawData"].Select(Convert.FromBase64String).ToList();
    }
}
