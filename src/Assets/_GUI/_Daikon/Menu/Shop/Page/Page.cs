/*
 * Abstract base for shop pages that gives every page a title label and a description label.
 */
using UnityEngine;

namespace Assets._GUI._Daikon.Menu.Shop.Page
{
    public abstract class Page : MonoBehaviour
    {
        public dfLabel Title;
        public dfLabel Description;
    }
}
