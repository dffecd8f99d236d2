/*
 * Marks a class with a minigame id string, which the constructor sets and which can then only be
 * read.
 */
using System;
namespace GalsaNia.UnityPlugins.Game.Minigames
{
    [AttributeUsage(AttributeTargets.Class)]
    public class MinigameAttribute : Attribute
    {
        public string MinigameId { get; private set; }

        public MinigameAttribute(string id)
        {
            MinigameId = id;
        }
    }
}
