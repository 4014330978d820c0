/*
 * Makes the first UISectionControl found on a champion button, or in its children, the section's
 * selected child.
 */
using UnityEngine;
using _GUI._Daikon.Core;

public class UIShopSection : UISection {

    public void ChampionChanged(dfControl championButton)
    {
        selectedChild = championButton.GetComponentInChildren<UISectionControl>();
    }

}
