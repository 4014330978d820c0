/*
 * Three-checkbox filter with an "all" button and a cyclic preset selector; every change is
 * reported through filterChanged as the left, middle and right states. Check changes and Show
 * forward the current state as it is, and the all button checks all three boxes. SetNextFilter and
 * SetPreviousFilter step selectedFilter through four presets: all, left only, middle only and
 * right only.
 */
using System;
using _GUI._Daikon.Core;

namespace _GUI._Daikon.Menu.Profile
{
    public class FilterPanel : UIElement
    {
        /// <summary>
        /// Number of presets in SetFilter: all three boxes, then each box alone.
        /// </summary>
        private const int filtersCount = 4;

        public dfCheckbox leftFilter;
        public dfCheckbox middleFilter;
        public dfCheckbox rightFilter;

        public dfButton allFilter;
        public dfSprite bar;
        public float barOffset;

        /// <summary>
        /// Preset index that SetFilter keeps in 0 to 3; the step methods change it by one before
        /// calling SetFilter.
        /// </summary>
        int selectedFilter;

        public event Action<bool, bool, bool> filterChanged;

        protected override void Start()
        {
            base.Start();
            leftFilter.CheckChanged += HandleCheckChanged;
            middleFilter.CheckChanged += HandleCheckChanged;
            rightFilter.CheckChanged += HandleCheckChanged;
            allFilter.Click += HandleClick;
        }

        public override void Show()
        {
            base.Show();
            UpdateCharacters();
        }

        private void OnDestroy()
        {
            leftFilter.CheckChanged -= HandleCheckChanged;
            middleFilter.CheckChanged -= HandleCheckChanged;
            rightFilter.CheckChanged -= HandleCheckChanged;
            allFilter.Click -= HandleClick;
        }

        void HandleCheckChanged(dfControl control, bool value)
        {
            UpdateCharacters();
        }

        /// <summary>
        /// Checks all three boxes and notifies, but leaves selectedFilter as it was, so the next
        /// step moves from the last preset chosen through SetFilter.
        /// </summary>
        void HandleClick(dfControl control, dfMouseEventArgs mouseEvent)
        {
            leftFilter.IsChecked = true;
            middleFilter.IsChecked = true;
            rightFilter.IsChecked = true;
            UpdateCharacters();
        }

        public void UpdateCharacters()
        {
            if (filterChanged != null)
            {
                filterChanged(leftFilter.IsChecked, middleFilter.IsChecked, rightFilter.IsChecked);
            }
        }

        public void SetNextFilter()
        {
            selectedFilter++;
            SetFilter(selectedFilter);
        }

        public void SetPreviousFilter()
        {
            selectedFilter--;
            SetFilter(selectedFilter);
        }

        public void SetFilter(int id)
        {
            // A negative id is shifted up by one cycle before the modulo, so a step back from 0
            // (-1) lands on 3 and a step forward from 3 (4) wraps to 0; this covers ids of -4 and
            // above.
            if(id < 0)
            {
                id = filtersCount + id;
            }
            selectedFilter = id % filtersCount;

            if(selectedFilter == 0)
            {
                leftFilter.IsChecked = true;
                middleFilter.IsChecked = true;
                rightFilter.IsChecked = true;
            }

            if(selectedFilter == 1)
            {
                leftFilter.IsChecked = true;
                middleFilter.IsChecked = false;
                rightFilter.IsChecked = false;
            }

            if(selectedFilter == 2)
            {
                leftFilter.IsChecked = false;
                middleFilter.IsChecked = true;
                rightFilter.IsChecked = false;
            }

            if(selectedFilter == 3)
            {
                leftFilter.IsChecked = false;
                middleFilter.IsChecked = false;
                rightFilter.IsChecked = true;
            }

            UpdateCharacters();
        }
       

    }
}
