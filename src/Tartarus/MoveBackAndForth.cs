/*
 * Each frame, moves the object along its local axes at a velocity shaped like a sine wave, so each
 * axis sways back and forth on its own.
 */
using LethalLevelLoader;
using UnityEngine;

namespace Tartarus
{
    public class MoveBackAndForth : MonoBehaviour
    {
        [SerializeField]
        private Vector3 frequency;

        [SerializeField]
        private Vector3 magnitude;

        [SerializeField]
        private Vector3 offset;

        private void Update()
        {
            float x = Mathf.Sin(Time.time * frequency.x + offset.x) * magnitude.x;
            float y = Mathf.Sin(Time.time * frequency.y + offset.y) * magnitude.y;
            float z = Mathf.Sin(Time.time * frequency.z + offset.z) * magnitude.z;

            Vector3 movement = new Vector3(x, y, z);
            // Translate works in local space by default, and scaling by deltaTime makes magnitude
            // a speed in units per second.
            transform.Translate(movement * Time.deltaTime);
        }
    }
}
