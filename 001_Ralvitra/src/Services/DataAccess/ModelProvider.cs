/*
 * Wraps reads and writes against two kinds of SQLite storage through sqlite-net async connections.
 * One private database holds app-wide records (system state, app and user settings, projects,
 * equipment, licenses), and one database per project holds sessions, locations, files,
 * compactions, drops and aggregations. Most operations ask the connection provider for a fresh
 * connection, run one or a few calls, and close it again. On an exception they try a second close,
 * report both errors through TrackError, and return false or null instead of throwing.
 * Project-scoped operations mostly take their database from LastProjectId in the cached app
 * settings, which are found through the cached AppSystem record, so GetApllicationInformation and
 * GetApplicationSettings sit at the root of most calls.
 */
using Ralvitra.Model.App;
using Ralvitra.Model.Compaction;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Hardware;
using Ralvitra.Model.Location;
using Ralvitra.Model.Project;
using Ralvitra.Model.Session;
using Ralvitra.Model.Settings;
using Ralvitra.Model.User;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace Ralvitra.Services.DataAccess
{
    /// <summary>
    /// Implements IModelProvider over sqlite-net async connections. No connection stays open
    /// between calls. Its state is the connection provider plus six cached records that later calls
    /// reuse, so results depend on what earlier calls cached or reset.
    /// </summary>
    public class ModelProvider : IModelProvider
    {
        /// <summary>
        /// Cached AppSystem record. It is filled on the first GetApllicationInformation call,
        /// replaced by SetApllicationInformation and cleared by DeleteAppSystem. Its AppSettingsId,
        /// DeviceSettingsId, CompactionSettingsId, CalculationSettingsId and AppSystemId are the
        /// keys each settings getter below uses to find its row.
        /// </summary>
        AppSystem apllicationInformation;
        /// <summary>
        /// Cached app settings. Its LastProjectId decides which per-project database most session,
        /// location, compaction, drop and aggregation methods open. CreateAppSettings and
        /// DeleteAppSettings set it back to null, so the next GetApplicationSettings reads the
        /// table again.
        /// </summary>
        AppSettings applicationSettings;

        /// <summary>
        /// Cached user settings rows from the private database, one field per kind. Each getter
        /// fills its field only when a row is found, so a missing row is looked up again on every
        /// call until one exists or a Set method supplies it.
        /// </summary>
        UserDeviceSettings deviceSettings;
        UserCompactionSettings compactionSettings;
        UserCalculationSettings calculationSettings;
        /// <summary>
        /// Aggregation settings cache. Unlike the single-row caches above it holds a list, and an
        /// empty list counts as loaded. Once a query returns no rows, the getter keeps returning
        /// that empty list until SetAggregationSettings replaces it.
        /// </summary>
        List<UserAggregationSettings> aggregationSettings;

        /// <summary>
        /// Source of every connection, database path and folder used here. Private connections go
        /// back through CloseAsyncPrivateConnection, and per-project ones through
        /// CloseAsyncConnection.
        /// </summary>
        ISqLiteConenctionProvider connectionProvider;

        /// <summary>
        /// Only stores the provider. No database is touched until a method needs one, so
        /// construction does not depend on storage.
        /// </summary>
        public ModelProvider(ISqLiteConenctionProvider cProvider)
        {
            connectionProvider = cProvider;
        }

        #region Application state

        /// <summary>
        /// Lazily loads the AppSystem record. If the table holds none, or GetAppSystem failed and
        /// returned null, a new record carrying the configured SqlVersion is built, passed to
        /// CreateAppSystem and cached whatever that call returns. The method therefore never
        /// returns null, which lets the settings getters read its id fields without a check.
        /// </summary>
        public async Task<AppSystem> GetApllicationInformation()
        {
            if (apllicationInformation == null)
            {
                var state = await GetAppSystem();

                if (state == null)
                {
                    // Only SqlVersion is set here. The nullable id fields stay null, so until they
                    // are filled each settings getter looks up key 0 for its kind.
                    state = new AppSystem() { SqlVersion = AppResources.AppConfiguration.SqlVersion };
                    await CreateAppSystem(state);
                }

                // Cached on both paths, loaded and newly created, so later calls skip the database
                // entirely.
                apllicationInformation = state;
            }

            return apllicationInformation;
        }

        /// <summary>
        /// Replaces the cached record only; nothing is written to the database. Passing null makes
        /// the next GetApllicationInformation read the table again, or insert a new record if the
        /// table is empty.
        /// </summary>
        public void SetApllicationInformation(AppSystem apllicationInformation)
        {
            this.apllicationInformation = apllicationInformation;
        }

        #endregion

        #region App settings

        /// <summary>
        /// Finds the settings row through AppSettingsId on the AppSystem record, treating a null id
        /// as 0. If no row matches, or the read fails, the result is null and nothing is cached, so
        /// the next call queries again. Most project-scoped methods below read LastProjectId
        /// straight from this result.
        /// </summary>
        public async Task<AppSettings> GetApplicationSettings()
        {
            if (applicationSettings == null)
            {
                var state = await GetApllicationInformation();

                // Example: AppSettingsId 3 reads the row keyed 3. A null AppSettingsId reads key
                // 0.
                var appSettings = await GetAppSettings(state.AppSettingsId.GetValueOrDefault());

                // Calls made while the first load ran keep the settings it cached, so every
                // caller shares one instance.
                if (appSettings != null && applicationSettings == null)
                {
                    applicationSettings = appSettings;
                }
            }

            return applicationSettings;
        }

        /// <summary>
        /// Swaps the cached settings without saving them. Every project-scoped call made afterwards
        /// takes its database from this object's LastProjectId, so changing that value on the
        /// cached object redirects those calls to another project's database.
        /// </summary>
        public void SetApplicationSettings(AppSettings q)
        {
            applicationSettings = q;
        }

        #endregion

        #region User device settings

        /// <summary>
        /// Reads the UserDeviceSettings row named by DeviceSettingsId on the AppSystem record, with
        /// null treated as 0. A found row is cached. When none is found the method returns null and
        /// the next call repeats the lookup.
        /// </summary>
        public async Task<UserDeviceSettings> GetDeviceSettings()
        {
            if (deviceSettings == null)
            {
                var sysInf = await GetApllicationInformation();

                var dSettings = await GetRalvitraUserDeviceSettings(sysInf.DeviceSettingsId.GetValueOrDefault());

                if (dSettings != null)
                {
                    deviceSettings = dSettings;
                }
            }

            return deviceSettings;
        }

        /// <summary>
        /// Replaces the cached device settings only. The row in the private database is written by
        /// SaveRalvitraUserDeviceSettings, not here.
        /// </summary>
        public void SetUserDeviceSettings(UserDeviceSettings settings)
        {
            deviceSettings = settings;
        }

        #endregion

        #region User compaction settings

        /// <summary>
        /// Same lazy pattern as GetDeviceSettings, keyed by CompactionSettingsId on the AppSystem
        /// record. It returns null and caches nothing while no matching row exists.
        /// </summary>
        public async Task<UserCompactionSettings> GetCompactionSettings()
        {
            if (compactionSettings == null)
            {
                var state = await GetApllicationInformation();

                var cSettings = await GetRalvitraUserCompactionSettings(state.CompactionSettingsId.GetValueOrDefault());

                if (cSettings != null)
                {
                    compactionSettings = cSettings;
                }
            }
            return compactionSettings;
        }

        /// <summary>
        /// Cache-only replacement with no database write. Null makes the next getter call reload
        /// from the table.
        /// </summary>
        public void SetCompactionSettings(UserCompactionSettings settings)
        {
            compactionSettings = settings;
        }
        #endregion

        #region  User Calculation settings

        /// <summary>
        /// Same lazy pattern, keyed by CalculationSettingsId; a null id looks up key 0.
        /// </summary>
        public async Task<UserCalculationSettings> GetCalculationSettings()
        {
            if (calculationSettings == null)
            {
                var state = await GetApllicationInformation();

                var cSettings = await GetRalvitraUserCalculationSettings(state.CalculationSettingsId.GetValueOrDefault());

                if (cSettings != null)
                {
                    calculationSettings = cSettings;
                }
            }

            return calculationSettings;
        }

        /// <summary>
        /// Cache-only replacement of the calculation settings; nothing is saved.
        /// </summary>
        public void SetCalculationSettings(UserCalculationSettings settings)
        {
            calculationSettings = settings;
        }

        #endregion

        #region User Aggregation settings

        /// <summary>
        /// Loads every UserAggregationSettings row whose AppSystemId equals the system record's own
        /// key. The query returns an empty queryable rather than null when nothing matches, so an
        /// empty list is cached too. Only a failed read, which returns null, leaves the cache unset
        /// for a retry.
        /// </summary>
        public async Task<List<UserAggregationSettings>> GetAggregationSettings()
        {
            if (aggregationSettings == null)
            {
                var state = await GetApllicationInformation();
                // The argument is the record's own key, not one of its settings ids, so
                // aggregation rows are matched by their owner rather than through a single stored
                // id.
                var aSettings = await GetUserAggregationSettingsList(state.AppSystemId);
                if (aSettings != null)
                {
                    // ToList materialises the in-memory queryable into the List type the cache
                    // field holds.
                    aggregationSettings = aSettings.ToList();
                }
            }

            return aggregationSettings;
        }

        /// <summary>
        /// Stores the caller's list reference as it is, so later changes the caller makes to that
        /// list are visible through GetAggregationSettings. Null makes the next getter call query
        /// again.
        /// </summary>
        public void SetAggregationSettings(List<UserAggregationSettings> settings)
        {
            aggregationSettings = settings;
        }

        #endregion

        #region Database

        /// <summary>
        /// Creates the ten private-database tables in order and returns true only when each one
        /// reports Created. sqlite-net reports Migrated for a table that already exists. On a
        /// database that already holds any of these tables, the method therefore returns false at
        /// that table and does not attempt the later ones. Exceptions are tracked and also give
        /// false.
        /// </summary>
        public async Task<bool> InitPrivateDatabase()
        {
            // Opened before the try, so a failure to obtain the connection is not caught here and
            // reaches the caller. The same holds in each method that opens its connection this
            // way.
            var privateConneciton = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                // sqlite-net builds each table from the class's mapped properties. For a table
                // that already exists it adds any new columns and reports Migrated rather than
                // Created.
                if (await privateConneciton.CreateTableAsync<AppSystem>() != SQLite.CreateTableResult.Created) return false;
                if (await privateConneciton.CreateTableAsync<AppSettings>() != SQLite.CreateTableResult.Created) return false;
                // Project lives here as well as in each per-project database. This table holds the
                // private numbering, and CreateRalvitraProject writes a copy into the project's
                // own database.
                if (await privateConneciton.CreateTableAsync<Project>() != SQLite.CreateTableResult.Created) return false;
                if (await privateConneciton.CreateTableAsync<UserDeviceSettings>() != SQLite.CreateTableResult.Created) return false;
                if (await privateConneciton.CreateTableAsync<UserCompactionSettings>() != SQLite.CreateTableResult.Created) return false;
                if (await privateConneciton.CreateTableAsync<UserCalculationSettings>() != SQLite.CreateTableResult.Created) return false;
                if (await privateConneciton.CreateTableAsync<UserAggregationSettings>() != SQLite.CreateTableResult.Created) return false;
                if (await privateConneciton.CreateTableAsync<PairedEquipment>() != SQLite.CreateTableResult.Created) return false;
                if (await privateConneciton.CreateTableAsync<Equipment>() != SQLite.CreateTableResult.Created) return false;
                if (await privateConneciton.CreateTableAsync<License>() != SQLite.CreateTableResult.Created) return false;

                await connectionProvider.CloseAsyncPrivateConnection(privateConneciton);
                return true;
            }
            catch (Exception e)
            {
                // The close is guarded separately because the connection may be in a failed state.
                // Its error is tracked first, then the exception that led here. The same nested
                // pattern repeats in most methods below.
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConneciton);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            // Reached only after an exception, since each path through the try returns.
            return false;
        }

        /// <summary>
        /// Tests only that a file exists at the provider's path. It does not check that the tables
        /// were created.
        /// </summary>
        public bool PrivateDataseExists()
        {
            return System.IO.File.Exists(connectionProvider.GetPrivateDbPath());
        }

        /// <summary>
        /// Deletes the private database through the provider and reports any exception as false.
        /// Records cached in this instance are left in place and keep being returned by the getters
        /// until they are replaced or reset.
        /// </summary>
        public bool ClearPrivateDatabase()
        {
            try
            {
                connectionProvider.DeletePrivateDatabase();
                return true;
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Same existence test for one project's database, whose path the provider derives from the
        /// project id.
        /// </summary>
        public bool ProjectDatabaseExists(int projectId)
        {
            return System.IO.File.Exists(connectionProvider.GetDbPath(projectId));
        }

        /// <summary>
        /// Deletes one project's database through the provider. The matching row in the private
        /// Project table is not touched, unlike DeleteRalvitraProject, which removes both.
        /// </summary>
        public bool ClearDatabase(int projectId)
        {
            try
            {
                connectionProvider.DeleteDatabase(projectId);
                return true;
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Creates the twelve tables of a per-project database: the project copy and its
        /// aggregations, sessions, locations with their files, compactions and the four drop
        /// tables. Any table that already exists makes sqlite-net report Migrated and the method
        /// return false. True therefore means a fresh database, which is the case
        /// CreateRalvitraProject calls it in.
        /// </summary>
        public async Task<bool> InitDatabase(int projectId)
        {

            // The project id alone selects the database; the provider decides which file that id
            // maps to.
            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                if (await connection.CreateTableAsync<Project>() != SQLite.CreateTableResult.Created) return false;
                if (await connection.CreateTableAsync<ProjectAggregation>() != SQLite.CreateTableResult.Created) return false;

                if (await connection.CreateTableAsync<RalvitraSession>() != SQLite.CreateTableResult.Created) return false;
                if (await connection.CreateTableAsync<SessionAggregation>() != SQLite.CreateTableResult.Created) return false;

                if (await connection.CreateTableAsync<RalvitraLocation>() != SQLite.CreateTableResult.Created) return false;
                if (await connection.CreateTableAsync<LocationAggregation>() != SQLite.CreateTableResult.Created) return false;
                if (await connection.CreateTableAsync<RalvitraLocationFile>() != SQLite.CreateTableResult.Created) return false;

                if (await connection.CreateTableAsync<Compaction>() != SQLite.CreateTableResult.Created) return false;

                if (await connection.CreateTableAsync<RalvitraDrop>() != SQLite.CreateTableResult.Created) return false;
                if (await connection.CreateTableAsync<RalvitraDropRawData>() != SQLite.CreateTableResult.Created) return false;
                if (await connection.CreateTableAsync<RalvitraDropMeasurement>() != SQLite.CreateTableResult.Created) return false;
                if (await connection.CreateTableAsync<RalvitraDropSettings>() != SQLite.CreateTableResult.Created) return false;

                await connectionProvider.CloseAsyncConnection(connection);
                return true;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// A project id of 0 means the current project, and the id is then taken from
        /// LastProjectId, itself 0 when unset. Before the provider is asked for a compressed
        /// connection, every session's ProjectId in that database is rewritten to 1. True means the
        /// provider returned a connection, which is closed straight away. Example: CompressDb(0)
        /// with LastProjectId 7 rewrites the sessions in database 7, then compresses database 7.
        /// </summary>
        public async Task<bool> CompressDb(int project)
        {
            int projectId = project;
            if (projectId == 0)
            {
                // Loaded before the try. If no settings can be found, the dereference on the next
                // line throws and the exception reaches the caller instead of becoming false.
                var settings = await GetApplicationSettings();
                projectId = settings.LastProjectId.GetValueOrDefault();
            }
            try
            {
                // Its result is ignored. It returns true in every case and tracks its own errors,
                // so a failed rewrite does not stop compression.
                await UpdateRalvitraSessionProjectIds(projectId);
                var compressed = await connectionProvider.GetAsyncCompressedConnection(projectId);

                // A null connection from the provider falls through to the false result below
                // without an exception.
                if (compressed != null)
                {
                    await connectionProvider.CloseAsyncConnection(compressed);
                    return true;
                }

            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            // Awaiting Task.FromResult(false) is equivalent to returning false directly.
            return await Task.FromResult(false);
        }

        #endregion

        #region AppSystem

        /// <summary>
        /// Inserts the given record into the private database and returns true when a row was
        /// added. GetApllicationInformation uses this to create the first record when the table is
        /// empty.
        /// </summary>
        public async Task<bool> CreateAppSystem(AppSystem astate)
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                // InsertAsync returns the number of rows added, 1 on success, so rowCount > 0 is
                // the success test used throughout.
                int rowCount = await con.InsertAsync(astate);
                await connectionProvider.CloseAsyncPrivateConnection(con);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Updates by primary key once a lookup on AppSystemId confirms the row exists. A record
        /// that was never inserted gives false and is not created. The cached record is not
        /// touched, so the getter reflects the change only if the cached instance is the one saved.
        /// </summary>
        public async Task<bool> SaveAppSystem(AppSystem astate)
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                // The lookup only guards the update. UpdateAsync itself matches by primary key,
                // and the existence check turns an unknown key into a plain false.
                var user = await con.Table<AppSystem>().Where(t => t.AppSystemId == astate.AppSystemId).FirstOrDefaultAsync();

                if (user != null)
                {
                    int rowCount = await con.UpdateAsync(astate);
                    await connectionProvider.CloseAsyncPrivateConnection(con);

                    return rowCount > 0;
                }
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Returns the first AppSystem row with no filter or order, which treats the table as
        /// holding a single record. The result is null when the table is empty or the read fails,
        /// and GetApllicationInformation handles both cases the same way by creating a record.
        /// </summary>
        public async Task<AppSystem> GetAppSystem()
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                // No Where clause, so whichever row SQLite returns first is treated as the record.
                var appSystem = await con.Table<AppSystem>().FirstOrDefaultAsync();

                await connectionProvider.CloseAsyncPrivateConnection(con);

                return appSystem;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return null;
        }

        /// <summary>
        /// Deletes every AppSystem row and, on success, clears the cache, so the next
        /// GetApllicationInformation finds the table empty and inserts a fresh record. The result
        /// is true only when at least one row was removed. After an exception the cache is left as
        /// it was.
        /// </summary>
        public async Task<bool> DeleteAppSystem()
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                // DeleteAllAsync empties the table in one statement and returns the number of rows
                // removed.
                var rowCount = await con.DeleteAllAsync<AppSystem>();

                await connectionProvider.CloseAsyncPrivateConnection(con);
                // Cleared after the close, on the success path only, even when zero rows were
                // deleted.
                apllicationInformation = null;

                return (rowCount) > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }
        #endregion

        #region AppSetting

        /// <summary>
        /// Inserts a settings row and drops the cached settings so the next GetApplicationSettings
        /// reloads. That reload still follows AppSystem.AppSettingsId, so the new row is returned
        /// only once that id points at it.
        /// </summary>
        public async Task<bool> CreateAppSettings(AppSettings appSettings)
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                int rowCount = await con.InsertAsync(appSettings);
                // The cache is reset whenever no exception occurs, whether or not a row was added.
                applicationSettings = null;
                await connectionProvider.CloseAsyncPrivateConnection(con);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Updates an existing row by key after confirming it exists; an unknown key gives false.
        /// The cached settings are not refreshed. If the caller saved a different instance from the
        /// cached one, GetApplicationSettings keeps returning the old values until
        /// SetApplicationSettings or a reset.
        /// </summary>
        public async Task<bool> SaveAppSettings(AppSettings appSettings)
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var setting = await con.Table<AppSettings>().Where(t => t.AppSettingsId == appSettings.AppSettingsId).FirstOrDefaultAsync();

                if (setting != null)
                {
                    int rowCount = await con.UpdateAsync(appSettings);
                    await connectionProvider.CloseAsyncPrivateConnection(con);

                    return rowCount > 0;
                }
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Filters on the key, materialises the matches, then orders them by that same key
        /// descending. Since every match shares the key, the result is simply one matching row. It
        /// is null when none matches or the read fails.
        /// </summary>
        public async Task<AppSettings> GetAppSettings(int appId)
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                List<AppSettings> appSystem = await con.Table<AppSettings>().Where(t => t.AppSettingsId == appId).ToListAsync();

                await connectionProvider.CloseAsyncPrivateConnection(con);

                // The ?. guards a null list, and FirstOrDefault gives null for an empty one.
                return appSystem?.OrderByDescending(r => r.AppSettingsId).FirstOrDefault();
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return null;
        }

        /// <summary>
        /// Deletes every row with the given key one by one, sums the per-row counts, then clears
        /// the cached settings. Example: two rows with key 4 give 1 + 1 = 2 and true. No match
        /// gives 0 and false, though the cache is cleared either way.
        /// </summary>
        public async Task<bool> DeleteAppSettings(int appId)
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                // When the AppSystem record is not yet cached, this call loads or creates it and
                // opens a second private connection while con is still open.
                var info = await GetApllicationInformation();
                // The rows deleted are the ones whose AppSettingsId equals the given id.
                var settings = await con.Table<AppSettings>().Where(t => t.AppSettingsId == appId).ToListAsync();

                int rowCount = 0;
                // Each DeleteAsync removes one row by its primary key and returns 1 or 0, which
                // the loop adds up.
                foreach (var res in settings)
                {
                    rowCount += await con.DeleteAsync(res);
                }

                // Cleared after the deletes whether or not any row matched.
                applicationSettings = null;

                await connectionProvider.CloseAsyncPrivateConnection(con);
                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }
        #endregion

        #region Ralvitra.Mode.Hardeware.Equipment
        /// <summary>
        /// Inserts into the private database, where equipment records live next to their licenses.
        /// Returns true when a row was added.
        /// </summary>
        public async Task<bool> CreateEquipment(Equipment equipment)
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                int rowCount = await con.InsertAsync(equipment);
                await connectionProvider.CloseAsyncPrivateConnection(con);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Confirms that EquipmentId exists, then updates by primary key. A record that was never
        /// stored gives false rather than being inserted.
        /// </summary>
        public async Task<bool> SaveEquipment(Equipment equipment)
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var user = await con.Table<Equipment>().Where(t => t.EquipmentId == equipment.EquipmentId).FirstOrDefaultAsync();

                if (user != null)
                {
                    int rowCount = await con.UpdateAsync(equipment);
                    await connectionProvider.CloseAsyncPrivateConnection(con);

                    return rowCount > 0;
                }
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Deletes by primary key without a prior lookup. The row count alone tells whether
        /// anything matched, so an unknown id gives false. License rows whose EquipmentId equals
        /// this id are not removed.
        /// </summary>
        public async Task<bool> DeleteEquipment(int equipmentId)
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                // DeleteAsync<T>(key) issues the delete straight from the primary key, so no
                // object needs to be loaded first.
                var rowCount = await con.DeleteAsync<Equipment>(equipmentId);
                await connectionProvider.CloseAsyncPrivateConnection(con);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Reads the whole Equipment table into memory and wraps it with AsQueryable, so any LINQ a
        /// caller adds runs over the list rather than as SQL. An empty table gives an empty
        /// queryable; null means the read failed.
        /// </summary>
        public async Task<IQueryable<Equipment>> GetEquipments(params Expression<Func<Equipment, object>>[] properties)
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var equipments = await con.Table<Equipment>().ToListAsync();
                await connectionProvider.CloseAsyncPrivateConnection(con);

                return equipments.AsQueryable();
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return null;
        }

        /// <summary>
        /// Single lookup by EquipmentId. The result is null both for no match and for a failed
        /// read, so callers cannot tell the two apart from the result alone.
        /// </summary>
        public async Task<Equipment> GetEquipment(int equipmentId, params Expression<Func<Equipment, object>>[] properties)
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var user = await con.Table<Equipment>().Where(t => t.EquipmentId == equipmentId).FirstOrDefaultAsync();

                await connectionProvider.CloseAsyncPrivateConnection(con);

                return user;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }
        #endregion

        #region User.License
        /// <summary>
        /// Unlike the other insert methods, it tests the connection for null. A null connection
        /// skips the insert and the method returns false.
        /// </summary>
        public async Task<bool> CreateLicense(License license)
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                if (con != null)
                {
                    int rowCount = await con.InsertAsync(license);
                    await connectionProvider.CloseAsyncPrivateConnection(con);

                    return rowCount > 0;
                }
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Confirms that LicenseId exists, then updates by primary key. An unknown license gives
        /// false and is not inserted.
        /// </summary>
        public async Task<bool> SaveLicense(License license)
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var user = await con.Table<License>().Where(t => t.LicenseId == license.LicenseId).FirstOrDefaultAsync();

                if (user != null)
                {
                    int rowCount = await con.UpdateAsync(license);
                    await connectionProvider.CloseAsyncPrivateConnection(con);

                    return rowCount > 0;
                }
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Primary-key delete with no prior lookup; returns true only if a row was removed.
        /// </summary>
        public async Task<bool> DeleteLicense(int licenseId)
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var rowCount = await con.DeleteAsync<License>(licenseId);
                await connectionProvider.CloseAsyncPrivateConnection(con);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Lookup by LicenseId in the private database; returns null for no match or a failed read.
        /// </summary>
        public async Task<License> GetLicense(int licenseId, params Expression<Func<License, object>>[] properties)
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var user = await con.Table<License>().Where(t => t.LicenseId == licenseId).FirstOrDefaultAsync();

                await connectionProvider.CloseAsyncPrivateConnection(con);

                return user;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }

        /// <summary>
        /// Returns the licenses attached to one equipment id as an in-memory queryable.
        /// HasAccessToProLicense calls this once per paired device, each time on a fresh private
        /// connection.
        /// </summary>
        public async Task<IQueryable<License>> GetLicenses(int equipmentId, params Expression<Func<License, object>>[] properties)
        {
            var con = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                // Filtered in SQL by EquipmentId before the rows are materialised.
                var licenses = await con.Table<License>().Where(t => t.EquipmentId == equipmentId).ToListAsync();
                await connectionProvider.CloseAsyncPrivateConnection(con);

                return licenses.AsQueryable();
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(con);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }
        #endregion


        #region Files

        /// <summary>
        /// Lists the file paths in the project's database folder. The work is synchronous, and
        /// Task.FromResult only fits the async signature. A missing folder makes Directory.GetFiles
        /// throw. Because the method is async, that exception is stored in the returned task and
        /// raised when it is awaited.
        /// </summary>
        public async Task<List<string>> GetProjectFiles(int projectId)
        {
            var files = System.IO.Directory.GetFiles(connectionProvider.GetDbFolder(projectId)).ToList();
            return await Task.FromResult(files);
        }

        /// <summary>
        /// Same listing for the private database folder, with the same synchronous work and the
        /// same exception on a missing folder.
        /// </summary>
        public async Task<List<string>> GetPrivateFiles()
        {
            var files = System.IO.Directory.GetFiles(connectionProvider.GetPrivateDbFolder()).ToList();
            return await Task.FromResult(files);
        }

        #endregion

        #region Ralvitra.Model.Project
        /// <summary>
        /// Inserts into the private database first, so SQLite assigns RalvitraProjectId. That id then
        /// names the per-project database, which is initialised and given a copy of the row. The
        /// result is true only if all three steps succeed. A failure after the private insert
        /// leaves the private row in place.
        /// </summary>
        public async Task<bool> CreateRalvitraProject(Project project)
        {
            // Held open across InitDatabase and the per-project insert, and closed once at the end
            // of whichever branch ran.
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var rowCount = await privateConnection.InsertAsync(project);
                var state = rowCount > 0;

                if (state)
                {
                    var id = project.RalvitraProjectId;
                    // InitDatabase opens and closes its own connection to the new database. It
                    // returns false for a database whose tables already exist, for example a file
                    // left under the same id, and then no copy is written.
                    state = await InitDatabase(id);

                    if (state)
                    {
                        // Opened only after InitDatabase has closed its own connection to the same
                        // database.
                        var connection = await connectionProvider.GetAsyncConnection(id);
                        try
                        {
                            // Example: private id 12 puts the copy into database 12 with
                            // RalvitraProjectId 1, then gives 12 back to the object. Key 1 is also
                            // what UpdateRalvitraSessionProjectIds and the ProjectAggregation
                            // methods write into ProjectId fields.
                            project.RalvitraProjectId = 1;
                            rowCount = await connection.InsertAsync(project);
                            project.RalvitraProjectId = id;
                            // state now reflects the copy's insert; the private insert and
                            // InitDatabase had to succeed to reach here.
                            state = rowCount > 0;

                            await connectionProvider.CloseAsyncConnection(connection);
                        }
                        catch (Exception e)
                        {
                            try
                            {
                                await connectionProvider.CloseAsyncConnection(connection);
                            }
                            catch (Exception e2)
                            {
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                            }

                            Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                        }
                    }
                }

                // Reached on each non-exception path, including a failed private insert or a
                // failed InitDatabase, so the private connection is closed in each of those cases.
                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                return state;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Updates the private row first and, only if that changed a row, writes the same values
        /// into the project's own database. The result is false when the project is unknown in the
        /// private database, when either update changes nothing, or when the per-project database
        /// has no project row.
        /// </summary>
        public async Task<bool> SaveRalvitraProject(Project project)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            var state = false;
            try
            {
                // The lookup uses the private key, which also serves as the per-project database
                // id below.
                var sqlProject = await privateConnection.Table<Project>().Where(t => t.RalvitraProjectId == project.RalvitraProjectId).FirstOrDefaultAsync();

                if (sqlProject != null)
                {
                    // UpdateAsync matches on the object's primary key, which still holds the
                    // private id at this point.
                    var rowCount = await privateConnection.UpdateAsync(project);
                    if (rowCount < 1)
                    {
                        await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                        state = false;
                    }
                    else
                    {
                        var id = sqlProject.RalvitraProjectId;
                        var connection = await connectionProvider.GetAsyncConnection(id);
                        try
                        {
                            // No filter: the first Project row in the project database is taken as
                            // its copy.
                            var dbProject = await connection.Table<Project>().FirstOrDefaultAsync();
                            if (dbProject != null)
                            {
                                // The project row in the per-project database has its own id (1
                                // when created by CreateRalvitraProject), so the update is keyed on
                                // that id rather than the private one. The private id is put back
                                // afterwards, so the caller's object is left as it was passed in.
                                project.RalvitraProjectId = dbProject.RalvitraProjectId;
                                rowCount = await connection.UpdateAsync(project);
                                project.RalvitraProjectId = id;

                                // Only the per-project update decides the result; the private
                                // update has already succeeded by this point.
                                state = rowCount >= 1;
                            }

                            await connectionProvider.CloseAsyncConnection(connection);
                        }
                        catch (Exception e)
                        {
                            try
                            {
                                await connectionProvider.CloseAsyncConnection(connection);
                            }
                            catch (Exception e2)
                            {
                                Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                            }

                            Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                        }
                    }
                }

                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                return state;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Removes the private Project row and then the project's database file. A missing row
        /// gives false and deletes nothing. If DeleteDatabase throws, the private row is already
        /// gone, the error is tracked and the method returns false.
        /// </summary>
        public async Task<bool> DeleteRalvitraProject(int projectId)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            var state = false;
            try
            {
                var sqlProject = await privateConnection.Table<Project>().Where(t => t.RalvitraProjectId == projectId).FirstOrDefaultAsync();

                if (sqlProject != null)
                {
                    var id = sqlProject.RalvitraProjectId;
                    // Deleted through the loaded object, whose primary key identifies the row.
                    var rowCount = await privateConnection.DeleteAsync(sqlProject);
                    if (rowCount < 1)
                    {
                        state = false;
                    }
                    else
                    {
                        // The file is deleted only after the private row is removed, and it is
                        // located by the id read from that row.
                        connectionProvider.DeleteDatabase(id);
                        state = true;
                    }
                }

                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            // state holds the last value set before any exception, so it is false unless the file
            // deletion completed.
            return state;
        }

        /// <summary>
        /// Lists projects from the private database only; the copies inside per-project databases
        /// are not read.
        /// </summary>
        public async Task<IQueryable<Project>> GetRalvitraProjects(params Expression<Func<Project, object>>[] properties)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var users = await privateConnection.Table<Project>().ToListAsync();
                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                return users.AsQueryable();
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return null;
        }

        /// <summary>
        /// Reads one project by its private key from the private database; the copy in the project
        /// database is not consulted.
        /// </summary>
        public async Task<Project> GetRalvitraProject(int projectId, params Expression<Func<Project, object>>[] properties)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var project = await privateConnection.Table<Project>().Where(t => t.RalvitraProjectId == projectId).FirstOrDefaultAsync();
                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                return project;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }
        #endregion

        #region Ralvitra.Model.Session
        /// <summary>
        /// Inserts into the database of the project named by LastProjectId. Unlike most methods
        /// here, the settings lookup sits inside the outer try, so missing settings are tracked and
        /// give false instead of throwing.
        /// </summary>
        public async Task<bool> CreateRalvitraSession(RalvitraSession session)
        {
            try
            {
                var state = await GetApplicationSettings();
                // A null LastProjectId becomes 0, and the connection then targets whatever
                // database the provider maps to id 0.
                var projectId = state.LastProjectId.GetValueOrDefault();

                var connection = await connectionProvider.GetAsyncConnection(projectId);
                try
                {
                    int rowCount = await connection.InsertAsync(session);
                    await connectionProvider.CloseAsyncConnection(connection);
                    return rowCount > 0;
                }
                catch (Exception e)
                {
                    try
                    {
                        await connectionProvider.CloseAsyncConnection(connection);
                    }
                    catch (Exception e2)
                    {
                        Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                    }

                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                }
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Confirms the session exists in the current project's database, then updates it by key.
        /// The inner catch closes the connection without a guard of its own. If that close fails,
        /// the outer handler tracks its error and returns false.
        /// </summary>
        public async Task<bool> SaveRalvitraSession(RalvitraSession session)
        {
            try
            {
                var state = await GetApplicationSettings();
                var projectId = state.LastProjectId.GetValueOrDefault();

                var connection = await connectionProvider.GetAsyncConnection(projectId);
                bool returnState = false;
                try
                {
                    // The existence check lets an unknown session return false, because
                    // returnState starts false and is set only by a real update.
                    var db = await connection.Table<RalvitraSession>().Where(t => t.RalvitraSessionId == session.RalvitraSessionId).FirstOrDefaultAsync();

                    if (db != null)
                    {
                        int rowCount = await connection.UpdateAsync(session);
                        returnState = rowCount > 0;
                    }

                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e)
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                }

                return returnState;
            }
            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Looks the session up first, then deletes it by primary key from the current project's
        /// database. Locations and session aggregations that refer to it are not removed here.
        /// </summary>
        public async Task<bool> DeleteRalvitraSession(int sessionId)
        {
            // Settings are read before the try here, so a missing settings row throws to the
            // caller rather than giving false. Each method below that starts this way behaves the
            // same.
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var sqlSession = await connection.Table<RalvitraSession>().Where(t => t.RalvitraSessionId == sessionId).FirstOrDefaultAsync();

                if (sqlSession != null)
                {
                    // Deletes by primary key after the lookup, so a missing session never reaches
                    // this call.
                    int rowCount = await connection.DeleteAsync<RalvitraSession>(sessionId);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Sets ProjectId to 1 on every session in the given project database, updating only the
        /// rows that differ. Each session then refers to key 1, the key the project row gets inside
        /// its own database (see CreateRalvitraProject). The method returns true in every case and
        /// tracks its errors. Example: sessions with ProjectId 12, 1 and 12 cause two updates.
        /// </summary>
        private async Task<bool> UpdateRalvitraSessionProjectIds(int pojectid)
        {
            var connection = await connectionProvider.GetAsyncConnection(pojectid);
            try
            {
                // All sessions are read into memory first and updated one at a time, so an
                // exception part way leaves the earlier updates in place.
                var sessions = await connection.Table<RalvitraSession>().ToListAsync();
                foreach (var session in sessions)
                {
                    // Rows already at 1 are skipped, so running this again changes nothing.
                    if (session.ProjectId != 1)
                    {
                        session.ProjectId = 1;
                        await connection.UpdateAsync(session);
                    }
                }
                await connectionProvider.CloseAsyncConnection(connection);
            }
            catch (Exception e3)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e3);
            }

            return true;
        }

        /// <summary>
        /// Takes the project id explicitly instead of using LastProjectId, so it can read any
        /// project's database; GetLocationFilePaths relies on this. All sessions come back
        /// unfiltered, as an in-memory queryable.
        /// </summary>
        public async Task<IQueryable<RalvitraSession>> GetRalvitraSessions(int pojectid, params Expression<Func<RalvitraSession, object>>[] properties)
        {
            var connection = await connectionProvider.GetAsyncConnection(pojectid);
            try
            {
                var sessions = await connection.Table<RalvitraSession>().ToListAsync();
                await connectionProvider.CloseAsyncConnection(connection);
                return sessions.AsQueryable();
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }

        /// <summary>
        /// Returns a single session by key from the current project's database. A session stored in
        /// another project's database is not found.
        /// </summary>
        public async Task<RalvitraSession> GetRalvitraSession(int sessionId, params Expression<Func<RalvitraSession, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var session = await connection.Table<RalvitraSession>().Where(t => t.RalvitraSessionId == sessionId).FirstOrDefaultAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return session;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }
        #endregion

        #region Ralvitra.Model.Location

        /// <summary>
        /// Inserts into the current project's database. The row's RalvitraSessionId is what
        /// GetRalvitraLocations and GetLocationFilePaths filter on.
        /// </summary>
        public async Task<bool> CreateRalvitraLocation(RalvitraLocation locaiton)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                int rowCount = await connection.InsertAsync(locaiton);
                await connectionProvider.CloseAsyncConnection(connection);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Confirms the location exists in the current project's database, then updates it by key.
        /// Returns false when it is not there.
        /// </summary>
        public async Task<bool> SaveRalvitraLocation(RalvitraLocation location)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var user = await connection.Table<RalvitraLocation>().Where(t => t.RalvitraLocationId == location.RalvitraLocationId).FirstOrDefaultAsync();
                 
                if (user != null)
                {
                    int rowCount = await connection.UpdateAsync(location);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Looks the location up, then deletes it by key. Compactions, files, drops and location
        /// aggregations that point at it through LocationId are left in place.
        /// </summary>
        public async Task<bool> DeleteRalvitraLocation(int locationId)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var sqlLocation = await connection.Table<RalvitraLocation>().Where(t => t.RalvitraLocationId == locationId).FirstOrDefaultAsync();
                if (sqlLocation != null)
                {
                    int rowCount = await connection.DeleteAsync<RalvitraLocation>(locationId);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Returns the locations of one session, searched only in the current project's database.
        /// The queryable is empty when the session has none, and null on a failed read.
        /// </summary>
        public async Task<IQueryable<RalvitraLocation>> GetRalvitraLocations(int sesisonId, params Expression<Func<RalvitraLocation, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var sessions = await connection.Table<RalvitraLocation>().Where(t => t.RalvitraSessionId == sesisonId).ToListAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return sessions.AsQueryable();
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return null;
        }

        /// <summary>
        /// Returns a single location by key from the current project's database, or null for no
        /// match or a failed read.
        /// </summary>
        public async Task<RalvitraLocation> GetRalvitraLocation(int locationId, params Expression<Func<RalvitraLocation, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var location = await connection.Table<RalvitraLocation>().Where(t => t.RalvitraLocationId == locationId).FirstOrDefaultAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return location;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }
        #endregion

        #region Ralvitra.Model.Compaction

        /// <summary>
        /// Inserts a compaction into the current project's database. Its LocationId links it to a
        /// location for GetCompactions.
        /// </summary>
        public async Task<bool> CreateCompaction(Compaction compaction)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                int rowCount = await connection.InsertAsync(compaction);
                await connectionProvider.CloseAsyncConnection(connection);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Checks existence by CompactionId, then updates by key. Returns false when the compaction
        /// is not in the current project's database.
        /// </summary>
        public async Task<bool> SaveCompaction(Compaction compaction)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var user = await connection.Table<Compaction>().Where(t => t.CompactionId == compaction.CompactionId).FirstOrDefaultAsync();

                if (user != null)
                {
                    int rowCount = await connection.UpdateAsync(compaction);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Looks the compaction up, then deletes it by key; returns false when it is absent.
        /// </summary>
        public async Task<bool> DeleteCompaction(int compactionId)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var sqlLocation = await connection.Table<Compaction>().Where(t => t.CompactionId == compactionId).FirstOrDefaultAsync();
                if (sqlLocation != null)
                {
                    int rowCount = await connection.DeleteAsync<Compaction>(compactionId);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Returns the compactions whose LocationId matches, from the current project's database
        /// only.
        /// </summary>
        public async Task<IQueryable<Compaction>> GetCompactions(int locationId, params Expression<Func<Compaction, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var sessions = await connection.Table<Compaction>().Where(t => t.LocationId == locationId).ToListAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return sessions.AsQueryable();
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return null;
        }

        /// <summary>
        /// Returns a single compaction by key, or null for no match or a failed read.
        /// </summary>
        public async Task<Compaction> GetCompaction(int compactionId, params Expression<Func<Compaction, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var location = await connection.Table<Compaction>().Where(t => t.CompactionId == compactionId).FirstOrDefaultAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return location;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }

        #endregion

        #region Ralvitra.Model.Location.RalvitraLocationFile

        /// <summary>
        /// Inserts a location file row into the current project's database. GetLocationFilePaths
        /// later reads its Path.
        /// </summary>
        public async Task<bool> CreateRalvitraLocationFile(RalvitraLocationFile locationFile)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                int rowCount = await connection.InsertAsync(locationFile);
                await connectionProvider.CloseAsyncConnection(connection);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Checks existence by RalvitraLocationFileId, then updates by key; returns false when the
        /// row is absent.
        /// </summary>
        public async Task<bool> SaveRalvitraLocationFile(RalvitraLocationFile locationFile)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var user = await connection.Table<RalvitraLocationFile>().Where(t => t.RalvitraLocationFileId == locationFile.RalvitraLocationFileId).FirstOrDefaultAsync();

                if (user != null)
                {
                    int rowCount = await connection.UpdateAsync(locationFile);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Looks the file row up, then deletes it by key. Only the database row is removed; the
        /// file at its Path is not touched.
        /// </summary>
        public async Task<bool> DeleteRalvitraLocationFile(int locationFileId)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var sqlLocation = await connection.Table<RalvitraLocationFile>().Where(t => t.RalvitraLocationFileId == locationFileId).FirstOrDefaultAsync();
                if (sqlLocation != null)
                {
                    int rowCount = await connection.DeleteAsync<RalvitraLocationFile>(locationFileId);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Returns the file rows whose LocationId matches, from the current project's database.
        /// </summary>
        public async Task<IQueryable<RalvitraLocationFile>> GetRalvitraLocationFiles(int locationId, params Expression<Func<RalvitraLocationFile, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var sessions = await connection.Table<RalvitraLocationFile>().Where(t => t.LocationId == locationId).ToListAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return sessions.AsQueryable();
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return null;
        }

        /// <summary>
        /// Sessions, locations and files are all read from the given project's database. The
        /// result is the flat list of file paths,
        /// sessions first and then locations in order. Any null query result throws here.
        /// </summary>
        public async Task<List<string>> GetLocationFilePaths(int projectId)
        {
            List<string> allLocFiles = new List<string>();
            // GetRalvitraSessions opens and closes its own connection before this method opens
            // one. A null result from it makes ToList throw ArgumentNullException, which
            // propagates because this method has no catch.
            var sessions = (await GetRalvitraSessions(projectId)).ToList();
            // Opened after the sessions are read and closed in the finally, so it is released even
            // when a query throws; the exception still reaches the caller.
            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                foreach (var ses in sessions)
                {
                    var sessionId = ses.RalvitraSessionId;
                    // One query per session and one per location. Example: 3 sessions with 2
                    // locations each mean 3 location queries and 6 file queries.
                    var locations = await connection.Table<RalvitraLocation>().Where(t => t.RalvitraSessionId == sessionId).ToListAsync();
                    foreach (var loc in locations)
                    {
                        var locationId = loc.RalvitraLocationId;
                        var locfiles = await connection.Table<RalvitraLocationFile>().Where(t => t.LocationId == locationId).ToListAsync();
                        // Paths are appended in query order. Example: session A with locations
                        // holding files a1 and a2, and session B with none, gives the list a1, a2.
                        allLocFiles.AddRange(locfiles.Select(r => r.Path));
                    }
                }
            }
            finally
            {
                await connectionProvider.CloseAsyncConnection(connection);
            }

            return allLocFiles;
        }

        /// <summary>
        /// Returns a single location file by key from the current project's database.
        /// </summary>
        public async Task<RalvitraLocationFile> GetRalvitraLocationFile(int locationFileId, params Expression<Func<RalvitraLocationFile, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var location = await connection.Table<RalvitraLocationFile>().Where(t => t.RalvitraLocationFileId == locationFileId).FirstOrDefaultAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return location;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }

        #endregion

        #region Ralvitra.Model.Drop.RalvitraDrop

        /// <summary>
        /// Inserts a drop into the current project's database. Its LocationId groups it for
        /// GetRalvitraDrops.
        /// </summary>
        public async Task<bool> CreateRalvitraDrop(RalvitraDrop drop)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                int rowCount = await connection.InsertAsync(drop);
                await connectionProvider.CloseAsyncConnection(connection);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Confirms the drop exists, then updates it by key. Returns false when it is absent from
        /// the current project's database.
        /// </summary>
        public async Task<bool> SaveRalvitraDrop(RalvitraDrop drop)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var db = await connection.Table<RalvitraDrop>().Where(t => t.RalvitraDropId == drop.RalvitraDropId).FirstOrDefaultAsync();

                if (db != null)
                {
                    int rowCount = await connection.UpdateAsync(drop);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Looks the drop up, then deletes it by key. Its raw data, measurements and settings rows
        /// stay; DeleteRalvitraDropMeasurments removes measurements separately.
        /// </summary>
        public async Task<bool> DeleteRalvitraDrop(int dropId)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var db = await connection.Table<RalvitraDrop>().Where(t => t.RalvitraDropId == dropId).FirstOrDefaultAsync();
                if (db != null)
                {
                    int rowCount = await connection.DeleteAsync<RalvitraDrop>(dropId);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Returns the drops whose LocationId matches, from the current project's database.
        /// </summary>
        public async Task<IQueryable<RalvitraDrop>> GetRalvitraDrops(int locaitonId, params Expression<Func<RalvitraDrop, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var sessions = await connection.Table<RalvitraDrop>().Where(t => t.LocationId == locaitonId).ToListAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return sessions.AsQueryable();
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return null;
        }

        /// <summary>
        /// Returns a single drop by key, or null for no match or a failed read.
        /// </summary>
        public async Task<RalvitraDrop> GetRalvitraDrop(int dropId, params Expression<Func<RalvitraDrop, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var location = await connection.Table<RalvitraDrop>().Where(t => t.RalvitraDropId == dropId).FirstOrDefaultAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return location;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }

        #endregion

        #region Ralvitra.Model.Drop.RalvitraDropRawData

        /// <summary>
        /// Inserts a raw-data row for a drop into the current project's database.
        /// </summary>
        public async Task<bool> CreateRalvitraDropRawData(RalvitraDropRawData dropData)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                int rowCount = await connection.InsertAsync(dropData);
                await connectionProvider.CloseAsyncConnection(connection);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Checks existence by RalvitraDropRawDataId, then updates by key; returns false when the
        /// row is absent.
        /// </summary>
        public async Task<bool> SaveRalvitraDropRawData(RalvitraDropRawData dropData)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var db = await connection.Table<RalvitraDropRawData>().Where(t => t.RalvitraDropRawDataId == dropData.RalvitraDropRawDataId).FirstOrDefaultAsync();

                if (db != null)
                {
                    int rowCount = await connection.UpdateAsync(dropData);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Looks the raw-data row up, then deletes it by key; returns false when it is absent.
        /// </summary>
        public async Task<bool> DeleteRalvitraDropRawData(int rawDataId)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var db = await connection.Table<RalvitraDropRawData>().Where(t => t.RalvitraDropRawDataId == rawDataId).FirstOrDefaultAsync();
                if (db != null)
                {
                    int rowCount = await connection.DeleteAsync<RalvitraDropRawData>(rawDataId);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Returns a single raw-data row by key from the current project's database.
        /// </summary>
        public async Task<RalvitraDropRawData> GetRalvitraDropRawData(int rawDataId, params Expression<Func<RalvitraDropRawData, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var location = await connection.Table<RalvitraDropRawData>().Where(t => t.RalvitraDropRawDataId == rawDataId).FirstOrDefaultAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return location;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }

        #endregion

        #region Ralvitra.Model.Drop.RalvitraDropMeasurment

        /// <summary>
        /// Inserts one measurement into the current project's database. The list overload below
        /// inserts many in one call.
        /// </summary>
        public async Task<bool> CreateRalvitraDropMeasurment(RalvitraDropMeasurement measurment)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                int rowCount = await connection.InsertAsync(measurment);
                await connectionProvider.CloseAsyncConnection(connection);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Inserts the whole list with one InsertAllAsync call, which sqlite-net runs in a
        /// transaction by default, so a failure part way is rolled back. The result is true when at
        /// least one row was added; an empty list gives false.
        /// </summary>
        public async Task<bool> CreateRalvitraDropMeasurment(List<RalvitraDropMeasurement> measurments)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                int rowCount = await connection.InsertAllAsync(measurments);
                await connectionProvider.CloseAsyncConnection(connection);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Confirms the measurement exists, then updates it by key; returns false when it is
        /// absent.
        /// </summary>
        public async Task<bool> SaveRalvitraDropMeasurment(RalvitraDropMeasurement measurment)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var db = await connection.Table<RalvitraDropMeasurement>().Where(t => t.RalvitraDropMeasurementId == measurment.RalvitraDropMeasurementId).FirstOrDefaultAsync();

                if (db != null)
                {
                    int rowCount = await connection.UpdateAsync(measurment);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Looks one measurement up, then deletes it by key.
        /// </summary>
        public async Task<bool> DeleteRalvitraDropMeasurment(int measurmentId)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var db = await connection.Table<RalvitraDropMeasurement>().Where(t => t.RalvitraDropMeasurementId == measurmentId).FirstOrDefaultAsync();
                if (db != null)
                {
                    int rowCount = await connection.DeleteAsync<RalvitraDropMeasurement>(measurmentId);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Deletes every measurement of one drop with a single SQL statement, where == is SQLite's
        /// equality operator. The result is false when no row matched as well as on error. Example:
        /// a drop with 40 measurements gives rowCount 40 and true.
        /// </summary>
        public async Task<bool> DeleteRalvitraDropMeasurments(int dropId)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                // dropId is passed as the statement's argument and bound to its single parameter,
                // not pasted into the SQL text.
                int rowCount = await connection.ExecuteAsync("delete from RalvitraDropMeasurement where DropId == @id", dropId);
                await connectionProvider.CloseAsyncConnection(connection);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Returns the measurements whose DropId matches, as an in-memory queryable.
        /// </summary>
        public async Task<IQueryable<RalvitraDropMeasurement>> GetRalvitraDropMeasurments(int dropId, params Expression<Func<RalvitraDropMeasurement, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var sessions = await connection.Table<RalvitraDropMeasurement>().Where(t => t.DropId == dropId).ToListAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return sessions.AsQueryable();
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return null;
        }

        /// <summary>
        /// Returns a single measurement by key from the current project's database.
        /// </summary>
        public async Task<RalvitraDropMeasurement> GetRalvitraDropMeasurment(int measurmentdD, params Expression<Func<RalvitraDropMeasurement, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var location = await connection.Table<RalvitraDropMeasurement>().Where(t => t.RalvitraDropMeasurementId == measurmentdD).FirstOrDefaultAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return location;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }

        #endregion

        #region Ralvitra.Model.Drop.RalvitraDropSettings

        /// <summary>
        /// Inserts a drop settings row into the current project's database.
        /// </summary>
        public async Task<bool> CreateRalvitraDropSettings(RalvitraDropSettings sg)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                int rowCount = await connection.InsertAsync(sg);
                await connectionProvider.CloseAsyncConnection(connection);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Confirms the settings row exists, then updates it by key. Here settings holds the app
        /// settings and state holds the stored drop settings row, the reverse of the naming in the
        /// neighbouring methods.
        /// </summary>
        public async Task<bool> SaveRalvitraDropSettings(RalvitraDropSettings sg)
        {
            var settings = await GetApplicationSettings();
            var projectId = settings.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var state = await connection.Table<RalvitraDropSettings>().Where(t => t.RalvitraDropSettingsId == sg.RalvitraDropSettingsId).FirstOrDefaultAsync();

                if (state != null)
                {
                    int rowCount = await connection.UpdateAsync(sg);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Looks the settings row up, then deletes it by key.
        /// </summary>
        public async Task<bool> DeleteRalvitraDropSettigns(int settingsId)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var db = await connection.Table<RalvitraDropSettings>().Where(t => t.RalvitraDropSettingsId == settingsId).FirstOrDefaultAsync();
                if (db != null)
                {
                    int rowCount = await connection.DeleteAsync<RalvitraDropSettings>(settingsId);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Returns a single drop settings row by key, or null for no match or a failed read.
        /// </summary>
        public async Task<RalvitraDropSettings> GetDropSettings(int settingsId, params Expression<Func<RalvitraDropSettings, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var location = await connection.Table<RalvitraDropSettings>().Where(t => t.RalvitraDropSettingsId == settingsId).FirstOrDefaultAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return location;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }
        #endregion

        #region Ralvitra.Model.Settings.UserDeviceSettings

        /// <summary>
        /// User settings live in the private database, so this method and the other user settings
        /// methods do not depend on LastProjectId. This one inserts a device settings row.
        /// </summary>
        public async Task<bool> CreateRalvitraUserDeviceSettings(UserDeviceSettings uSettings)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                int rowCount = await privateConnection.InsertAsync(uSettings);
                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Confirms the row exists, then updates it by key. The cached device settings are not
        /// refreshed; SetUserDeviceSettings replaces them.
        /// </summary>
        public async Task<bool> SaveRalvitraUserDeviceSettings(UserDeviceSettings uSettings)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var settings = await privateConnection.Table<UserDeviceSettings>().Where(t => t.UserDeviceSettingsId == uSettings.UserDeviceSettingsId).FirstOrDefaultAsync();

                if (settings != null)
                {
                    int rowCount = await privateConnection.UpdateAsync(uSettings);
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Looks the row up, then deletes it by key. The cache is not cleared, so GetDeviceSettings
        /// keeps returning a cached copy until it is replaced.
        /// </summary>
        public async Task<bool> DeleteRalvitraUserDeviceSettings(int uSettingsId)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var settings = await privateConnection.Table<UserDeviceSettings>().Where(t => t.UserDeviceSettingsId == uSettingsId).FirstOrDefaultAsync();

                if (settings != null)
                {
                    int rowCount = await privateConnection.DeleteAsync<UserDeviceSettings>(uSettingsId);
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Lookup by key, used by GetDeviceSettings; returns null for no match or a failed read.
        /// </summary>
        public async Task<UserDeviceSettings> GetRalvitraUserDeviceSettings(int uSettingsId, params Expression<Func<UserDeviceSettings, object>>[] properties)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var location = await privateConnection.Table<UserDeviceSettings>().Where(t => t.UserDeviceSettingsId == uSettingsId).FirstOrDefaultAsync();
                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                return location;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }

        #endregion

        #region Ralvitra.Model.Settings.UserCalculationSettings

        /// <summary>
        /// Inserts a calculation settings row into the private database.
        /// </summary>
        public async Task<bool> CreateRalvitraUserCalculationSettings(UserCalculationSettings uSettings)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                int rowCount = await privateConnection.InsertAsync(uSettings);
                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Confirms the row exists, then updates it by key; the cached calculation settings are
        /// left as they are.
        /// </summary>
        public async Task<bool> SaveRalvitraUserCalculationSettings(UserCalculationSettings uSettings)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var settings = await privateConnection.Table<UserCalculationSettings>().Where(t => t.UserCalculationSettingsId == uSettings.UserCalculationSettingsId).FirstOrDefaultAsync();

                if (settings != null)
                {
                    int rowCount = await privateConnection.UpdateAsync(uSettings);
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Looks the row up, then deletes it by key; the cached copy is not cleared.
        /// </summary>
        public async Task<bool> DeleteRalvitraUserCalculationSettings(int uSettingsId)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var settings = await privateConnection.Table<UserCalculationSettings>().Where(t => t.UserCalculationSettingsId == uSettingsId).FirstOrDefaultAsync();

                if (settings != null)
                {
                    int rowCount = await privateConnection.DeleteAsync<UserCalculationSettings>(uSettingsId);
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Lookup by key, used by GetCalculationSettings.
        /// </summary>
        public async Task<UserCalculationSettings> GetRalvitraUserCalculationSettings(int uSettingsId, params Expression<Func<UserCalculationSettings, object>>[] properties)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var location = await privateConnection.Table<UserCalculationSettings>().Where(t => t.UserCalculationSettingsId == uSettingsId).FirstOrDefaultAsync();
                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                return location;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }

        #endregion

        #region Ralvitra.Model.Settings.UserCompactionSettings

        /// <summary>
        /// Inserts a compaction settings row into the private database.
        /// </summary>
        public async Task<bool> CreateRalvitraUserCompactionSettings(UserCompactionSettings uSettings)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                int rowCount = await privateConnection.InsertAsync(uSettings);
                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Confirms the row exists, then updates it by key; the cache is left alone.
        /// </summary>
        public async Task<bool> SaveRalvitraUserCompactionSettings(UserCompactionSettings uSettings)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var settings = await privateConnection.Table<UserCompactionSettings>().Where(t => t.UserCompactionSettingsId == uSettings.UserCompactionSettingsId).FirstOrDefaultAsync();

                if (settings != null)
                {
                    int rowCount = await privateConnection.UpdateAsync(uSettings);
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Looks the row up, then deletes it by key; the cached copy is not cleared.
        /// </summary>
        public async Task<bool> DeleteUserCompactionSettings(int uSettingsId)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var settings = await privateConnection.Table<UserCompactionSettings>().Where(t => t.UserCompactionSettingsId == uSettingsId).FirstOrDefaultAsync();

                if (settings != null)
                {
                    int rowCount = await privateConnection.DeleteAsync<UserCompactionSettings>(uSettingsId);
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Lookup by key, used by GetCompactionSettings.
        /// </summary>
        public async Task<UserCompactionSettings> GetRalvitraUserCompactionSettings(int uSettingsId, params Expression<Func<UserCompactionSettings, object>>[] properties)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var location = await privateConnection.Table<UserCompactionSettings>().Where(t => t.UserCompactionSettingsId == uSettingsId).FirstOrDefaultAsync();
                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                return location;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }

        #endregion

        #region Ralvitra.Model.Hardware.PairedEquipment
        /// <summary>
        /// Inserts a paired equipment row into the private database. Its EquipmentId links it to
        /// License rows for HasAccessToProLicense.
        /// </summary>
        public async Task<bool> CreatePairedEquipment(PairedEquipment equipment)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                int rowCount = await privateConnection.InsertAsync(equipment);
                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Confirms that PairedEquipmentId exists, then updates by key; returns false when it is
        /// absent.
        /// </summary>
        public async Task<bool> SavePairedEquipment(PairedEquipment equipment)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var settings = await privateConnection.Table<PairedEquipment>().Where(t => t.PairedEquipmentId == equipment.PairedEquipmentId).FirstOrDefaultAsync();

                if (settings != null)
                {
                    int rowCount = await privateConnection.UpdateAsync(equipment);
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Looks the paired row up by PairedEquipmentId, then deletes it by key. The parameter is
        /// that key, not an EquipmentId.
        /// </summary>
        public async Task<bool> DeletePairedEquipment(int equipmentId)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var settings = await privateConnection.Table<PairedEquipment>().Where(t => t.PairedEquipmentId == equipmentId).FirstOrDefaultAsync();

                if (settings != null)
                {
                    int rowCount = await privateConnection.DeleteAsync<PairedEquipment>(equipmentId);
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Reads all paired equipment into an in-memory queryable, which HasAccessToProLicense
        /// iterates.
        /// </summary>
        public async Task<IQueryable<PairedEquipment>> GetPairedEquipments(params Expression<Func<PairedEquipment, object>>[] properties)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var location = await privateConnection.Table<PairedEquipment>().ToListAsync();
                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                return location.AsQueryable();
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }

        /// <summary>
        /// Returns true when any paired device has at least one Paid license whose ExpiresOn lies
        /// after the current UTC time. Each device's licenses are read with a separate GetLicenses
        /// call, and the loop stops at the first device that qualifies. No paired devices, a failed
        /// read or an exception all give false.
        /// </summary>
        public async Task<bool> HasAccessToProLicense()
        {
            var equipments = await GetPairedEquipments();
            // Null here means GetPairedEquipments failed, and the method falls straight to false.
            if(equipments != null)
            {
                try
                {
                    // Any and the foreach both enumerate the in-memory list, so no further
                    // database access happens for the equipment itself.
                    if (equipments.Any())
                    {
                        bool hasProLicense = false;
                        foreach (var eq in equipments)
                        {
                            // Licenses are matched through the paired row's EquipmentId, not its
                            // PairedEquipmentId.
                            var licenses = await GetLicenses(eq.EquipmentId);
                            if(licenses != null)
                            {
                                var licenList = licenses.ToList();
                                // Example: device A has only a Paid license that expired
                                // yesterday, and device B one that expires tomorrow. A gives
                                // false, B gives true, the loop breaks and the result is true. A
                                // null license result keeps the previous value, which is false,
                                // because true would already have broken the loop.
                                hasProLicense = licenList.Any(i => i.Type == LicenseType.Paid && i.ExpiresOn > DateTime.UtcNow);
                            }

                            if (hasProLicense)
                            {
                                break;
                            }
                        }

                        // Returned from inside the try. The return false below covers an empty
                        // list, a null list and an exception.
                        return hasProLicense;
                    }
                }
                catch (Exception e)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns a single paired equipment row by PairedEquipmentId, or null for no match or a
        /// failed read.
        /// </summary>
        public async Task<PairedEquipment> PairedEquipment(int equipmentId, params Expression<Func<PairedEquipment, object>>[] properties)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var location = await privateConnection.Table<PairedEquipment>().Where(t => t.PairedEquipmentId == equipmentId).FirstOrDefaultAsync();
                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                return location;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }
        #endregion

        #region Ralvitra.Model.Settings.UserAggregationSettings

        /// <summary>
        /// Inserts an aggregation settings row into the private database. Its AppSystemId decides
        /// whether GetAggregationSettings picks it up.
        /// </summary>
        public async Task<bool> CreateUserAggregationSettings(UserAggregationSettings uSettings)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                int rowCount = await privateConnection.InsertAsync(uSettings);
                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Confirms the row exists, then updates it by key; the cached list is not refreshed.
        /// </summary>
        public async Task<bool> SaveUserAggregationSettings(UserAggregationSettings uSettings)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var settings = await privateConnection.Table<UserAggregationSettings>().Where(t => t.UserAggregationSettingsId == uSettings.UserAggregationSettingsId).FirstOrDefaultAsync();

                if (settings != null)
                {
                    int rowCount = await privateConnection.UpdateAsync(uSettings);
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Looks the row up, then deletes it by key. The cached list still contains the row until
        /// it is replaced.
        /// </summary>
        public async Task<bool> DeleteUserAggregationSettings(int uSettingsId)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var settings = await privateConnection.Table<UserAggregationSettings>().Where(t => t.UserAggregationSettingsId == uSettingsId).FirstOrDefaultAsync();

                if (settings != null)
                {
                    int rowCount = await privateConnection.DeleteAsync<UserAggregationSettings>(uSettingsId);
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Returns a single aggregation settings row by key.
        /// </summary>
        public async Task<UserAggregationSettings> GetUserAggregationSettings(int uSettingsId, params Expression<Func<UserAggregationSettings, object>>[] properties)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var location = await privateConnection.Table<UserAggregationSettings>().Where(t => t.UserAggregationSettingsId == uSettingsId).FirstOrDefaultAsync();
                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                return location;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }

        /// <summary>
        /// Returns the rows whose AppSystemId equals the argument; GetAggregationSettings passes
        /// the system record's own key. The queryable is empty when none match, and null on a
        /// failed read.
        /// </summary>
        public async Task<IQueryable<UserAggregationSettings>> GetUserAggregationSettingsList(int userId, params Expression<Func<LocationAggregation, object>>[] properties)
        {
            var privateConnection = await connectionProvider.GetPrivateAsyncConnection();
            try
            {
                var location = await privateConnection.Table<UserAggregationSettings>().Where(t => t.AppSystemId == userId).ToListAsync();
                await connectionProvider.CloseAsyncPrivateConnection(privateConnection);

                return location.AsQueryable();
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncPrivateConnection(privateConnection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }

        #endregion

        #region Ralvitra.Model.Project.ProjectAggregation

        /// <summary>
        /// Sets ProjectId to 1 on the caller's object before inserting, which ties the aggregation
        /// to the project row's key inside its own database. The change remains on the object
        /// afterwards.
        /// </summary>
        public async Task<bool> CreateProjectAggregation(ProjectAggregation aggregation)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                aggregation.ProjectId = 1;
                int rowCount = await connection.InsertAsync(aggregation);
                await connectionProvider.CloseAsyncConnection(connection);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Confirms the aggregation exists, then forces ProjectId to 1 on the caller's object and
        /// updates by key. When the aggregation is absent the result is false and ProjectId is left
        /// unchanged.
        /// </summary>
        public async Task<bool> SaveProjectAggregation(ProjectAggregation aggregation)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var db = await connection.Table<ProjectAggregation>().Where(t => t.ProjectAggregationId == aggregation.ProjectAggregationId).FirstOrDefaultAsync();

                if (db != null)
                {
                    aggregation.ProjectId = 1;
                    int rowCount = await connection.UpdateAsync(aggregation);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Looks the aggregation up, then deletes it by key.
        /// </summary>
        public async Task<bool> DeleteProjectAggregation(int aggregationId)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var db = await connection.Table<ProjectAggregation>().Where(t => t.ProjectAggregationId == aggregationId).FirstOrDefaultAsync();
                if (db != null)
                {
                    int rowCount = await connection.DeleteAsync<ProjectAggregation>(aggregationId);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Takes the project id explicitly and reads every ProjectAggregation row of that database
        /// without a filter. Rows written by the methods above carry ProjectId 1, the database's
        /// own project row.
        /// </summary>
        public async Task<IQueryable<ProjectAggregation>> GetProjectAggregations(int projectId, params Expression<Func<ProjectAggregation, object>>[] properties)
        {
            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var sessions = await connection.Table<ProjectAggregation>().ToListAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return sessions.AsQueryable();
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return null;
        }

        /// <summary>
        /// Returns a single project aggregation by key from the current project's database, unlike
        /// GetProjectAggregations, which takes the project id as an argument.
        /// </summary>
        public async Task<ProjectAggregation> GetProjectAggregation(int aggregationId, params Expression<Func<ProjectAggregation, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var sessions = await connection.Table<ProjectAggregation>().Where(t => t.ProjectAggregationId == aggregationId).FirstOrDefaultAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return sessions;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }

        #endregion

        #region Ralvitra.Model.Session.SessionAggregation

        /// <summary>
        /// Inserts a session aggregation into the current project's database. Its SessionId groups
        /// it for GetSessionAggregations.
        /// </summary>
        public async Task<bool> CreateSessionAggregation(SessionAggregation aggregation)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                int rowCount = await connection.InsertAsync(aggregation);
                await connectionProvider.CloseAsyncConnection(connection);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Confirms the aggregation exists, then updates it by key; returns false when it is
        /// absent.
        /// </summary>
        public async Task<bool> SaveSessionAggregation(SessionAggregation aggregation)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var db = await connection.Table<SessionAggregation>().Where(t => t.SessionAggregationId == aggregation.SessionAggregationId).FirstOrDefaultAsync();

                if (db != null)
                {
                    int rowCount = await connection.UpdateAsync(aggregation);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Looks the aggregation up, then deletes it by key.
        /// </summary>
        public async Task<bool> DeleteSessionAggregation(int aggregationId)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var db = await connection.Table<SessionAggregation>().Where(t => t.SessionAggregationId == aggregationId).FirstOrDefaultAsync();
                if (db != null)
                {
                    int rowCount = await connection.DeleteAsync<SessionAggregation>(aggregationId);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Returns the aggregations whose SessionId matches, from the current project's database.
        /// </summary>
        public async Task<IQueryable<SessionAggregation>> GetSessionAggregations(int sessionId, params Expression<Func<SessionAggregation, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var sessions = await connection.Table<SessionAggregation>().Where(h => h.SessionId == sessionId).ToListAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return sessions.AsQueryable();
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return null;
        }

        /// <summary>
        /// Returns a single session aggregation by key, or null for no match or a failed read.
        /// </summary>
        public async Task<SessionAggregation> GetSessionAggregation(int aggregationId, params Expression<Func<SessionAggregation, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var sessions = await connection.Table<SessionAggregation>().Where(t => t.SessionAggregationId == aggregationId).FirstOrDefaultAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return sessions;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }
        #endregion

        #region Ralvitra.Model.Location.LocationAggregation

        /// <summary>
        /// Inserts a location aggregation into the current project's database. Its LocationId
        /// groups it for GetLocationAggregations.
        /// </summary>
        public async Task<bool> CreateLocationAggregation(LocationAggregation aggregation)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                int rowCount = await connection.InsertAsync(aggregation);
                await connectionProvider.CloseAsyncConnection(connection);

                return rowCount > 0;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return false;
        }

        /// <summary>
        /// Confirms the aggregation exists, then updates it by key; returns false when it is
        /// absent.
        /// </summary>
        public async Task<bool> SaveLocationAggregation(LocationAggregation aggregation)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var db = await connection.Table<LocationAggregation>().Where(t => t.LocationAggregationId == aggregation.LocationAggregationId).FirstOrDefaultAsync();

                if (db != null)
                {
                    int rowCount = await connection.UpdateAsync(aggregation);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Looks the aggregation up, then deletes it by key.
        /// </summary>
        public async Task<bool> DeleteLocationAggregation(int aggregationId)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var db = await connection.Table<LocationAggregation>().Where(t => t.LocationAggregationId == aggregationId).FirstOrDefaultAsync();
                if (db != null)
                {
                    int rowCount = await connection.DeleteAsync<LocationAggregation>(aggregationId);
                    await connectionProvider.CloseAsyncConnection(connection);

                    return rowCount > 0;
                }

                await connectionProvider.CloseAsyncConnection(connection);
                return false;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return false;
        }

        /// <summary>
        /// Returns the aggregations whose LocationId matches, from the current project's database.
        /// </summary>
        public async Task<IQueryable<LocationAggregation>> GetLocationAggregations(int locationId, params Expression<Func<LocationAggregation, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var sessions = await connection.Table<LocationAggregation>().Where(j => j.LocationId == locationId).ToListAsync();
                await connectionProvider.CloseAsyncConnection(connection);

                return sessions.AsQueryable();
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }
            return null;
        }

        /// <summary>
        /// Returns a single location aggregation by key, or null for no match or a failed read.
        /// </summary>
        public async Task<LocationAggregation> GetLocationAggregation(int aggregationId, params Expression<Func<LocationAggregation, object>>[] properties)
        {
            var state = await GetApplicationSettings();
            var projectId = state.LastProjectId.GetValueOrDefault();

            var connection = await connectionProvider.GetAsyncConnection(projectId);
            try
            {
                var sessions = await connection.Table<LocationAggregation>().Where(t => t.LocationAggregationId == aggregationId).FirstOrDefaultAsync();

                await connectionProvider.CloseAsyncConnection(connection);

                return sessions;
            }
            catch (Exception e)
            {
                try
                {
                    await connectionProvider.CloseAsyncConnection(connection);
                }
                catch (Exception e2)
                {
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(e2);
                }

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
            }

            return null;
        }
        #endregion
    }
}
