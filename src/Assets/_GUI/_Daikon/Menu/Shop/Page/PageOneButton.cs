/*
 * Base for shop pages with purchase buttons. It turns the PurchasingStarted and PurchasingEnded
 * delegates into calls that bind and unbind subclass event handlers, and it routes a purchase
 * result to the success or failure handler.
 */
using System;

namespace Assets._GUI._Daikon.Menu.Shop.Page
{
    public abstract class PageOneButton : Page
    {
        protected Action PurchasingStarted;
        protected Action<bool> PurchasingEnded;

        private dfControl control;
        /// <summary>
        /// Looks up the dfControl on this object once and reuses it on later reads.
        /// </summary>
        public dfControl Control {
            get {
                if (control == null)
                    control = GetComponent<dfControl>();
                return control;
            }
        }

        protected abstract void BindPurchasingEvents();
        protected abstract void UnbindPurchasingEvents(bool success);


        public abstract void FirstButton_Click(dfControl control, dfMouseEventArgs mouseEvent);

        protected abstract void OnPurchaseResultDialogSuccess(string message);
        protected abstract void OnPurchaseResultDialogFailed(string error);


        /// <summary>
        /// After Start, invoking PurchasingStarted runs BindPurchasingEvents and
        /// PurchasingEnded(success) runs UnbindPurchasingEvents. Before Start, both delegates are
        /// empty.
        /// </summary>
        protected virtual void Start() {
            PurchasingStarted += BindPurchasingEvents;
            PurchasingEnded += UnbindPurchasingEvents;
        }
        protected virtual void OnDestroy(){
            PurchasingStarted -= BindPurchasingEvents;
            PurchasingEnded -= UnbindPurchasingEvents;
        }

        protected void ShowPurchaseResultDialog(object success, string message)
        {
            // A null result counts as failure. A non-null result must hold a boxed bool for the
            // cast.
            if (success != null && (bool)success)
                OnPurchaseResultDialogSuccess(message);
            else
                OnPurchaseResultDialogFailed(message);
        }

    }
}
