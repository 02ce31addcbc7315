using System;

namespace RedSupport1.Shared
{
    /// <summary>
    /// Exception in the context of this library indicating that the library cannot accept more events for the moment, and data was lost
    /// </summary>
    public class OverloadException : Exception
    {
        /// <summary>
        /// Carries no message or inner exception. The type alone signals that events were dropped.
        /// </summary>
        public OverloadException()
        {

        }
    }
}
