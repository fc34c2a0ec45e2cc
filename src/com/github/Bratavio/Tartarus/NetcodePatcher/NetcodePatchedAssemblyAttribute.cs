/*
 * A marker attribute for modules that has no data, so it means something only by being present.
 */
using System;
namespace com.github.Bratavio.Tartarus.NetcodePatcher
{
    [AttributeUsage(AttributeTargets.Module)]
    class NetcodePatchedAssemblyAttribute : Attribute
    {
        public NetcodePatchedAssemblyAttribute() { }
    }
}
