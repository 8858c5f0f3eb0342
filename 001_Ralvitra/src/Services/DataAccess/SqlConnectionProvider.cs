/*
 * Builds file paths for one private SQLite database and for per-project public databases under the
 * user's documents folder. It hands out SQLiteAsyncConnection objects guarded by two one-slot
 * semaphores. Each Get connection method waits on its semaphore before opening, and the matching
 * Close method closes the connection and releases the semaphore. Every connection taken must
 * therefore be closed: a second Get waits until that close happens. The public semaphore is shared
 * by every project id and by the name-based overload, so only one public connection is out at a
 * time across all projects.
 */
using Ralvitra.AppResources;
using Microsoft.AppCenter.Crashes;
using SQLite;
using System;
using System.IO;
using System.Threading;

namespace Ralvitra.Services.DataAccess
{
    public class SqlConnectionProvider : ISqLiteConenctionProvider
    {
        /// <summary>
        /// Each semaphore starts with one free slot and allows at most one. A Release without a
        /// matching wait therefore throws SemaphoreFullException.
        /// </summary>
        private SemaphoreSlim privateConnecitonLock = new SemaphoreSlim(1, 1);
        private SemaphoreSlim publicConnecitonLock = new SemaphoreSlim(1, 1);

        /// <summary>
        /// Removes the project's folder and everything in it recursively, and does nothing when the
        /// folder is absent.
        /// </summary>
        public void DeleteDatabase(int projectId)
        {
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            // String.Format puts the project id into the configured folder pattern's {0}
            // placeholder, if it has one. GetDbFolder and GetDbPath build the same folder path the
            // same way.
            var docsFolder = String.Format(AppConfiguration.SqlPublicDatabaseFolder, projectId);
            var dbFolder = Path.Combine(folderPath, docsFolder);

            if (Directory.Exists(dbFolder))
            {
                Directory.Delete(dbFolder, true);
            }
        }

        public void DeletePrivateDatabase()
        {
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var docsFolder = AppConfiguration.SqlPrivateDatabaseFolder;
            var dbFolder = Path.Combine(folderPath, docsFolder);

            if (Directory.Exists(dbFolder))
            {
                Directory.Delete(dbFolder, true);
            }
        }

        /// <summary>
        /// Opens the same path with the same flags as GetAsyncConnection(int) and holds the same
        /// public lock, so Close it with CloseAsyncConnection.
        /// </summary>
        public async System.Threading.Tasks.Task<SQLiteAsyncConnection> GetAsyncCompressedConnection(int projectId)
        {
            var path = GetDbPath(projectId);

            // GetDbPath runs before the wait, so the folder may be created while another caller
            // still holds the lock.
            await publicConnecitonLock.WaitAsync();
            var asynConn = new SQLiteAsyncConnection(path, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex);
            return asynConn;
        }

        /// <summary>
        /// Passes dbName straight to sqlite-net with the library's default open flags, yet still
        /// takes the shared public lock.
        /// </summary>
        public async System.Threading.Tasks.Task<SQLiteAsyncConnection> GetAsyncConnection(string dbName)
        {
            await publicConnecitonLock.WaitAsync();
            var asyncConn = new SQLiteAsyncConnection(dbName);
            return asyncConn;
        }

        public async System.Threading.Tasks.Task<SQLiteAsyncConnection> GetAsyncConnection(int projectId)
        {
            var path = GetDbPath(projectId);
            await publicConnecitonLock.WaitAsync();
            var asyncConn = new SQLiteAsyncConnection(path, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex);
            return asyncConn;
        }

        /// <summary>
        /// Unlike GetDbPath, this returns the folder without creating it.
        /// </summary>
        public string GetDbFolder(int projectId)
        {
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var docsFolder = String.Format(AppConfiguration.SqlPublicDatabaseFolder, projectId);
            var dbFolder = Path.Combine(folderPath, docsFolder);
            return dbFolder;
        }

        public string GetPrivateDbFolder()
        {
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            var docsFolder = AppConfiguration.SqlPrivateDatabaseFolder;
            var dbFolder = Path.Combine(folderPath, docsFolder);
            return dbFolder;
        }

        public string GetDbPath(int projectId)
        {
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            var docsFolder = String.Format(AppConfiguration.SqlPublicDatabaseFolder, projectId);
            var dbFolder = Path.Combine(folderPath, docsFolder);

            // The folder is created on demand because SQLite's Create flag creates the database
            // file but not missing parent folders.
            if (!Directory.Exists(dbFolder))
            {
                Directory.CreateDirectory(dbFolder);
            }

            // The file name pattern is also formatted with the project id, inside the per-project
            // folder.
            var dbName = String.Format(AppConfiguration.SqlPublicDatabaseFileName, projectId);
            var path = Path.Combine(dbFolder, dbName);
            return path;
        }

        /// <summary>
        /// Waits on the private lock, which is separate from the public one, so one private and one
        /// public connection can be open at the same time.
        /// </summary>
        public async System.Threading.Tasks.Task<SQLiteAsyncConnection> GetPrivateAsyncConnection()
        {
            var privatePath = GetPrivateDbPath();
            await privateConnecitonLock.WaitAsync();
            var asyncConn = new SQLiteAsyncConnection(privatePath, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex);
            return asyncConn;
        }

        public string GetPrivateDbPath()
        {
            string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

            var docsFolder = AppConfiguration.SqlPrivateDatabaseFolder;
            var dbFolder = Path.Combine(folderPath, docsFolder);

            if (!Directory.Exists(dbFolder))
            {
                Directory.CreateDirectory(dbFolder);
            }

            var dbName = AppConfiguration.SqlPrivateDatabaseFileName;
            var privatePath = Path.Combine(dbFolder, dbName);
            return privatePath;
        }

        /// <summary>
        /// The lock is released after closing. A close error is reported, not thrown.
        /// </summary>
        public async System.Threading.Tasks.Task CloseAsyncPrivateConnection(SQLiteAsyncConnection con)
        {
            try
            {
                await con.CloseAsync();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            // sqlite-net shares one connection per file, so the next holder may open only after
            // the close: released earlier, its commands ran on the connection being closed.
            privateConnecitonLock.Release();
        }

        /// <summary>
        /// Follows the same pattern as the private close and releases the public lock even when
        /// closing throws. A call without an earlier public Get throws from Release.
        /// </summary>
        public async System.Threading.Tasks.Task CloseAsyncConnection(SQLiteAsyncConnection con)
        {
            try
            {
                await con.CloseAsync();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
            }
            publicConnecitonLock.Release();
        }


    }
}
