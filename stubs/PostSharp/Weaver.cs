// Stand-in for PostSharp's weaving, which rewrites methods at build time and can't run here: this
// call does at run time what the woven code does for a method carrying an OnMethodBoundaryAspect.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace PostSharp.Aspects
{
    public static class Weaver
    {
        private static readonly Dictionary<MethodInfo, OnMethodBoundaryAspect> aspects = new Dictionary<MethodInfo, OnMethodBoundaryAspect>();

        /// <summary>
        /// Calls the method behind the delegate with the arguments, through its aspect:
        /// OnEntry, the body, OnException when it throws, OnExit in a finally
        /// </summary>
        /// <returns>The method's return value</returns>
        public static object Invoke(Delegate method, params object[] arguments)
        {
            OnMethodBoundaryAspect aspect;
            lock (aspects)
            {
                if (!aspects.TryGetValue(method.Method, out aspect))
                {
                    aspect = (OnMethodBoundaryAspect)Attribute.GetCustomAttribute(method.Method, typeof(OnMethodBoundaryAspect));
                    aspect.RuntimeInitialize(method.Method);
                    aspects[method.Method] = aspect;
                }
            }

            MethodExecutionArgs args = new MethodExecutionArgs(arguments);
            aspect.OnEntry(args);
            try
            {
                args.ReturnValue = method.DynamicInvoke(arguments);
            }
            catch (TargetInvocationException ex)
            {
                args.Exception = ex.InnerException;
                aspect.OnException(args);
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
            finally
            {
                aspect.OnExit(args);
            }
            return args.ReturnValue;
        }
    }
}
