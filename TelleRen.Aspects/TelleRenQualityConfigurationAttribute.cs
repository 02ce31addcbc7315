namespace TelleRen.Aspects
{
    using System;

    /// <summary>
    /// Applied once per assembly; the aspect looks it up on the declaring type's assembly.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class TelleRenQualityConfigurationAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets the type of the configuration.  A class that exposes a method
        /// with the following signature:
        /// public static void HandleDebugTimeQualityIssue(string issueDetails)
        /// which will be called whenever a quality issue is detected, if the debugger is attached
        /// </summary>
        public Type ConfigurationType { get; set; }
    }
}
