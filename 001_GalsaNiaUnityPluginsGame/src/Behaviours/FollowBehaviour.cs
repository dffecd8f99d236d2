/*
 * Keeps this character near the character whose id is in its logic's targetedCharacterId property.
 * Once both managers are set and the party is placed, an idle, mobile owner acts in one of two
 * ways. The first time, it is placed on the nav mesh beside that character. After that, it is told
 * to walk within 1 unit whenever it is farther away.
 */
using System;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;
using GalsaNia.UnityPlugins.Game.Behaviours.Character;
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.UnityPlugins.Game.Behaviours
{
	[AddComponentMenu("GalsaNia/Character/Follow")]
	[RequireComponent(typeof(AvatarController))]
	public class FollowBehaviour : CharacterBehaviour, IApplicationComponentBehaviour<SceneManager>, IApplicationComponentBehaviour<PartyManager>
	{
		private SceneManager _sceneManager = null;
		private PartyManager _partyManager;
		private bool _isSpawnRequired;

		public void Update()
		{
			if (null == Owner) return;

			if (Owner.IsIdle && Owner.IsMobile && _sceneManager != null && _partyManager != null && _partyManager.CharactersPlaced)
			{
				string targetedCharacter = (string)Owner.Asset.GetLogic().GetProperty("targetedCharacterId");
				SceneObjectBase focusObject = _sceneManager.GetObject(targetedCharacter);

				if (focusObject != null)
				{
					Vector3 focusObjectPos = focusObject.GetFocusPosition();

					if (_isSpawnRequired)
					{
						NavMeshHit closestHit;
						// Picks a random point up to one unit around the focus and uses the
						// nearest nav mesh point within 500 units of it.
						NavMesh.SamplePosition(focusObjectPos + UnityEngine.Random.insideUnitSphere, out closestHit, 500, NavMesh.AllAreas);

						transform.position = closestHit.position;

						_isSpawnRequired = false;
					}
					else if (Vector3.Distance(focusObjectPos, transform.position) > 1)
						Owner.MoveCloseTo(focusObject.GetFocusPosition(), 1.0f, null);
				}
			}
		}

		public void SetComponent(SceneManager component)
		{
			_sceneManager = component;

			// Owner is read here without a null check, so it must already be set when this manager
			// is injected. The teleport is armed only if the target exists at this moment.
			string targetedCharacter = (string)Owner.Asset.GetLogic().GetProperty("targetedCharacterId");
			SceneObjectBase focusObject = _sceneManager.GetObject(targetedCharacter);

			_isSpawnRequired = focusObject != null;
		}

		public void SetComponent(PartyManager component)
		{
			_partyManager = component;
		}
		
	}
}
