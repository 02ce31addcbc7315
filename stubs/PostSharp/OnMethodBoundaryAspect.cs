// Stand-in for PostSharp's OnMethodBoundaryAspect (PostSharp is not served by the NuGet registry
// here). Only the members that TelleRen.Aspects overrides; Weaver calls them at run time.
using System;
using System.Reflection;

namespace PostSharp.Aspects
{
    /// <summary>
    /// An aspect whose handlers run at the boundaries of the method that carries it
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = true)]
    public abstract class OnMethodBoundaryAspect : Attribute
    {
        /// <summary>
        /// Called once for each method, before its first call
        /// </summary>
        public virtual void RuntimeInitialize(MethodBase method)
        {
        }

        /// <summary>
        /// Called before the method body
        /// </summary>
        public virtual void OnEntry(MethodExecutionArgs args)
        {
        }

        /// <summary>
        /// Called after the method body, whether it returned or threw
        /// </summary>
        public virtual void OnExit(MethodExecutionArgs args)
        {
        }

        /// <summary>
        /// Called when the method body throws
        /// </summary>
        public virtual void OnException(MethodExecutionArgs args)
        {
        }
    }
}
