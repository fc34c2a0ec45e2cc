/*
 * Plays an optional transition and moves the local player into or out of a room. Each method
 * counts and triggers the animation and sound when the config entry is on. It then calls the
 * interior controller's enter or exit method and, in a nested wait, teleports the local player to
 * telePoint. Both directions use the same telePoint.
 */
using GameNetcodeStuff;
using UnityEngine;

namespace Tartarus; 

public class VelvetDoorTeleport : MonoBehaviour
{
    [SerializeField]
    Transform telePoint;
    [SerializeField]
    Animator velvetRoomTransitionAnimator;
    [SerializeField]
    AudioSource velvetRoomTransitionAudioSource;
        
    public void TeleportInVelvetRoom() 
    {
        // The play count only goes up when the animation plays; the 0.5 and 0.7 second waits run
        // either way.
        if (Plugin.VelvetRoomEntryAnimation.Value)
        {
            Plugin.velvetRoomEntryPlayCount++;
            velvetRoomTransitionAnimator.SetTrigger("playAnimation");
            velvetRoomTransitionAudioSource.Play();
        }
        StartCoroutine(Ext.WaitAndDo(delegate
        {
            
        }, 0.5f, delegate
        {
            TartarusInteriorController.Instance.EnterVelvetRoom();
            // This wait starts inside the first wait's final delegate, so the teleport always
            // comes after EnterVelvetRoom.
            StartCoroutine(Ext.WaitAndDo(delegate
            {
                
            }, 0.7f, delegate
            {
                GameNetworkManager.Instance.localPlayerController.TeleportPlayer(telePoint.position);
            }));
        }));
    }
    
    public void TeleportOutOfVelvetRoom() 
    {
        if (Plugin.VelvetRoomEntryAnimation.Value)
        {
            Plugin.velvetRoomEntryPlayCount++;
            velvetRoomTransitionAnimator.SetTrigger("playAnimation");
            velvetRoomTransitionAudioSource.Play();
        }
        StartCoroutine(Ext.WaitAndDo(delegate
        {
            
        }, 0.5f, delegate
        {
            TartarusInteriorController.Instance.ExitVelvetRoom();
            StartCoroutine(Ext.WaitAndDo(delegate
            {
                
            }, 0.7f, delegate
            {
                GameNetworkManager.Instance.localPlayerController.TeleportPlayer(telePoint.position);
            }));
        }));
    }
}
