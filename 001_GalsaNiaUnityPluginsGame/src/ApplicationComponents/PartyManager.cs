/*
 * Follows the party of the current context and keeps party members placed across scene changes. On
 * a change request it stores the placements of mobile party members other than the avatar. On
 * completion it positions the avatar from a stored placement or a spawn point, then restores the
 * other members and retires them for the avatar. CharactersPlaced is false between those two
 * callbacks and true afterwards. A change of current character either swaps characters in place or
 * changes to the target scene.
 */
using System.Collections.Generic;
using GalsaNia.Game.Core;
using GalsaNia.Game.Core.Assets;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Game;
using GalsaNia.UnityPlugins.Game.Behaviours;
using GalsaNia.UnityPlugins.Game.SceneChange;
using GalsaNia.UnityPlugins.Game.SceneObjects;
namespace GalsaNia.UnityPlugins.Game.ApplicationComponents
{
	/// <summary>
	/// Keeps track of the party members and places them in the scene after a scene change.
	/// </summary>
	public class PartyManager : AbstractApplicationComponent
	{
		private Party _party;

		/// <summary>
		/// This becomes true after OnSceneChangeComplete even when no avatar was found and nobody
		/// was moved.
		/// </summary>
		public bool CharactersPlaced { get; private set; }

		public PartyManager(AbstractGameApplication application) : base(application)
		{
			CharactersPlaced = false;
		}

		public override void OnGameContextChanged(GameContext oldContext, GameContext newContext, UnityGameControl oldControl, UnityGameControl newControl)
		{
			base.OnGameContextChanged(oldContext, newContext, oldControl, newControl);
			// Events of the old context are detached, so a replaced context no longer calls back
			// into this component.
			if(oldContext != null)
			{
				oldContext.Party.CharacterAdded -= OnCharacteAdded;
				oldContext.Party.CharacterRemoved -= OnCharacterRemoved;
				oldContext.PreGameStateSaving -= OnGamestateSaving;
				(oldContext as UnityGameContext).CurrentCharacterChanged -= OnCurrentCharacterChanged;
				_party = null;
			}
			if(newContext != null)
			{
				newContext.Party.CharacterAdded += OnCharacteAdded;
				newContext.Party.CharacterRemoved += OnCharacterRemoved;
				newContext.PreGameStateSaving += OnGamestateSaving;
				(newContext as UnityGameContext).CurrentCharacterChanged += OnCurrentCharacterChanged;
				_party = newContext.Party;
			}
		}

		private void OnCharacteAdded(object sender, AssetEventArgs e)
		{
		}

		private void OnCharacterRemoved(object sender, AssetEventArgs e)
		{
		}

		private void OnCurrentCharacterChanged(string newCharacterId, string oldCharacterId, string targetScene)
		{
			// In the same scene, the old character retires for the new one and the new one is
			// activated, but only when both exist there. Otherwise an avatar scene change to the
			// target scene starts.
			if(Context.CurrentScene.Id == targetScene)
			{
				SceneCharacter oldCharacter = Application.SceneManager.GetCharacter(oldCharacterId);
				SceneCharacter newCharacter = Application.SceneManager.GetCharacter(newCharacterId);
				if(newCharacter != null && oldCharacter != null)
				{
					oldCharacter.RetireFor(newCharacter);
					newCharacter.Activate();
				}
			}
			else
			{
				Application.SceneManager.ChangeScene(SceneChangeFactory.BuildAvatarChangeSceneChange(targetScene, "default"));
			}
		}

		public override void OnSceneChangeRequested(SceneChangeRequest request, SceneChangeActions actions)
		{
			base.OnSceneChangeRequested(request, actions);
			if(Context != null)
			{
				StorePlacementWhereApplicable();
				CharactersPlaced = false;
			}
		}

		private void StorePlacementWhereApplicable()
		{
			foreach(SceneCharacter sceneCharacter in MobilePartyMembersInScene)
			{
				// The avatar's placement is not stored here; on completion it is positioned by the
				// request's restore or spawn options.
				if(sceneCharacter.Character != Context.Avatar.Character)
				{
					sceneCharacter.StorePlacement();
				}
			}
		}

		public override void OnSceneChanged(SceneChangeRequest request)
		{
			base.OnSceneChanged(request);
			SetComponentBehaviours(this);
		}

		public override void OnSceneChangeComplete(SceneChangeRequest request, SceneChangeActions actions)
		{
			base.OnSceneChangeComplete(request, actions);
			if(Context == null)
				return;

			SceneCharacter avatar = Application.SceneManager.GetAvatarCharacter();
			// With no avatar, or with interaction blocked, nobody is moved, but CharactersPlaced
			// is still set to true below.
			if(avatar != null && Control.MayInteract(BlockOperations.SceneChange | BlockOperations.Gui))
			{
				// Restoring takes precedence over spawning; with neither flag set the avatar is
				// not moved.
				if(request.RestorePlacementOfAvatar)
				{
					if(avatar.HasPlacement())
					{
						avatar.RestorePlacement();
					}
				}
				else if(request.SpawnAvatar)
				{
					if(request.SpawnPoint != null)
					{
						avatar.SpawnAt(request.SpawnPoint, null);
					}
					else
					{
						// Without an explicit spawn point, the lookup takes a point whose
						// FromScene or AdditionalScenes matches the scene being left. If none
						// matches, the avatar is not moved.
						SceneSpawnPoint spawnPoint = Application.SceneManager.FindBehaviour<SceneSpawnPoint>(
							sp => sp.FromScene == request.FromSceneId
							|| sp.AdditionalScenes != null && sp.AdditionalScenes.Exists(scene => scene == request.FromSceneId));
						if(spawnPoint != null)
						{
							avatar.SpawnAt(spawnPoint, null);
						}
					}
				}

				foreach(SceneCharacter member in MobilePartyMembersInScene)
				{
					if(member != avatar)
					{
						// Members with a stored placement return to it and then retire for the
						// avatar. Members without one are spawned retired.
						if(member.HasPlacement())
						{
							member.RestorePlacement();
							member.RetireFor(avatar);
						}
						else
						{
							member.SpawnRetired();
						}
					}
				}
			}
			CharactersPlaced = true;
		}

		/// <summary>
		/// Lazily yields the enabled, mobile scene characters of the current party and skips
		/// members with no scene character. It reads _party, so a context must be set.
		/// </summary>
		private IEnumerable<SceneCharacter> MobilePartyMembersInScene
		{
			get
			{
				foreach(Character partyMember in _party.CurrentChars)
				{
					SceneCharacter sceneChar = Application.SceneManager.GetCharacter(partyMember);
					if(sceneChar != null && sceneChar.Identifier.IsEnabled && sceneChar.IsMobile)
					{
						yield return sceneChar;
					}
				}
			}
		}

		/// <summary>
		/// Stores follower placements so they are current when the game state is saved.
		/// </summary>
		private void OnGamestateSaving()
		{
			StorePlacementWhereApplicable();
		}
	}
}
