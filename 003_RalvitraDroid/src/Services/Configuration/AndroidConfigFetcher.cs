/*
 * Reads one setting from an XML file embedded in this assembly, either the normal or the sensitive
 * config file, and returns it as an already completed task.
 */
using Ralvitra.AppResources;
using Ralvitra.Services.Configuration;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Ralvitra.Droid.Services.Configuration
{
    public class AndroidConfigFetcher : IConfigFetcher
    {
        public async Task<string> GetAsync(string configElementName, bool readFromSensitiveConfig = false)
        {
            var names = this.GetType().GetTypeInfo().Assembly.GetManifestResourceNames();

            var fileName = readFromSensitiveConfig ? AppConfiguration.ConfigSensativeFileName : AppConfiguration.ConfigFileName;

            // The first resource name that contains the file name is used.
            var configFile = names.FirstOrDefault(f => f.Contains(fileName));

            // The value is the text of the named child of the root config element, or null when
            // that child is absent.
            var value =  XDocument.Load(GetType().GetTypeInfo().Assembly.GetManifestResourceStream(configFile)).Element("config").Element(configElementName)?.Value;
            return await Task.FromResult(value);
        }
    }
}
