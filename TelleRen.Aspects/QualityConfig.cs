using System;

namespace TelleRen.Aspects
{
    public static class QualityConfig
    {
        /// <summary>
        /// Without an attached debugger, Break may prompt to attach one or stop the process.
        /// </summary>
        public static void HandleDebugTimeQualityIssue( string issueDetails )
        {
            System.Diagnostics.Debugger.Break(); // catch the problem at the issue location (using the call stack) AND 
            // KeepAlive stops the JIT from treating issueDetails as dead, so it stays inspectable
            // after the break.
            System.GC.KeepAlive( issueDetails ); // make the problem details avaliable
        }
    }
}
