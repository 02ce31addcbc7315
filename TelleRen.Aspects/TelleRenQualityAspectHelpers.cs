namespace TelleRen.Aspects
{
    /// <summary>
    /// Start logging happens on entry; any Finish value logs on completion, and a time overrun is
    /// always reported whatever the mode.
    /// </summary>
    public enum MethodLogMode
    {
        /// <summary>
        /// Do nothing except informing you if things have ended up ok performance-wise
        /// </summary>
        None = 0,

        /// <summary>
        /// Log on each method start out just in case it takes ages and doesn't finish
        /// </summary>
        Start = 1,

        /// <summary>
        /// Log on each method finish, including elapsed time so you can take performance measurements.
        /// </summary>
        Finish = 2,

        /// <summary>
        /// Log on method start and finish
        /// </summary>
        StartAndFinish = 3,

        /// <summary>
        /// Log method finish even without a warning, including elapsed time so you can take performance measurements.
        /// </summary>
        FinishWithTiming = 4,

        /// <summary>
        /// Log on both method start and finish, even without a warning, including elapsed time so you can take performance measurements.
        /// </summary>
        StartAndFinishWithTiming = 5
    }

    /// <summary>
    /// Selects preset limits; the controller and business profiles allow 200ms and 100 results and
    /// rethrow, the default allows 50ms, has no result limit and does not rethrow.
    /// </summary>
    public enum QualityProfile
    {
        Default, // appropriate for utility classes
        WebController, // for classes which help to process web requests
        ApiController,  // for classes which power external service apis
        BusinessLogic
    }
}
