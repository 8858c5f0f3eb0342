using System;

namespace Ralvitra.AppResources
{
    /// <summary>
    /// The app's fixed settings: database and file names below the documents folder, the
    /// licence service addresses and credential, and device constants.
    /// </summary>
    public static class AppConfiguration
    {
        /// <summary>
        /// Schema version of the local databases, compared with AppSystem.SqlVersion.
        /// </summary>
        public const string SqlVersion = "2.1.0";

        /// <summary>
        /// Folder and file of the private database, below the documents folder.
        /// </summary>
        public const string SqlPrivateDatabaseFolder = "Ralvitra";
        public const string SqlPrivateDatabaseFileName = "Ralvitra.db3";

        /// <summary>
        /// Folder and file of a project's database; {0} is the project id.
        /// </summary>
        public const string SqlPublicDatabaseFolder = "Ralvitra/Project{0}";
        public const string SqlPublicDatabaseFileName = "Project{0}.db3";

        /// <summary>
        /// Folder of location photos, below the documents folder.
        /// </summary>
        public const string LocationFilesFolder = "Ralvitra/LocationFiles";

        /// <summary>
        /// Licence service: the device feed with its licences expanded. The port is the setting
        /// RALVITRA_LICENSE_PORT (default 5080) on this machine.
        /// </summary>
        public static string OdataEuropeUrlOld => $"http://127.0.0.1:{LicensePort}/odata/RalvitraDevices?$expand=Licenses";
        public static string OdataEuropeUrlNew => $"http://127.0.0.1:{LicensePort}/odata/v2/RalvitraDevices?$expand=Licenses";

        private static string LicensePort => Environment.GetEnvironmentVariable("RALVITRA_LICENSE_PORT") ?? "5080";

        /// <summary>
        /// Base64 of "user:password" for the licence service; no credential ships with the app.
        /// </summary>
        public const string B64JustCred = "";

        /// <summary>
        /// Address that licence requests are mailed to.
        /// </summary>
        public const string LicenseRequestMail = "licence-requests@example.com";

        /// <summary>
        /// Serial numbers under which demo drops are stored.
        /// </summary>
        public static readonly string[] DemoEquipmentNames = { "DEMO-0001" };

        /// <summary>
        /// Volts per ADC count of the geophone channels.
        /// </summary>
        public const double RalvitraAdcSensetivity = 2.5 / 32768;

        /// <summary>
        /// Force in kN per load cell count, used for the first trigger level: 0.9 kN gives 360
        /// counts above the calibrated force offset.
        /// </summary>
        public const double RefShuntValue = 0.0025;

        public const string CrashLogsFileName = "RalvitraCrashLog.txt";

        /// <summary>
        /// Parts of the names of the embedded configuration files.
        /// </summary>
        public const string ConfigFileName = "config.xml";
        public const string ConfigSensativeFileName = "config.sensitive.xml";
    }
}
