/*
 * Simulates a chain of joints, built from the jointTargets transforms in list order, and draws the
 * chain as gizmos, also in edit mode. The chain is rebuilt on Awake, on enable and whenever
 * Reinitialize is assigned. It is also built lazily if it is still null when stepped or drawn.
 * Each step clears every joint's local force and adds globalForce, runs the root joint's force
 * calculation precision times, then calls Move on the root joint.
 */
namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    using System.Collections.Generic;
    using UnityEngine;

    [ExecuteInEditMode]
    public class BranchBehaviour : MonoBehaviour
    {
        public List<Transform> jointTargets;
        private List<BranchJoint> joints;
        public int precision;
        /// <summary>
        /// Works as an inspector toggle: reading it always gives false, and assigning any value
        /// rebuilds the chain.
        /// </summary>
        public bool Reinitialize
        {
            get { return false; }
            set
            {
                Initialize();
            }
        }

        public void Awake()
        {
            Initialize();
        }

        public void Start()
        {
        }

        /// <summary>
        /// Reads the first joint, so at least one joint target must be set.
        /// </summary>
        public Vector3 RootPosition
        {
            get
            {
                return joints[0].CurrentPosition;
            }
        }

        private void OnEnable()
        {
            Initialize();
        }

        private void Initialize()
        {
            // Each target becomes a joint whose parent is the previous joint and which is set as
            // that joint's Child. Identification numbers start at 1. Every target after the first
            // is reparented under this transform, while the first keeps its own parent.
            joints = new List<BranchJoint>();
            BranchJoint lastJoint = null;
            int identification = 0;
            foreach (Transform target in jointTargets)
            {
                identification++;
                BranchJoint joint = new BranchJoint(target, lastJoint, identification);
                joints.Add(joint);
                if (lastJoint != null)
                {
                    lastJoint.Child = joint;
                    target.parent = transform;
                }
                lastJoint = joint;
            }
        }

        private Transform GetChildByIndex(int index)
        {
            string identification = index.ToString();
            if (index < 10)
            {
                identification = "0" + identification;
            }
            for (int i = 0, bound = transform.childCount; i < bound; i++)
            {
                Transform trx = transform.GetChild(i);
                if (trx.name.Substring(trx.name.Length-2) == identification)
                {
                    return trx;
                }
            }

            return null;
        }

        public float damping = 0.98f;
        public float rigidity = 0.5f;
        public Vector3 globalForce = Vector3.zero;

        public bool showForces = true;
        public bool showJoints = true;

        public void Update()
        {
            // Nothing runs while deltaTime is 0, as when time is paused. The step is the smaller
            // of fixedDeltaTime and 0.001 s, so a fixedDeltaTime of 0.02 gives 0.001 whatever the
            // frame time.
            if (Time.deltaTime > 0f)
            {
                UpdateBySeconds(Time.fixedDeltaTime < 0.001f ? Time.fixedDeltaTime : 0.001f);
            }
        }

        public void UpdateBySeconds(float seconds)
        {
            if (joints == null)
            {
                Initialize();
            }
            foreach (BranchJoint joint in joints)
            {
                joint.ResetLocalForce();
                joint.AddToLocalForce(globalForce);
            }
            // With precision 0 no force pass runs, but Move is still called once, on the root
            // joint only, with a zero vector.
            for (int i = 0; i < precision; i++)
            {
                joints[0].CalculateForces();
            }
            joints[0].Move(Vector3.zero,  seconds, damping, rigidity);
        }

        public void OnDrawGizmos()
        {
            if (joints == null)
            {
                Initialize();
            }
            foreach (BranchJoint joint in joints)
            {
                if (showJoints)
                {
                    Gizmos.color = Color.white;
                    Gizmos.DrawWireSphere(joint.CurrentPosition, 0.1f);
                    Gizmos.DrawLine(joint.ParentPosition, joint.CurrentPosition);
                    // Forces are drawn only while showJoints is also on: cyan for translation
                    // force, yellow for angular force and magenta for angular velocity, each as a
                    // line from the joint.
                    if(showForces)
                    {
                        Gizmos.color = Color.cyan;
                        Gizmos.DrawLine(joint.CurrentPosition, joint.CurrentPosition + joint.TranslationForce);
                        Gizmos.color = Color.yellow;
                        Gizmos.DrawLine(joint.CurrentPosition, joint.CurrentPosition + joint.AngularForce);
                        Gizmos.color = Color.magenta;
                        Gizmos.DrawLine(joint.CurrentPosition, joint.CurrentPosition + joint.AngularVelocity);
                    }
                }
            }
        }
    }
}
