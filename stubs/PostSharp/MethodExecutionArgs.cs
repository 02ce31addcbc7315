// Stand-in for PostSharp's MethodExecutionArgs (PostSharp is not served by the NuGet registry here).
using System;
using System.Collections.Generic;

namespace PostSharp.Aspects
{
    /// <summary>
    /// One call of a method, as its aspect sees it
    /// </summary>
    public class MethodExecutionArgs
    {
        public MethodExecutionArgs(IList<object> arguments)
        {
            Arguments = arguments;
        }

        /// <summary>
        /// The values of the call's arguments
        /// </summary>
        public IList<object> Arguments { get; private set; }

        /// <summary>
        /// State that the aspect keeps from OnEntry to OnExit of this call
        /// </summary>
        public object MethodExecutionTag { get; set; }

        public object ReturnValue { get; set; }

        /// <summary>
        /// The exception thrown by the method body, in OnException
        /// </summary>
        public Exception Exception { get; set; }
    }
}
