/*
 * Base for character-menu pages, offering empty virtual hooks to load a hero and to clear the
 * page.
 */
using _GUI._Daikon.Core;

namespace _GUI._Daikon.Menu.Profile
{
    public class UICharacterMenuPage : UIMenu
    {
        public virtual void InitWithHeroInitValues(Assets._OutGame.Hero hero)
        {
        }

        public virtual void Clear()
        {
        }
    }
}
