/*
 * Turns physics trigger entry and exit by the player's avatar into named events sent to an asset's
 * logic. The application hands it an InputManager, at which point the asset with assetId is looked
 * up in the pool and its logic cached. It also hands it a SceneManager, used to find the avatar.
 * Until both are set and the logic exists, triggers are ignored.
 */
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Trigger {
    public class LogicTrigger : MonoBehaviour, IApplicationComponentBehaviour<InputManager>, IApplicationComponentBehaviour<SceneManager> {
        public string assetId;

        /// <summary>
        /// Event names sent on entry and exit; an empty or null name sends nothing.
        /// </summary>
        public string enterEvent;
        public string exitEvent;

        /// <summary>
        /// When set, triggers fire only while InputManager.IsController() returns true.
        /// </summary>
        public bool controllerOnly;

        private AssetLogic _logic;
        private InputManager _inputMgr;
        private SceneManager _sceneMgr;

        public void SetComponent(InputManager component) {
            _inputMgr = component;
            Asset asset = PoolManager.Instance.GetAssetById(assetId);

            if(asset != null) {
                _logic = asset.GetLogic();
            }
        }

        public void SetComponent(SceneManager component) {
            _sceneMgr = component;
        }

        public void OnTriggerEnter(Collider other) {
            if(MayTrigger(other)) {
                if (!string.IsNullOrEmpty(enterEvent)) {
                    Debug.Log("Logic trigger enter: " + assetId + " -> " + enterEvent);
                    _logic.Send(enterEvent);
                }
            }
        }

        public void OnTriggerExit(Collider other) {
            if (MayTrigger(other)) {
                if(!string.IsNullOrEmpty(exitEvent)) {
                    Debug.Log("Logic trigger exit: " + assetId + " -> " + exitEvent);
                    _logic.Send(exitEvent);
                }
            }
        }

        /// <summary>
        /// Checks run in order and any failure returns false: both components present, logic found,
        /// the controller rule met, interaction allowed by the input control, and the collider
        /// belonging to the avatar.
        /// </summary>
        private bool MayTrigger(Collider other) {
            if(_inputMgr == null) {
                return false;
            }

            if(_logic == null) {
                return false;
            }

            if(!_inputMgr.IsController() && controllerOnly) {
                return false;
            }

            if(!_inputMgr.Control.MayInteract()) {
                return false;
            }

            if(_sceneMgr == null) {
                return false;
            }

            SceneObjectIdentifier sobtrigger = this.FindSob(other.gameObject);

            if(sobtrigger == null) {
                return false;
            }

            if(sobtrigger != _sceneMgr.GetAvatarCharacter().Identifier) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Walks up the parent chain from the collider's object and returns the first
        /// SceneObjectIdentifier found, or null at the root, so colliders on child objects still
        /// count.
        /// </summary>
        private SceneObjectIdentifier FindSob(GameObject go) {
            if(go.GetComponent<SceneObjectIdentifier>() != null) {
                return go.GetComponent<SceneObjectIdentifier>();
            } else if(go.transform.parent == null) {
                return null;
            } else {
                return FindSob(go.transform.parent.gameObject);
            }
        }
    }
}
