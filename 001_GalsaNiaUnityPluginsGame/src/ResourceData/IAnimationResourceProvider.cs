/*
 * Loads animation clips by name, either synchronously or asynchronously with the clip delivered
 * through a callback. Loading is scoped by episode, and all loaded clips can be unloaded at once.
 */
using System;
using GalsaNia.UnityPlugins.Game.Behaviours.AutoAnimation;
using UnityEngine;

namespace  GalsaNia.UnityPlugins.Game.ResourceData
{
	public interface IAnimationResourceProvider
	{
		void SetEpisode(string episode);
		void UnloadAll();

		AnimationClip LoadAnimation(string animationName, AutoAnimationResourceInfo info);
		bool LoadAnimationAsync(string animationName, AutoAnimationResourceInfo info, Action<AnimationClip> onLoaded);
	}
}
