/*
 * Creates the private database in a temporary home and checks that the file lands at
 * Documents/Ralvitra/Ralvitra.db3 and reports SQL version 2.1.0.
 */
using System.IO;
using System.Threading.Tasks;
using Ralvitra.Services.DataAccess;
using Xunit;

namespace Ralvitra.Tests
{
    public class DataAccessTests
    {
        [Fact]
        public async Task PrivateDatabaseIsCreatedOnceUnderTheDocumentsFolder()
        {
            using (var home = new TempHome())
            {
                var models = new ModelProvider(new SqlConnectionProvider());
                Assert.True(await models.InitPrivateDatabase());
                Assert.True(File.Exists(Path.Combine(home.Path, "Documents", "Ralvitra", "Ralvitra.db3")));

                var info = await models.GetApllicationInformation();
                Assert.Equal("2.1.0", info.SqlVersion);
                // A second provider on a new connection reads the same stored version.
                Assert.Equal("2.1.0", (await new ModelProvider(new SqlConnectionProvider()).GetApllicationInformation()).SqlVersion);
            }
        }
    }
}
