using System;
using System.Collections;
using UnityEngine;

namespace Tartarus
{
    internal static class Ext
    {
        /// <summary>
        /// A coroutine that runs first at once, waits the seconds given, then runs then.
        /// </summary>
        public static IEnumerator WaitAndDo(Action first, float seconds, Action then)
        {
            first();
            yield return new WaitForSeconds(seconds);
            then();
        }
    }
}
