/*
 * Simulates gusts of wind for a tree's branches. A wind point restarts at breezeOrigin after a
 * random delay and drifts by breezeMovement per second. Each branch's force is windDirection
 * scaled by e to the minus its root's distance from that point, plus gravity pointing down.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public class TreeBehaviour : MonoBehaviour 
    {
        public Vector3 windPosition;
        public Vector3 windDirection;

        public float breezeSpeed = 1.0f;
        public Vector3 breezeMovement;
        public Vector3 breezeOrigin;

        public float gravity = 20.0f;

        public float minBreezeDelay = 5.0f;
        public float maxBreezeDelay = 15.0f;
        private System.Random random = new System.Random();

        public bool drawWind;

        /// <summary>
        /// Starts at 0, so the first Update begins a gust at once.
        /// </summary>
        private float nextBreeze = 0;
        private float lastBreeze = 0;

        public List<BranchBehaviour> branches;

        public void Update()
        {
            if (Time.time > nextBreeze)
            {
                windPosition = breezeOrigin;
                // The delay is uniform between the minimum and maximum: 5 and 15 with a random 0.3
                // gives the next gust in 8 seconds.
                nextBreeze = Time.time + (minBreezeDelay + (maxBreezeDelay - minBreezeDelay) * (float)random.NextDouble());
            }

            windPosition += breezeMovement * Time.deltaTime;

            foreach (BranchBehaviour branch in branches)
                branch.globalForce = windDirection * Mathf.Pow(Mathf.Exp(1), -(branch.RootPosition - windPosition).magnitude) + Vector3.down * gravity;
        }

        public void OnDrawGizmos()
        {
            if (drawWind)
            {
                Gizmos.color = Color.blue;
                Gizmos.DrawWireSphere(windPosition, 0.1f);
            }
        }
    }

}
