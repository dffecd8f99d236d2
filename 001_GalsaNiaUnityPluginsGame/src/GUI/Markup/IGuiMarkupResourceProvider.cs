/*
 * Supplies GUI markup with named text styles, typed Unity resources looked up by id, and the
 * handlers to attach for picked and clicked events.
 */
using System;
using GalsaNia.Game.Core.Util.EventArguments;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.GUI.Markup
{
	public interface IGuiMarkupResourceProvider
	{
		TextStyle GetTextStyle(string styleName);

		T GetResource<T>(string id) where T : UnityEngine.Object;

		EventHandler<ItemEventArgs<bool>> GetPickedEventHandeler();

		EventHandler GetClickedEventHandeler();
	}
}
