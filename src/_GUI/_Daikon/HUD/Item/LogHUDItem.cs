/*
 * Holds one kill-log row's two sprites; Init sets the killer's and the target's icon textures.
 */
using UnityEngine;

namespace _GUI._Daikon.HUD.Item {
   public class LogHUDItem : MonoBehaviour {
      public dfTextureSprite killerIcon;
      public dfTextureSprite targetIcon;

      public void Init(Texture2D killerIcon, Texture2D targetIcon) {
         this.killerIcon.Texture = killerIcon;
         this.targetIcon.Texture = targetIcon;
      }
   }
}
