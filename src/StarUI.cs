/*
 * A single star: the setter picks the full or empty sprite by name, and Awake falls back to the
 * sprite on the same object when Icon is unassigned.
 */
using UnityEngine;

public class StarUI : MonoBehaviour
{
   public tk2dSprite Icon;
   public tk2dSprite Stroke;

   private const string kEnabledSpriteName  = "StarSmall_Full";
   private const string kDisabledSpriteName = "StarSmall_Empty";

   private void Awake()
   {
      if (!Icon)
      {
         Icon = gameObject.GetComponent<tk2dSprite>();
      }
   }

   public bool StarEnabled
   {
      set
      {
         int spriteId = Icon.GetSpriteIdByName(value ? kEnabledSpriteName : kDisabledSpriteName);
         // SetSprite is skipped when the sprite is already shown.
         if (Icon.spriteId != spriteId) 
         { 
            Icon.SetSprite(spriteId); 
         }
      }

   }
}
