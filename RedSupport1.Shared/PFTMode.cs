using System;

namespace RedSupport1.Shared
{
    /// <summary>
    /// Multiple operational contexts can co-exist within a plan.  Whenever calls are
    /// performed that commit data changes (SQL CUD or XML POST, or message protocol style messages),
    /// the data is treated as fired events, and stamped with the UID (guid) of the context.
    /// </summary>
    [Flags]
    public enum PftMode
    {
        /// <summary>
        /// Tries to determine if the new context should be a new operation, or part of an existing one (the default)
        /// </summary>
        ContextSense = 0x01,

        /// <summary>
        /// New IDs are generated (Create and all cycles independent)
        /// </summary>
        Create = 0x02,

        /// <summary>
        /// Manual Id specification
        /// </summary>
        SpecifyManual = 0x04,

        /// <summary>
        /// Continues an existing context, or creates a new one if none exists
        /// </summary>
        ContextSenseOrCreate = (ContextSense | Create),
    }
}
