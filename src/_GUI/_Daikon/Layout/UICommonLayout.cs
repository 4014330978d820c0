/*
 * Exposes the common layout's popup, dialog, tutorial dialog and fonts through a static instance
 * set at construction.
 */
using System.Collections.Generic;
using _GUI._Daikon.Popup;
using UnityEngine;

namespace _GUI._Daikon.Layout
{
	public class UICommonLayout : UILayout
	{	
		public static UICommonLayout instance;
		public UIPopup popup;
		public UIDialog dialog;

		public UITutorialDialog tutorialDialog;

		public List<dfFont> CommonFonts;

		public UICommonLayout()
		{
			instance = this;
		}
		
		protected override void OnDestroy()
		{
			base.OnDestroy ();
			
			// The instance is cleared only if it still points at this object, so destroying an
			// older layout does not wipe a newer one.
			if (instance == this)
				instance = null;
		}

	}
}
