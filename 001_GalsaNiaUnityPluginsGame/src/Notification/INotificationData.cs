/*
 * Describes a notification: the localization key for its content, its selectable options and its
 * priority. It receives the notification manager as context through SetContext.
 */
using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;
using GalsaNia.UnityPlugins.Game.SceneObjects;
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Notification
{
	public interface INotificationData
	{
		string GetContentLocaKey();
		void SetContext(NotificationManager notificationManager);
		IEnumerable<NotificationOption> GetOptions();
		int GetPriority();
	}
}
