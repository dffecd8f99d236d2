/*
 * Sets the local rotation between rotationA and rotationB from an asset property read as a
 * percentage. It eases over duration seconds whenever the value changes and adds Perlin-noise
 * trembling scaled between tremblingA and tremblingB. Awake needs the pool to hold assetID.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours {
    public class InterpolateBetweenRotations : MonoBehaviour {

        public Vector3 rotationA;
        public Vector3 rotationB;

        float oldT = 0.0f;
        float currentT = 0.0f;
        float targetT = 1f;
        float oldTargetT = 0f;
        float startTime = 0.0f;

        public string assetID;
        public string propertyID;

        AssetLogic logic;

        public float duration;

        public float tremblingA, tremblingB;

        void Awake() {
            Asset asset = PoolManager.Instance.GetPoolByAssetId(assetID).GetAssetById(assetID);
           
            logic = asset.GetLogic();
        }

        void Update(){
            targetT = (float)logic.GetProperty(propertyID) / 100f;
         
            if(targetT != oldTargetT){
                oldTargetT = targetT;

                // Starting from the current value lets a change in mid-ease continue without a
                // jump.
                oldT = currentT;
                startTime = Time.fixedTime;
            }

            if(startTime + duration > Time.fixedTime){
                currentT = (Time.fixedTime - startTime)/duration;
                // Cosine easing: the fraction starts and ends slowly and reaches 0.5 at half the
                // duration.
                currentT = 1 - (Mathf.Cos(currentT * Mathf.PI)/2 + 0.5f);

                currentT = Mathf.Lerp(oldT, targetT, currentT);
            }

            float tremblingFactor = Mathf.Lerp(tremblingA, tremblingB, currentT);

            tremblingFactor = (Mathf.PerlinNoise(Time.fixedTime*4, 0) - 0.5f) * tremblingFactor;

            // Vector3.Lerp clamps t to 0..1, so trembling cannot push past either end rotation.
            transform.localRotation = Quaternion.Euler(Vector3.Lerp(rotationA, rotationB, currentT + tremblingFactor));
        }
    }
}
