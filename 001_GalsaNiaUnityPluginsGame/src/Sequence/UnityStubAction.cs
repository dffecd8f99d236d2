/*
 * Does no scene work: Start runs the base logic and then marks the action done at once, so a
 * sequence passes straight through it.
 */
using GalsaNia.Game.Core.Assets.Sequence.Actions;
using GalsaNia.UnityPlugins.Game;

namespace GalsaNia.UnityPlugins.Game.Sequence {
    class UnityStubAction : StubAction, IUnityAction {
        AbstractGameApplication application;

        #region IUnityAction members
        public void SetApplication(AbstractGameApplication application) {
            this.application = application;
        }
        #endregion // IUnityAction members

        override protected void Start()
        {
            base.Start();
            Done = true;
        }

        override protected void Complete() {
            base.Complete();
        }
    }
}
