/*
 * Fires the DoorOpen trigger on the Animator on this object; Start must run first so OpenDoor has
 * it cached.
 */
using UnityEngine;

namespace Tartarus; 

public class VelvetRoomDoorController : MonoBehaviour
{
    private Animator m_Animator;
 
    public void Start()
    {
        m_Animator = GetComponent<Animator>();
    }
    
    public void OpenDoor()
    {
        m_Animator.SetTrigger("DoorOpen");
    }
}
