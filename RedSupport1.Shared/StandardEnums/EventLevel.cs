/*
 * Severity levels for events, from None up to HardwareFailure; cache upload uses Trace,
 * WarningUnexpected and Error.
 */
namespace RedSupport1.Shared.StandardEnums
{
    /// <summary>
    /// Severity level of an event
    /// </summary>
    public enum EventLevel
    {
        None,
        Trace,
        Diagnostic,
        WarningExpected,
        Information,
        Audit,
        UserError,
        SoftwareAlert,
        WarningUnexpected,
        BusinessAlert,
        Error,
        ClientFailure,
        ServerFailure,
        OSFailure,
        HardwareFailure,
    }
}
