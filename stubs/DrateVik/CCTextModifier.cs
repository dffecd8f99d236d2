// Replacement of the DrateVik.TextBox modifier base (no registry serves it): the member the game overrides.
using UnityEngine;

namespace DrateVik.TextBox
{
    public abstract class CCTextModifier : ScriptableObject
    {
        public abstract void Modify(CCText text);
    }
}
