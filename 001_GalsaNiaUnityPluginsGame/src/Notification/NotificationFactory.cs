using System.Collections.Generic;
using GalsaNia.UnityPlugins.Game.ApplicationComponents;

namespace GalsaNia.UnityPlugins.Game.Notification
{
/// <summary>
/// Builds notification data; a lower priority number means more severe, and CriticalError is 0.
/// </summary>
public static class NotificationFactory
{
	public static INotificationData Create(string contentLocaKey,string choiceALocaKey,string choiceBLocaKey,System.EventHandler chooseA,
		System.EventHandler chooseB,BaseNotificatonData.Priority priority = BaseNotificatonData.Priority.Info)
	{
		NotificationOption optionA = new NotificationOption(choiceALocaKey,chooseA);
		NotificationOption optionB = new NotificationOption(choiceBLocaKey,chooseB);
		return new BaseNotificatonData((int)priority,contentLocaKey,optionA,optionB);
	}

	public static INotificationData CreateInfo(string contentKey,BaseNotificatonData.Priority priority = BaseNotificatonData.Priority.Info)
	{
		// The close option removes the notification itself once it has a context, so a handler is
		// optional.
		NotificationCloseOption optionOk = new NotificationCloseOption("notification_ok");
		return new BaseNotificatonData((int)priority,contentKey,optionOk);
	}

	public static INotificationData CreateInfo(string contentKey,System.EventHandler selected,BaseNotificatonData.Priority priority = BaseNotificatonData.Priority.Info)
	{
		NotificationCloseOption optionOk = new NotificationCloseOption("notification_ok",selected);
		return new BaseNotificatonData((int)priority,contentKey,optionOk);
	}

	public static INotificationData CreateOptions(BaseNotificatonData.Priority priority,string contentKey,params NotificationOption[] options)
	{
		return new BaseNotificatonData((int)priority,contentKey,options);
	}
	public static INotificationData CreateOptions(int priority,string contentKey,params NotificationOption[] options)
	{
		return new BaseNotificatonData(priority,contentKey,options);
	}
	public class BaseNotificatonData : INotificationData
	{
		public enum Priority
		{
			CriticalError = 0,
			Error = 10,
			Warning = 50,
			Info = 200
		}

		private int _priority = (int)Priority.Info;
		private NotificationManager _context;
		private string _content;
		private NotificationOption[] _options;
		public NotificationManager Context { get { return _context; } }
		public string GetContentLocaKey ()
		{
			return _content;
		}

		public IEnumerable<NotificationOption> GetOptions ()
		{
			
			// Returns an empty array instead of the stored one when there are no options; a null
			// array still throws here.
			if (_options.Length > 0) 
			{
				return _options;
			}
			return new NotificationOption[] {};
			
		}

		public int GetPriority ()
		{
			
			return _priority;
		}

		public BaseNotificatonData(int priority,string content,params NotificationOption[] options)
		{
			_priority = priority;
			_content = content;
			_options = options;
		}


		/// <summary>
		/// Must be called before options are raised, or close options cannot remove their owner.
		/// </summary>
		public void SetContext(NotificationManager context)
		{
			_context = context;
			foreach (var option in _options) 
			{
				option.SetContext(this, context);
			}
		}
	}
}

public class NotificationOption
{
	public string LocaKey { get; private set;}
	private System.EventHandler selectedHandler;
	protected INotificationData _owner;
	protected NotificationManager _context;

	public NotificationOption(string locaKey,System.EventHandler selected)
	{
		LocaKey = locaKey;
		selectedHandler = selected;
	}

	public void SetContext(INotificationData owner, NotificationManager context)
	{
		_owner = owner;
		_context= context;
	}

	public virtual void RaiseSelected ()
	{
		if(selectedHandler != null)
		{
			selectedHandler(this,System.EventArgs.Empty);
		}
	}
}

public class NotificationCloseOption : NotificationOption
{
	public NotificationCloseOption(string locaKey) : base(locaKey,null)
	{
	}

	public NotificationCloseOption(string locaKey,System.EventHandler selected) : base(locaKey,selected)
	{
	}

	public override void RaiseSelected ()
	{
		base.RaiseSelected ();
		// Removal is skipped when no context has been set, and the handler still runs first.
		if (_owner != null && _context != null) 
		{
			_context.RemoveNotification (_owner);

		}
	}
}
}
