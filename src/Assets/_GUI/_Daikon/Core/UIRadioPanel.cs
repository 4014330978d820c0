/*
 * Panel that, on Awake, fills its Buttons list with the dfButton components of its direct children
 * when the list is null or empty. A list already filled in the inspector is kept as it is.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets._GUI._Daikon.Core
{
    [System.Serializable]
    public class UIRadioPanel : dfPanel
    {
        [SerializeField]
        public List<dfButton> Buttons;

        public override void Awake()
        {
            base.Awake();

            if (Buttons == null || Buttons.Count == 0)
            {
                Buttons = new List<dfButton>();
                FindDfButtons(Buttons);
            }
        }

        private void FindDfButtons(List<dfButton> buttons)
        {
            dfButton btn;
            foreach (Transform child in transform)
            {
                btn = child.GetComponent<dfButton>();
                if (btn != null)
                    buttons.Add(btn);
            }
        }
    }
}
