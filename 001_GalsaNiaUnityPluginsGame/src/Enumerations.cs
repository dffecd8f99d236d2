using System;

namespace GalsaNia.UnityPlugins.Game
{
	/// <summary>
	/// Reports how an application action ended.
	/// </summary>
	public delegate void ApplicationActionCompleteCallback(ApplicationActionResult result);

	/// <summary>
	/// Higher values allow more debug output; the gaps between values leave room for levels in
	/// between.
	/// </summary>
	public enum DebugLevel
	{
		None			= 0,
		Editor			= 1,
		Foundation		= 5,
		QA				= 10,
		Debug			= 20,
		Dbg				= Debug,
		AdvancedDebug	= 50,
		Development		= 100
	}

	public enum ApplicationActionResult
	{
		Success,

		/// <summary>
		/// The action got Canceled by a Request
		/// </summary>
		Canceled,

		/// <summary>
		/// The action failed, try again
		/// </summary>
		Failed
	}

	/// <summary>
	/// Bit flags, so several systems can block at the same time; combine them with | and test with
	/// &amp;.
	/// </summary>
	[Flags]
	public enum BlockOperations
	{
		None				= 0,
		SceneChange			= 1,
		BlockingSequence	= 2,
		ActiveSequence		= 4,
		DialogSystem		= 8,
		Gui					= 16,
		Inventory			= 32,
		Minigame			= 64,
		Notification		= 128,
		Ingame				= ActiveSequence | DialogSystem | Gui | Inventory | Notification
	};

	/// <summary>
	/// Bit flags; more than one pause reason can be active at once.
	/// </summary>
	[Flags]
	public enum PauseOperations
	{
		None		    = 0,

		Pause           = 1,

		/// <summary>
		/// gets canceled if gets unpaused bevore constrain finished.
		/// </summary>
		Constrained		= 2,
		Suspended		= 4,

		/// <summary>
		/// Attention: is set and reset by Application
		/// </summary>
		Notification    = 8
	};

	/// <summary>
	/// The top-level screen or mode the application is in.
	/// </summary>
	public enum ApplicationState
	{
		None,
		Undefined = None,


		/// <summary>
		/// The Game is currently Running aka Scene is Running in a Terraineng Game
		/// </summary>
		Ingame,

		/// <summary>
		/// Main Menu
		/// </summary>
		MainMenu,

		/// <summary>
		/// The Ingame Menu is currently displayed - Game is NOT running
		/// </summary>
		IngameMenu,

		/// <summary>
		/// Just for internal (early phase) Techdemos
		/// </summary>
		Loading,

		Notebook,

		Splash,

		Credits,

		Info,

		Start
	}
}
