using System;

namespace Welbetor.VZeroSettings.Managers.CommunicationManager
{
    /// <summary>
    /// Thrown by the serial read loop in Wrapper when its retry count runs out.
    /// </summary>
    class RetryOutException : Exception
    {
        public RetryOutException() : base() { }
        public RetryOutException(string message) : base(message) { }
    }
}
