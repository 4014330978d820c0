/*
 * Fills a two-sided news card with localized text and flips it half a turn around its x axis with
 * a tween. When the tween passes its midpoint, it calls an action the caller supplied. Setup
 * writes the same text to each pair of labels. Rotate picks start and end angles from the tween's
 * previous end value and the requested direction, then starts a coroutine that polls the tween's
 * elapsed time. The action is kept in a field, so a later Rotate call replaces the action that any
 * still-running check will invoke.
 */
namespace Assets._GUI._Daikon.Menu.News
{
    using System;
    using System.Collections;

    using UnityEngine;

    public class NewsItem : MonoBehaviour
    {
        /// <summary>
        /// Setup gives both labels of a pair the same text.
        /// </summary>
        public dfLabel TopLabel1;
        public dfLabel TopLabel2;

        public dfLabel BottomLabel1;
        public dfLabel BottomLabel2;

        public dfTweenVector3 tweenComponent;

        private Action halfTimeAction;

        public void Setup(string topTextLocalizationKey, string bottomTextLocalizationKey)
        {
            // A null or empty lookup result leaves the labels' current text in place instead of
            // blanking them.
            var topText = Assets._Manager.LanguageManager.GetLocalizedString(topTextLocalizationKey);
            if (!topText.IsEmptyOrNull())
            {
                TopLabel1.Text = topText;
                TopLabel2.Text = topText;
            }

            var bottomText = Assets._Manager.LanguageManager.GetLocalizedString(bottomTextLocalizationKey);
            if (!bottomText.IsEmptyOrNull())
            {
                BottomLabel1.Text = bottomText;
                BottomLabel2.Text = bottomText;
            }
        }

        public void Rotate(Action action, bool up = true)
        {
            halfTimeAction = action;
            StartCoroutine(CheckRotation());
            if (up)
            {
                // The card alternates between two rest angles. If the last turn ended at 0 it
                // turns 0 to 180; otherwise it starts from -180, which is the same orientation as
                // 180, and turns to 0. So two up calls give 0→180 and then -180→0, spinning the
                // same way each time.
                if (tweenComponent.EndValue.x == 0)
                {
                    tweenComponent.StartValue = new Vector3(0f, 0f, 0f);
                    tweenComponent.EndValue = new Vector3(180f, 0f, 0f);
                }
                else
                {
                    tweenComponent.StartValue = new Vector3(-180f, 0f, 0f);
                    tweenComponent.EndValue = new Vector3(0f, 0f, 0f);
                }
            }
            else
            {
                // Mirror of the up case: 0 to -180 from rest at 0, otherwise 180 to 0.
                if (tweenComponent.EndValue.x == 0)
                {
                    tweenComponent.StartValue = new Vector3(0f, 0f, 0f);
                    tweenComponent.EndValue = new Vector3(-180f, 0f, 0f);
                }
                else
                {
                    tweenComponent.StartValue = new Vector3(180f, 0f, 0f);
                    tweenComponent.EndValue = new Vector3(0f, 0f, 0f);
                }
            }
            tweenComponent.Play();
        }
        
        private IEnumerator CheckRotation()
        {
            var timer = 0f;
            // The loop gives up after Length plus StartDelay seconds of frame time even if the
            // midpoint is never seen. The break below makes the action run at most once per call.
            // For example, with Length 0.6 it fires on the first frame where ElapsedTime reaches
            // 0.3.
            while (timer <= tweenComponent.Length + tweenComponent.StartDelay)
            {
                yield return null;
                timer += Time.deltaTime;
                if (tweenComponent.ElapsedTime >= tweenComponent.Length / 2)
                {
                    if (halfTimeAction != null)
                    {
                        halfTimeAction.Invoke();
                    }

                    break;
                }
            }
        }
    }
}
