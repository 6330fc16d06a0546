/*
 * Posts the user name and password to the migration endpoint as an anonymous body object, with
 * authorize: false, and returns Send's task unawaited.
 */
using System.Net.Http;
using System.Threading.Tasks;
using GARVAREN.Entity.Models.DTO;
using GARVAREN.Service.Contracts;

namespace GARVAREN.Service.Services
{
    public class MigrationService : IMigrationService
    {
        public Task<MigrationReply> GetTokenAfterMigration(string username, string password)
        {
            return ApiClient.Send<MigrationReply>(HttpMethod.Post, "/api/migrate", new { username, password }, authorize: false);
        }
    }
}
