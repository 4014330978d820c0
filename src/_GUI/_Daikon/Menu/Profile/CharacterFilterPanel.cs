/*
 * Drives a three-checkbox character filter and reports each change through filterChanged as the
 * left, middle and right states. Start publishes the panel in the static instance field and checks
 * the middle box; Show and Reset both return the panel to middle only and notify listeners. While
 * the equipment menu is dragging an item, any check change is overridden and the panel is forced
 * to right only.
 */
using System;
using _GUI._Daikon.Core;
using Assets._OutGame;

namespace _GUI._Daikon.Menu.Profile
{
    public class CharacterFilterPanel : UIElement
    {
        public dfCheckbox leftFilter;
        public dfCheckbox middleFilter;
        public dfCheckbox rightFilter;

        public dfButton defaultFilter;
        public dfSprite bar;
        public float barOffset;

        public EquipmentMenu equipmentMenu;

        public static CharacterFilterPanel instance = null;

        public event Action<bool, bool, bool> filterChanged;

        protected override void Start()
        {
            base.Start();
            instance = this;
            middleFilter.IsChecked = true;
            leftFilter.CheckChanged += HandleCheckChanged;
            middleFilter.CheckChanged += HandleCheckChanged;
            rightFilter.CheckChanged += HandleCheckChanged;
        }

        public override void Show()
        {
            base.Show();
            leftFilter.IsChecked = false;
            middleFilter.IsChecked = true;
            rightFilter.IsChecked = false;
            UpdateCharacters();
        }

        private void OnDestroy()
        {
            leftFilter.CheckChanged -= HandleCheckChanged;
            middleFilter.CheckChanged -= HandleCheckChanged;
            rightFilter.CheckChanged -= HandleCheckChanged;
        }

        /// <summary>
        /// Routes through HandleClick with null arguments, which that method does not read, to
        /// restore middle only and raise filterChanged.
        /// </summary>
        public void Reset()
        {
            HandleClick(null, null);
        }

        /// <summary>
        /// During an item drag the boxes are forced to right only and this handler raises no
        /// filterChanged; otherwise every check change is forwarded to listeners.
        /// </summary>
        void HandleCheckChanged(dfControl control, bool value)
        {
            if(equipmentMenu.IsDraggingItem)
            {
                leftFilter.SetIsChecked(false);
                middleFilter.SetIsChecked(false);
                rightFilter.SetIsChecked(true);
            } else
            {
                UpdateCharacters();
            }
        }

        void HandleClick(dfControl control, dfTouchEventArgs mouseEvent)
        {
            leftFilter.SetIsChecked(false);
            middleFilter.SetIsChecked(true);
            rightFilter.SetIsChecked(false);
            UpdateCharacters();
        }
       
        public void UpdateCharacters()
        {
            if (filterChanged != null)
            {
                filterChanged(leftFilter.IsChecked, middleFilter.IsChecked, rightFilter.IsChecked);
            }
        }
    }
}
