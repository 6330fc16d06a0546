namespace GARVAREN.Service.Contracts
{
    public interface ICachingService
    {
        /// <summary>The content file from the server, kept on disk; the kept copy when the server can't be reached, else null.</summary>
        string GetContent(string fileName);
    }
}
