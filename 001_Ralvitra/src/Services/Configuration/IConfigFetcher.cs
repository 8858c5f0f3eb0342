namespace Ralvitra.Services.Configuration
{
    /// <summary>
    /// Config fetcher
    /// </summary>
    public interface IConfigFetcher
    {
        /// <summary>
        /// Gets config
        /// </summary>
        /// <param name="configElementName"></param>
        /// <returns></returns>
        System.Threading.Tasks.Task<string> GetAsync(string configElementName, bool readFromSensitiveConfig = false);
    }
}
