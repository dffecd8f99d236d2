/*
 * On iOS, the start screen closes when the primary button or touch is released while it is active
 * and no notification view is showing.
 */
using UnityEngine;
using GalsaNia.UnityPlugins.Game.GUI;
using GalsaNia.UnityPlugins.Game.View.iOS;

namespace GalsaNia.UnityPlugins.Game.View.iOS
{
  public class IOSStartScreenView : StartScreenView
  {
    public IOSStartScreenView(AbstractGameApplication appication)
      : base(appication)
    {
    }

    public override void OnUpdate()
    {
      if ( _active )
      {
        if ( !this.Application.NotificationView.IsActive() )
        {
          if ( Input.GetMouseButtonUp(0) )
          {
            this.Close();
          }
        }
      }
    }
  }
}
