using System.Threading.Tasks;
using SQLite;

namespace Ralvitra.Services.DataAccess
{
    /// <summary>
    /// Sq lite connection provider
    /// </summary>
    public interface ISqLiteConenctionProvider
    {
        /// <summary>
        /// Gets private database path
        /// </summary>
        /// <returns></returns>
        string GetPrivateDbPath();

        /// <summary>
        /// Each project has its own database file, located by project id. The private database is
        /// separate.
        /// </summary>
        string GetDbPath(int projectId);

        /// <summary>
        /// Folder that holds the project's database file. Project files are listed from this
        /// folder.
        /// </summary>
        string GetDbFolder(int projectId);

        /// <summary>
        /// Folder of the private, non-project database.
        /// </summary>
        string GetPrivateDbFolder();

        /// <summary>
        /// Gets private async connection
        /// </summary>
        /// <returns></returns>
        Task<SQLiteAsyncConnection> GetPrivateAsyncConnection();

        /// <summary>
        /// Counterpart of GetPrivateAsyncConnection. Close every connection obtained from it this
        /// way.
        /// </summary>
        Task CloseAsyncPrivateConnection(SQLiteAsyncConnection con);

        /// <summary>
        /// Gets async connection based on project's GUId
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        Task<SQLiteAsyncConnection> GetAsyncConnection(int projectId);

        /// <summary>
        /// Connection used when compacting a project database (see CompressDb).
        /// </summary>
        Task<SQLiteAsyncConnection> GetAsyncCompressedConnection(int projectId);

        /// <summary>
        /// Gets async connection based on the path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        Task<SQLiteAsyncConnection> GetAsyncConnection(string path);

        /// <summary>
        /// Closes async connection
        /// </summary>
        /// <param name="con"></param>
        /// <returns></returns>
        Task CloseAsyncConnection(SQLiteAsyncConnection con);

        /// <summary>
        /// Removes a database
        /// </summary>
        void DeletePrivateDatabase();

        /// <summary>
        /// Deletes a database file
        /// </summary>
        /// <param name="projectId"></param>
        void DeleteDatabase(int projectId);
    }
}
