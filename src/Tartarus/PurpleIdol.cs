/*
 * A grabbable item that, the first time it is held, plays its pickup sound once and fires the
 * "Activate" animator trigger. The activated flag stops this from repeating on later frames.
 */
using UnityEngine;

namespace Tartarus
{
    public class PurpleIdol : GrabbableObject
    {
        private bool activated = false;

        [SerializeField] private Animator animator;

        [SerializeField] private AudioClip pickupSound;
        [SerializeField] private AudioSource pickupSource;
        
        public override void Start()
        {
            base.Start();
        }
        
        public override void Update()
        {
            base.Update();
            
            if(hasBeenHeld && !activated)
            {
                activated = true;
                pickupSource.PlayOneShot(pickupSound);
                animator.SetTrigger("Activate");
            }
        }
    }
}
