/*
 * At Start, it places one instance of renderObject under the first grandchild, below each direct
 * child, whose name contains "GRP". It gives each instance a SubtleShake and a SimpleScaleFlicker
 * and keeps the instances. Each frame, once a CameraManager has been provided and its current
 * camera exists, it turns all stars to face along the camera's forward direction a single time. It
 * also writes alpha into the material's _Color every frame.
 */
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras;
using UnityEngine;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
    public class AnimatedStarRenderObjects : MonoBehaviour, IApplicationComponentBehaviour<CameraManager>
    {
        public GameObject renderObject;
        public Material material;
        public float alpha;

        List<GameObject> stars = new List<GameObject>();
        bool orientationHasBeenSet = false;

        CameraManager cameraManager;

        void Start()
        {
            // Only two levels are searched, and the break after the first match places at most one
            // star per direct child.
            for (int l = transform.childCount, i = 0; i < l; i++)
            {
                Transform child = transform.GetChild(i);

                for (int lc = child.childCount, k = 0; k < lc; k++)
                {
                    Transform c2 = child.GetChild(k);
                    if (c2.name.Contains("GRP"))
                    {
                        GameObject instance = (Instantiate(renderObject) as GameObject);

                        // Parenting with local scale one and position zero puts the star at the
                        // GRP node's origin, where it takes on that node's scale.
                        instance.transform.parent = c2;
                        instance.transform.localScale = Vector3.one;
                        instance.transform.localPosition = Vector3.zero;

                        SubtleShake shake = instance.AddComponent<SubtleShake>();
                        shake.positionSpeed = 0.2f;
                        shake.positionAmplitude = 0.5f;

                        instance.AddComponent<SimpleScaleFlicker>();

                        stars.Add(instance);
                        break;
                    }
                }
            }
        }

        void Update()
        {
            // we know the cameras orientation...
            if(!orientationHasBeenSet)
            {
                // Orientation is applied once only; later camera moves do not turn the stars.
                // Without a CameraManager, the stars keep the prefab's rotation.
                if(cameraManager != null && cameraManager.CurrentCamera.Camera != null)
                {
                    var rotation = Quaternion.LookRotation(cameraManager.CurrentCamera.Camera.transform.forward);
                    foreach(GameObject star in stars)
                    {
                        star.transform.rotation = rotation;
                    }
                    orientationHasBeenSet = true;
                }

            }
            if(material != null)
            {
                // Runs every frame, so changes to alpha show at once. The assigned Material itself
                // is changed, which affects every renderer using it.
                material.SetColor("_Color", new Color(1,1,1,alpha));
            }
        }

        public void SetComponent(CameraManager component)
        {
            cameraManager = component;
        }
    }
}
