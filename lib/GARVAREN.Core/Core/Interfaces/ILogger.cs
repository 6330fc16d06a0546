/*
 * Contract for writing an informational log entry, optionally with an exception.
 */
using System;

namespace GARVAREN.Core.Interfaces
{
    public interface ILogger
    {
        void Info(string message, Exception exception = null);
    }
}
