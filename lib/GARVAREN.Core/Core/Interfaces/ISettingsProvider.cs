namespace GARVAREN.Core.Interfaces
{
    /// <summary>
    /// The sign-in details kept between runs.
    /// </summary>
    public interface ISettingsProvider
    {
        string Username { get; set; }

        string Password { get; set; }

        string LoginMethod { get; set; }

        string AuthenticationJson { get; set; }

        bool IsUserloginWithAuthAfterUpdate { get; set; }

        void SaveSettings();
    }
}
