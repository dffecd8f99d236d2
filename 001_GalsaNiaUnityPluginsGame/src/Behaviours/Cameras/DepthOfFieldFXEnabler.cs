/*
 * Applies the depth-of-field scatter effect with Params on whitelisted shots and resets it to
 * default parameters on other shots, reacting to the CameraManager's shot changes. _enabled
 * records that the current shot should have the effect, so an EffectManager supplied later still
 * applies Params. OnDestroy resets the effect only when _enabled is set and a manager is present.
 */
using System.Collections.Generic;
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Cameras.FX;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Cameras
{
    [AddComponentMenu("GalsaNia/Camera/DepthOfFieldEnabler")]
    public class DepthOfFieldFXEnabler :
        MonoBehaviour,
        IApplicationComponentBehaviour<EffectManager>,
        IApplicationComponentBehaviour<CameraManager>
    {
        public DepthOfFieldParameters Params;
        public List<string> SupportedShots;

        private EffectManager _fxMgr;
        private CameraManager _camMgr;
        private bool _enabled;

        public void SetComponent(EffectManager fxMgr)
        {
            _fxMgr = fxMgr;
            if (_fxMgr != null && _enabled && _fxMgr.IsEffectSupported<DepthOfFieldScatter>())
            {
                _fxMgr.PlayEffectAnimation<DepthOfFieldScatter>(Params);
            }
        }

        public void SetComponent(CameraManager camMgr)
        {
            _camMgr = camMgr;
            if (_camMgr != null)
            {
                _camMgr.ShotChanged += OnShotChanged;
            }
        }

        private void OnDestroy()
        {
            if (_enabled && _fxMgr != null)
            {
                _fxMgr.PlayEffectAnimation<DepthOfFieldScatter>(new DepthOfFieldParameters());
            }

            if (_camMgr != null)
            {
                _camMgr.ShotChanged -= OnShotChanged;
            }
        }

        private void OnShotChanged(SceneCamera newShot)
        {
            // Use "supportedshots" as whitelist
            _enabled = false;
            // An empty SupportedShots list allows every shot. With no EffectManager yet, the shot
            // is only marked enabled so that SetComponent can apply Params once the manager
            // arrives. If the effect is unsupported, _enabled stays false.
            if (SupportedShots.Count == 0 || SupportedShots.Contains(newShot.ShotName))
            {
                if (_fxMgr != null)
                {
                    if (_fxMgr.IsEffectSupported<DepthOfFieldScatter>())
                    {
                        _fxMgr.PlayEffectAnimation<DepthOfFieldScatter>(Params);
                        _enabled = true;
                    }
                }
                else
                {
                    _enabled = true;
                }
            }
            else
            {
                // Shots outside the list get a default-constructed parameter set, and only when
                // the effect is supported.
                if (_fxMgr != null && _fxMgr.IsEffectSupported<DepthOfFieldScatter>())
                {
                    _fxMgr.PlayEffectAnimation<DepthOfFieldScatter>(new DepthOfFieldParameters());
                }
            }
        }
    }
}
