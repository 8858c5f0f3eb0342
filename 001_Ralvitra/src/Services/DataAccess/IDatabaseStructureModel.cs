/*
 * Checks whether the database is initialized, reads its version, and judges and applies changes
 * for a given version string.
 */
using System.Threading.Tasks;

namespace Ralvitra.Services.DataAccess
{
	public interface IDatabaseStructureModel
	{
		Task<bool> DatabaseInitialized();

		Task<string> GetDatabaseVersion();

		Task<bool> MajorDatabaseChange(string version);

		Task<bool> ApplyDatabaseChanges(string version);
	}
}
