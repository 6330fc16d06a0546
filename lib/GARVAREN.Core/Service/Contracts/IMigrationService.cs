using System.Threading.Tasks;
using GARVAREN.Entity.Models.DTO;

namespace GARVAREN.Service.Contracts
{
    /// <summary>
    /// Swaps the user name and password saved by an older client for tokens.
    /// </summary>
    public interface IMigrationService
    {
        /// <summary>
        /// The returned task yields the MigrationReply; the credentials are passed exactly as the
        /// older client saved them.
        /// </summary>
        Task<MigrationReply> GetTokenAfterMigration(string username, string password);
    }
}
