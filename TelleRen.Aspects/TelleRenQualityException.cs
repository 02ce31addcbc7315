/*
 * Thrown when a debugger is attached but no quality handler exists.
 */
namespace TelleRen.Aspects
{
    using System;

    public class TelleRenQualityException : Exception
    {
        public TelleRenQualityException(string message)
            : base(message)
        {
        }
    }
}
