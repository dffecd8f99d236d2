/*
 * Stands in for the savegame manager on iOS with saving turned off: no new saves can be created,
 * autosave does nothing, no savegames are listed and HasSavegames is false. Init only marks the
 * component initialized and does not call the base Init.
 */
using GalsaNia.UnityPlugins.Game.Savegame;
using System.Collections.Generic;

namespace GalsaNia.UnityPlugins.Game.ApplicationComponents.IOS
{
    public class IosSavegameManager : SavegameManager
    {
        public IosSavegameManager(AbstractGameApplication application)
            : base(application)
        {
        }

        public override void Init()
        {
            SetInitialized();
        }

        public override bool CanCreateNewSave()
        {
            return false;
        }

        public override void Autosave()
        {
        }

        public override IEnumerable<AbstractSavegameItem> GetSavegames()
        {
            yield break;
        }

        public override bool HasSavegames()
        {
            return false;
        }
    }
}
