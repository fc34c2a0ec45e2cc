using System;
using UnityEngine;
using Random = UnityEngine.Random;
using GameNetcodeStuff;
using Unity.Netcode;
using Tartarus;

namespace Tartarus
{
    /// <summary>
    /// Spins its transform at a constant rate each frame, independent of frame rate.
    /// </summary>
    public class RotateObject : MonoBehaviour
    {
        public Vector3 rotationVelocity;//degree per second

        // Update is called once per frame
        void Update()
        {
            transform.Rotate(rotationVelocity * Time.deltaTime, Space.Self);
        }




    }

}
