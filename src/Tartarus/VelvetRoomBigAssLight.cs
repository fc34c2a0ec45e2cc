/*
 * Sets this object's Light intensity from a config value, read once in Start.
 */
using UnityEngine;

namespace Tartarus; 

public class VelvetRoomBigAssLight : MonoBehaviour
{
    private Light light;
 
    void Start()
    {
       light = GetComponent<Light>();
       light.intensity = Plugin.VelvetRoomLightBrightness.Value;
    }
}
