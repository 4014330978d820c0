/*
 * Shop panel type that adds nothing to UIPanel.
 */
using _GUI._Daikon.Core;
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.Shop.Panel
{
    public class Panel : UIPanel
    {
    }
}
