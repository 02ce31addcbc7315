namespace TelleRen.Aspects
{
    using System;

    /// <summary>
    /// Raised by the quality aspect in place of an unexpected exception, with the problem reference
    /// in its message; exceptions of this type pass through the aspect unchanged.
    /// </summary>
    public class BackendException : Exception
    {
        public BackendException(string message)
            : base(message)
        {
        }

        public BackendException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
