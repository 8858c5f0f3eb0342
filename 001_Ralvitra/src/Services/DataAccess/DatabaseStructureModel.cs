/*
 * Reads and upgrades the schema of the app's private SQLite database. DatabaseInitialized checks
 * whether the AppSystem table exists, GetDatabaseVersion reads the stored version through it, and
 * ApplyDatabaseChanges upgrades a "2.0.0" database with UpdateTo201. If that upgrade reports
 * failure, the database file is deleted and rebuilt through the model provider and stamped as
 * "2.0.1". Each method opens its own private connection from the connection provider and closes it
 * there, and errors are logged to App Center Crashes.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Ralvitra.Model.App;
using Ralvitra.Model.Drop;
using Ralvitra.Model.Hardware;
using Ralvitra.Model.Project;
using Ralvitra.Model.Session;
using Ralvitra.Model.Settings;
using Microsoft.AppCenter.Crashes;
using SQLite;

namespace Ralvitra.Services.DataAccess
{
    public class DatabaseStructureModel : IDatabaseStructureModel
    {
        /// <summary>
        /// Supplies and closes connections to the private database and gives its file path.
        /// </summary>
        private ISqLiteConenctionProvider connectionProvider;
        /// <summary>
        /// Used only on the rebuild path to recreate the schema and write the version row.
        /// </summary>
        private IModelProvider modelProvider;


        public DatabaseStructureModel(ISqLiteConenctionProvider cProvider, IModelProvider mProvider)
        {
            connectionProvider = cProvider;
            modelProvider = mProvider;
        }

        /// <summary>
        /// Returns null when the AppSystem table does not exist; otherwise the SqlVersion of the
        /// first AppSystem row.
        /// </summary>
        public async Task<string> GetDatabaseVersion()
        {
            if (await DatabaseInitialized())
            {
                var privateConneciton = await connectionProvider.GetPrivateAsyncConnection();
                var info = await privateConneciton.Table<AppSystem>().FirstOrDefaultAsync();
                await connectionProvider.CloseAsyncPrivateConnection(privateConneciton);
                return info.SqlVersion;
            }

            return null;
        }

        /// <summary>
        /// Every path returns true, whatever the version string, including null.
        /// </summary>
        public async Task<bool> MajorDatabaseChange(string version)
        {
            // ReSharper disable once ConvertIfStatementToReturnStatement
            if (version == "2.0.1")
            {
                return await Task.FromResult(true);
            }

            if (version == "2.1.0")
            {
                return await Task.FromResult(true);
            }

            return await Task.FromResult(true);
        }

        /// <summary>
        /// Acts only on version "2.0.0"; null or any other version returns true with no change.
        /// When UpdateTo201 reports failure, the file is deleted, the schema is recreated and a
        /// version row "2.0.1" is written. If the delete or the schema rebuild throws, the error is
        /// logged and false is returned. State turns true once the rebuild succeeds, before the
        /// version row is written.
        /// </summary>
        public async Task<bool> ApplyDatabaseChanges(string version)
        {
            var state = true;
            if (version != null && version == "2.0.0")
            {
                state = await UpdateTo201();
                if (!state)
                {
                    var path = connectionProvider.GetPrivateDbPath();
                    try
                    {
                        File.Delete(path);
                        await modelProvider.InitPrivateDatabase();
                        state = true;
                        var system = new AppSystem
                        {
                            SqlVersion = "2.0.1"
                        };
                        await modelProvider.CreateAppSystem(system);
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e);
                    }
                }
            }

            return state;
        }

        /// <summary>
        /// The query on sqlite_master returns the table name when AppSystem exists and null when it
        /// does not, so a null result means not initialized. Any exception is logged and gives
        /// false.
        /// </summary>
        public async Task<bool> DatabaseInitialized()
        {
            var privateConneciton = await connectionProvider.GetPrivateAsyncConnection();

            var state = false;
            try
            {
                var result =
                    await
                        privateConneciton.ExecuteScalarAsync<string>(
                            "SELECT name FROM sqlite_master WHERE type='table' and name='AppSystem';");
                await connectionProvider.CloseAsyncPrivateConnection(privateConneciton);
                state = result != null;
            }
            catch (Exception err)
            {
                Crashes.TrackError(err);
            }

            return state;
        }

        /// <summary>
        /// Each step runs on its own so that one failure does not stop the rest; an exception is
        /// logged and leaves the result unchanged. Zero affected rows is no failure either: DDL
        /// reports none, and a table to clear may already be empty.
        /// </summary>
        private async Task<bool> UpdateTo201()
        {
            // One connection serves all five steps and is closed once after the last one.
            var privateConneciton = await connectionProvider.GetPrivateAsyncConnection();
            var state = true;
            try
            {
                // The column is added before the User rows are deleted further down.
                var alter = await privateConneciton.ExecuteAsync("ALTER TABLE User ADD COLUMN AccountType Integer");
                state &= alter >= 0;
            }
            catch (Exception err)
            {
                Crashes.TrackError(err);
            }

            try
            {
                var alter = await privateConneciton.ExecuteAsync("DROP TABLE AdalTokenCache");
                state &= alter >= 0;
            }
            catch (Exception err)
            {
                Crashes.TrackError(err);
            }

            try
            {
                var alter = await privateConneciton.ExecuteAsync("DELETE FROM User");
                state &= alter >= 0;
            }
            catch (Exception err)
            {
                Crashes.TrackError(err);
            }

            try
            {
                var alter = await privateConneciton.ExecuteAsync("DELETE FROM MsalTokenCache");
                state &= alter >= 0;
            }
            catch (Exception err)
            {
                Crashes.TrackError(err);
            }

            try
            {
                var alter = await privateConneciton.ExecuteAsync("DELETE FROM AppSystem");
                state &= alter >= 0;
            }
            catch (Exception err)
            {
                Crashes.TrackError(err);
            }

            // Reached even when steps fail, because each step catches its own exception.
            await connectionProvider.CloseAsyncPrivateConnection(privateConneciton);
            return state;
        }
    }
}
