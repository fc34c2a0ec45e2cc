/*
 * An empty static hook that Unity calls after the first scene loads; no-inlining keeps it a
 * separate callable method.
 */
using System.Runtime.CompilerServices;
using Unity.Netcode;
using UnityEngine;

#pragma warning disable 1591
namespace __GEN
{
    internal class NetworkVariableSerializationHelper
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
        // Ignore warning because this IS the initializer.
        [MethodImpl(MethodImplOptions.NoInlining)]
        static internal void InitializeSerialization()
        {
        }
    }
}
