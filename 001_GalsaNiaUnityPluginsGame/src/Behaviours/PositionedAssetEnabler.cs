/*
 * Hides the target scene object while the avatar stands inside any child collider and shows it
 * again once the avatar leaves. It fades by moving the material's _Cutoff value between 0.1
 * (shown) and 1 (hidden).
 */
using System;
using System.Linq;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.Behaviours.Identifiers;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	public class PositionedAssetEnabler : UnityEngine.MonoBehaviour, IApplicationComponentBehaviour<SceneManager>
	{
		public float FadeSpeed = 1.0f;
		private float _cutoff = -1.0f;
		private Collider[] _colliders;
		private SceneManager _sceneMgr;
		public SceneObjectIdentifier target;

		public void Awake()
		{
			_colliders = GetComponentsInChildren<Collider>();
		}

		public void SetComponent(SceneManager component)
		{
			_sceneMgr = component;
		}

		public void Update()
		{
			if (null == _sceneMgr) return;
			if (null == target) return;

			if (_cutoff < 0.1f || _cutoff > 1f)
				_cutoff = target.IsEnabled ? 0.1f : 1f;

			SceneCharacter avatar = _sceneMgr.GetAvatarCharacter();
			if (avatar == null) return;

			Vector3 position = avatar.GameObject.transform.position;

			bool containsAvatar = false;
			foreach (Collider col in _colliders)
			{
				// Collider.bounds is the world axis-aligned box, so this test is coarser than the
				// collider's shape.
				if (col.bounds.Contains(position))
				{
					containsAvatar = true;
					break;
				}
			}

			SetEnabled(!containsAvatar);
		}

		private void SetEnabled(bool value)
		{
			if (target.IsEnabled == value &&
				(_cutoff == 0.1f || _cutoff == 1f))
				return;

			if (value)
			{
				target.EnableAsset();

				// Fades at FadeSpeed per second, so with FadeSpeed 1 it takes 0.9 seconds to go
				// from 1 down to 0.1.
				_cutoff -= Time.deltaTime * FadeSpeed;
				if (_cutoff < 0.1f)
					_cutoff = 0.1f;
			}

			if (!value)
			{
				_cutoff += Time.deltaTime * FadeSpeed;
				if (_cutoff >= 1f)
				{
					_cutoff = 1f;
					// The asset is disabled only once it has fully faded.
					target.DisableAsset(false);
				}
			}

			target.renderer.material.SetFloat("_Cutoff", _cutoff); 
		}
	}
}
