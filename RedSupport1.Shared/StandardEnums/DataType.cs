using System;
using System.Collections.Generic;

namespace RedSupport1.Shared.StandardEnums
{
    /// <summary>
    /// Information on the type of standard data fields
    /// </summary>
    public enum DataType
    {
        /// <summary>
        /// Message from an handled exception
        /// </summary>
        ExceptionMessage,

        /// <summary>
        /// Offending source code from handled exception
        /// </summary>
        ExceptionSource,

        /// <summary>
        /// Stack trace from handled exception
        /// </summary>
        StackTrace,

        /// <summary>
        /// Exception identification strings (class, innerException, etc) that may be secured.  There is no controllable maximum length to the data
        /// </summary>
        ExceptionString,

        /// <summary>
        /// Error code for errors and exceptions;  the secured data can be resolved in the customer response section, but should not contain any clear localized error numbers so as to prevent data leakage and keep with our "no reusable patterns thru HTTP" policy
        /// </summary>
        ErrorCode,

        /// <summary>
        /// Internal event code to refer to code events that occurred
        /// </summary>
        EventCode,

        /// <summary>
        /// Version identifier
        /// </summary>
        Version,

        /// <summary>
        /// Generic data field
        /// </summary>
        Data,

        /// <summary>
        /// Timing, incremental processor CPU and high fidelity/resolution timer of code segments data attached to the event.  Lost time is defined as the time between executing the instruction and when it appears on the screen, including operating system and hardware delays.  We can't do anything about this, so it gets thrown away up front
        /// </summary>
        HDProfileData,

        /// <summary>
        /// Data used or identified by the PFT
        /// </summary>
        PFT,
    }
}
