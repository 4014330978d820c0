/*
 * Triss uses the stock animator bridge unchanged, with no overrides.
 */
using UnityEngine;

namespace Assets._Animations.CustomAnimationControllers {
    class TrissAnimController : StockCustomAnimController {
    }
}
