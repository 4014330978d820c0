/*
 * Menu that shows two NewsItem cards and their gamepad focus borders. Hide and Show call the base
 * menu and also switch the tween object's renderer and the MeshRenderers found under it. Setup
 * forwards localization keys to each card. Start hides the overlay and launches a coroutine that
 * waits until UINewsMenu.instance exists and both of its news parents contain a ControlNavigation.
 * It then binds each border to the matching control and hides the border.
 */
namespace _GUI._Daikon.Menu
{
    using System.Collections;
    using System.Linq;
    using _GUI._Daikon.Core;
    using UnityEngine;
    using Assets._GUI._Daikon.Menu.News;

    public class NewsOverlay : UIMenu
    {
        public NewsItem news1 = null;
        public NewsItem news2 = null;

        public UIPadDependant news1Border = null;
        public UIPadDependant news2Border = null;

        protected override void Start()
        {
            base.Start();
            Hide();
            StartCoroutine(DelayedUpdateForPadBorderReference());
        }

        public override void Hide()
        {
            base.Hide();
            // The renderer lists are fetched on every call. GetComponentsInChildren is called
            // without includeInactive, so it finds only renderers on active objects.
            var news1TweenList = news1.tweenComponent.GetComponentsInChildren<MeshRenderer>().ToList();
            var news2TweenList = news2.tweenComponent.GetComponentsInChildren<MeshRenderer>().ToList();
            news1.tweenComponent.renderer.enabled = false;
            news2.tweenComponent.renderer.enabled = false;
            foreach (var meshRenderer in news1TweenList)
            {
                meshRenderer.enabled = false;
            }
            foreach (var meshRenderer in news2TweenList)
            {
                meshRenderer.enabled = false;
            }
        }

        public override void Show()
        {
            base.Show();
            var news1TweenList = news1.tweenComponent.GetComponentsInChildren<MeshRenderer>().ToList();
            var news2TweenList = news2.tweenComponent.GetComponentsInChildren<MeshRenderer>().ToList();
            news1.tweenComponent.renderer.enabled = true;
            news2.tweenComponent.renderer.enabled = true;
            foreach (var meshRenderer in news1TweenList)
            {
                meshRenderer.enabled = true;
            }
            foreach (var meshRenderer in news2TweenList)
            {
                meshRenderer.enabled = true;
            }
        }

        public void Setup(string news1TopLabel, string news1BottomLabel, string news2TopLabel, string news2BottomLabel)
        {
            news1.Setup(news1TopLabel, news1BottomLabel);
            news2.Setup(news2TopLabel, news2BottomLabel);
        }

        private IEnumerator DelayedUpdateForPadBorderReference()
        {
            // Waiting for the end of the first frame lets other menus finish starting before the
            // lookup.
            yield return new WaitForEndOfFrame();

            ControlNavigation news1CN = null;
            ControlNavigation news2CN = null;
            // Polls every 0.1 seconds with no limit. If UINewsMenu never appears or never holds
            // both ControlNavigation components, this coroutine keeps running as long as the
            // overlay does.
            while (true)
            {
                if (UINewsMenu.instance != null)
                {
                    news1CN = UINewsMenu.instance.news1TransformParent.GetComponentInChildren<ControlNavigation>();
                    news2CN = UINewsMenu.instance.news2TransformParent.GetComponentInChildren<ControlNavigation>();
                    if (news1CN != null && news2CN != null)
                    {
                        break;
                    }
                }
                yield return new WaitForSeconds(0.1f);
            }

            // Each border is given onlyOnFocus and its control before BindTargetToCheckFocus is
            // called.
            news1Border.onlyOnFocus = true;
            news1Border.TargetToCheckFocus = news1CN.Control;
            news2Border.onlyOnFocus = true;
            news2Border.TargetToCheckFocus = news2CN.Control;

            news1Border.GetComponent<UIPadDependant>().BindTargetToCheckFocus();
            news2Border.GetComponent<UIPadDependant>().BindTargetToCheckFocus();

            // Once bound, both borders are left hidden.
            news1Border.Hide();
            news2Border.Hide();
        }
    }
}
