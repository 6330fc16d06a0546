using System;

namespace GARVAREN.Core.Exceptions
{
    /// <summary>
    /// A call to the provider's API failed; ErrorCode is the API's (or the HTTP) code.
    /// </summary>
    public class GARVARENCoreException : Exception
    {
        public GARVARENCoreException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; }
    }
}
