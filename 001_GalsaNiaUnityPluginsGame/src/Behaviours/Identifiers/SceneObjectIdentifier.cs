/*
 * Switches a scene object's presence on or off. Enabling moves its copied collider objects to the
 * "Asset Picking" layer when pickable, and turns on renderers, lights, particles, nav mesh
 * obstacles, projectors, audio and ISetStatusBySceneObject components in its subtree. Disabling
 * moves the colliders to "Default" and turns those components off. The first enable or disable
 * copies each collider into a tagged child and switches the original off, so afterwards only the
 * copies change layer. An identifier with a master follows the master's AssetEnabled and
 * AssetDisabled events.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using GalsaNia.UnityPlugins;
using GalsaNia.UnityPlugins.Game;
using GalsaNia.Game.Core.Util;
using GalsaNia.UnityPlugins.Game.SceneObjects;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Identifiers {
	[AddComponentMenu("GalsaNia/Identifier/SceneObject Identifier")]
	public class SceneObjectIdentifier : MonoBehaviour {

		public string AssetId;
		public List<string> PositionIds;
		public List<string> AlternativeAssetIds;

		public bool defaultDisabled;

		public bool pickable = true;

        public float PickingRange;
        public float PickingAngle;

		public EventUtil<AssetHandler> AssetEnabled = new EventUtil<AssetHandler>();
		public EventUtil<AssetHandler> AssetDisabled = new EventUtil<AssetHandler>();

		private SceneObjectBase _obj;

		private bool _isEnabled = true;
		public bool IsEnabled {
			get { return _isEnabled; }
		}

		private bool _collidersCreated;

		/// <summary>
		/// When set, defaultDisabled is ignored and this identifier mirrors the master's state
		/// instead.
		/// </summary>
		public SceneObjectIdentifier master;

		void Awake() {
			if (master != null) {
				master.AssetDisabled += OnMasterDisabled;
				master.AssetEnabled += OnMasterEnabled;

				// _isEnabled starts true, so at Awake this branch cannot fire; only a disabled
				// master changes anything here.
				if (master.IsEnabled && !IsEnabled)
					EnableAsset();

				if (!master.IsEnabled && IsEnabled) {
					DisableAsset();
				}
			} else {
				if (defaultDisabled) {
					DisableAsset();
				}
			}
		}

		void OnDestroy() {
			if (master != null) {
				master.AssetDisabled -= OnMasterDisabled;
				master.AssetEnabled -= OnMasterEnabled;
			}
		}

		internal void SetSceneObject(SceneObjectBase sceneObjectBase) {
			_obj = sceneObjectBase;
		}

		private void OnMasterDisabled(string assetId) {
			DisableAsset();
		}

		private void OnMasterEnabled(string assetId) {
			EnableAsset();
		}


		/// <summary>
		/// Colliders are copied before the layer change, because SetLayer only touches objects
		/// tagged AssetCollider.
		/// </summary>
		public void EnableAsset() {

			this.EnsureColliders();

			if (pickable) {
				int layer = LayerMask.NameToLayer("Asset Picking");
				SetLayer(gameObject, layer);
			}
			this.SetVisualComponents(gameObject, true);
			
			AssetEnabled.Invoke(AssetId);
			// The flag is set after AssetEnabled fires, so handlers still read the previous
			// IsEnabled value.
			_isEnabled = true;
		}

		/// <summary>
		/// With ignoreSfx true, audio sources keep whatever enabled state they already have.
		/// </summary>
		public void DisableAsset(bool ignoreSfx = false) {
			
			this.EnsureColliders();

			SetLayer(gameObject, LayerMask.NameToLayer("Default"));
			this.SetVisualComponents(gameObject, false, ignoreSfx);

			AssetDisabled.Invoke(AssetId);
			_isEnabled = false;
		}

		private void EnsureColliders() {
			if (!_collidersCreated) {
				this.CopyColliders(this.gameObject);
				_collidersCreated = true;
			}
		}


		private void SetLayer(GameObject go, int value) {
			// Only tagged collider objects change layer. The recursion covers the whole subtree,
			// including objects under nested identifiers.
			if (go.CompareTag("AssetCollider")) {
				go.layer = value;
			}

			foreach (Transform child in go.transform) {
				this.SetLayer(child.gameObject, value);
			}
		}

		private void SetVisualComponents(GameObject go, bool status, bool ignoreSfx = false) {
			// if we encounter a new asset identifer while traversing the visipart, then go bort
			SceneObjectIdentifier ident = go.GetComponent<SceneObjectIdentifier>();
			// A nested identifier controls its own subtree, so traversal stops there.
			if (ident != null && ident != this) {
				return;
			}

			// also, sub object identifier were checked if activated and depend on that activation to remain off
			SubObjectIdentifier subIdent = go.GetComponent<SubObjectIdentifier>();
			if (subIdent != null) {
				// A disabled sub-object forces status to false here, and that value is passed on
				// to its children, so the whole branch stays off even when enabling.
				if (_obj != null && !_obj.IsSubObjectEnabled(subIdent.identifier, subIdent.defaultEnabled))
					status = false;
			}

			if (go.renderer != null) {
				go.renderer.enabled = status;
			}
			if (go.light != null) {
				go.light.enabled = status;
			}
			if (go.particleEmitter != null) {
				go.particleEmitter.enabled = status;
			}
			if (go.particleSystem != null) {
				go.particleSystem.enableEmission = status;
			}

			//call SetStatus on components that implement this interface
			foreach (MonoBehaviour i in go.GetComponents<MonoBehaviour>()) {
				ISetStatusBySceneObject isbso = i as ISetStatusBySceneObject;
				if (isbso != null) {
					isbso.SetStatus(status);
				}
			}

			var obstacle = go.GetComponent<NavMeshObstacle>();
			if (obstacle != null) {
				obstacle.enabled = status;
			}

			var projector = go.GetComponent<Projector>();
			if (projector != null) {
				projector.enabled = status;
			}

			if (!ignoreSfx && go.audio != null) {
				go.audio.enabled = status;
			}

			foreach (Transform child in go.transform) {
				this.SetVisualComponents(child.gameObject, status, ignoreSfx);
			}
		}

        private void CopyColliders(GameObject current)
        {
            if (current.collider != null)
            {
                // Objects with a CharacterController keep their own collider enabled and get no
                // copy.
                if (current.GetComponent<CharacterController>() != null)
                    return;

                GameObject colliderGO = new GameObject();

                // Identity local transform makes the copy coincide exactly with the original
                // collider.
                colliderGO.transform.parent = current.transform;
                colliderGO.transform.localPosition = Vector3.zero;
                colliderGO.transform.localRotation = Quaternion.identity;
                colliderGO.transform.localScale = Vector3.one;
                colliderGO.name = "## COLLIDER ##";
                colliderGO.tag = "AssetCollider";

                CopyCollider(current, colliderGO);
                current.collider.enabled = false;
            }



            foreach (Transform child in current.transform)
            {
                // The tag check skips the collider children just added, which would otherwise be
                // copied again since they carry colliders.
                if (!child.CompareTag("AssetCollider")) CopyColliders(child.gameObject);
            }
        }

		/// <summary>
		/// Only box, sphere, capsule and mesh colliders are copied; the mesh copy shares the
		/// original's sharedMesh.
		/// </summary>
		private void CopyCollider(GameObject from, GameObject to) {
			if (from.GetComponent<BoxCollider>() != null) {
				BoxCollider boxFrom = from.GetComponent<BoxCollider>();
				BoxCollider boxTo = to.AddComponent<BoxCollider>();

				boxTo.center = boxFrom.center;
				boxTo.extents = boxFrom.extents;
				boxTo.size = boxFrom.size;
				boxTo.isTrigger = boxFrom.isTrigger;
			}
			if (from.GetComponent<SphereCollider>() != null) {
				SphereCollider sphereFrom = from.GetComponent<SphereCollider>();
				SphereCollider sphereTo = to.AddComponent<SphereCollider>();

				sphereTo.center = sphereFrom.center;
				sphereTo.radius = sphereFrom.radius;
				sphereTo.isTrigger = sphereFrom.isTrigger;
			}
			if (from.GetComponent<CapsuleCollider>() != null) {
				CapsuleCollider capsuleFrom = from.GetComponent<CapsuleCollider>();
				CapsuleCollider capsuleTo = to.AddComponent<CapsuleCollider>();

				capsuleTo.center = capsuleFrom.center;
				capsuleTo.direction = capsuleFrom.direction;
				capsuleTo.height = capsuleFrom.height;
				capsuleTo.radius = capsuleFrom.radius;
				capsuleTo.isTrigger = capsuleFrom.isTrigger;
			}
			if (from.GetComponent<MeshCollider>() != null) {
				MeshCollider meshFrom = from.GetComponent<MeshCollider>();
				MeshCollider meshTo = to.AddComponent<MeshCollider>();

				meshTo.convex = meshFrom.convex;
				meshTo.sharedMesh = meshFrom.sharedMesh;
				meshTo.smoothSphereCollisions = meshFrom.smoothSphereCollisions;
				meshTo.isTrigger = meshFrom.isTrigger;
			}
		}

		public bool HasPositionId(string positionId) {
			// A null list means no positions, and matching uses exact string equality.
			if (this.PositionIds == null)
				return false;

			return this.PositionIds.Exists((pos) => {
				return pos == positionId;
			});
		}

		public delegate void AssetHandler(string assetId);
	}
}
