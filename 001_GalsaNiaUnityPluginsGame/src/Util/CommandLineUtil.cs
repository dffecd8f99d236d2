/*
 * Reads the process command-line arguments, where a value is the argument that follows its key.
 * GetValue throws ArgumentException when the key is absent or is the last argument. For example,
 * with args game, -port, 80, GetValue("-port") returns "80".
 */
using System;

namespace GalsaNia.UnityPlugins.Game.Util
{
	public static class CommandLineUtil
	{
		public static string GetValue(string argument)
		{
			var vars = Environment.GetCommandLineArgs();
			int index = GetIndexOf(argument, vars);

			if (vars.Length > (index + 1))
				return vars[index + 1];
			else
				throw new ArgumentException("the command line argument '" + argument + "' has no value");
		}

		public static int GetIndexOf(string key, string[] args)
		{
			int i = Array.IndexOf(args, key);

			if (i < 0)
				throw new ArgumentException("the command line argument '" + key + "' was not found");
			else
				return i;
		}

		public static bool HasValue(string key)
		{
			var vars = Environment.GetCommandLineArgs();
			return Array.Exists(vars, arg => arg == key);
		}
	}
}
