// Stand-in for PostSharp's MulticastAttributeUsageAttribute (PostSharp is not served by the NuGet
// registry here). It only records what it is given: this stand-in does not multicast aspects.
using System;

namespace PostSharp.Extensibility
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
    public sealed class MulticastAttributeUsageAttribute : Attribute
    {
        public bool AllowMultiple { get; set; }
    }
}
