/*
 * Makes a grabbable tarot card spin in place around its own Y axis at 8 degrees per second with
 * its light on, until a player first holds it; then it stops the spin and turns the light off.
 */
using System;
using UnityEngine;
using Random = UnityEngine.Random;
using GameNetcodeStuff;
using Unity.Netcode;
using Tartarus;

namespace Tartarus
{
    public class TarotCard : GrabbableObject
    {
        public int tarotRarity = 0;
        public GameObject tarotLight;

        private Vector3 rotationVelocity;

        public override void Start()
        {
            base.Start();
            //rotate based off y axis
            this.transform.rotation = Quaternion.identity;
            rotationVelocity = new Vector3(0, 8, 0);
        }


        public override void Update()
        {
            base.Update();
            transform.Rotate(rotationVelocity * Time.deltaTime, Space.Self);
            
            // Comparing against the starting velocity makes this branch run only once.
            if (hasBeenHeld && rotationVelocity == new Vector3(0, 8, 0))
            {
                rotationVelocity = new Vector3(0, 0, 0);
                tarotLight.SetActive(false);
            }

        }

        

    }

}
