/*
 * Ends the tutorial as soon as its message is closed, right after the base close handling runs.
 */
using UnityEngine;

namespace Assets._Tutorial
{
    public class SimpleTutorial : Tutorial
    {
        protected override void PostOnTutMsgClose(bool b)
        {
            base.PostOnTutMsgClose(b);
            OnTutorialFinish();
        }
    }
}
