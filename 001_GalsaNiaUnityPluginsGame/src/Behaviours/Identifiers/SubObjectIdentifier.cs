/*
 * Data-only component holding an identifier string and a default enabled flag.
 */
using UnityEngine;

namespace GalsaNia.UnityPlugins.Game.Behaviours.Identifiers
{
	public class SubObjectIdentifier : MonoBehaviour
	{
		public string identifier;
		public bool defaultEnabled;
	}
}
