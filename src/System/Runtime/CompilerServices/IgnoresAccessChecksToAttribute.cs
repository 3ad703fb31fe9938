using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared by the mod so the runtime lets it reach game members that are not public.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        public IgnoresAccessChecksToAttribute(string assemblyName)
        {
        }
    }
}
