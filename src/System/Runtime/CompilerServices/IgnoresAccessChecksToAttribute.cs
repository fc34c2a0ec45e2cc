using System;

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// When applied to an assembly, allows that assembly to access IL artifacts in the defining assembly
    /// that would normally be inaccessible because of normal name visibility rules (like private or internal).
    /// </summary>
    [System.AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    internal sealed class IgnoresAccessChecksToAttribute : Attribute
    {
        /// <summary>
        /// The assembly name is accepted but not stored; the runtime reads it from the attribute's
        /// metadata, not from a field.
        /// </summary>
        public IgnoresAccessChecksToAttribute(string assemblyName)
        {
        }
    }
}
