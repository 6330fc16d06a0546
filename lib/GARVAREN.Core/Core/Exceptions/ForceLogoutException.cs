using System;

namespace GARVAREN.Core.Exceptions
{
    /// <summary>
    /// The sign-in can't be renewed: the user must sign in again.
    /// </summary>
    public class ForceLogoutException : Exception
    {
        public ForceLogoutException(string message) : base(message)
        {
        }
    }
}
