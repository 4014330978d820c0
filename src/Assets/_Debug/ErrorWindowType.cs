/*
 * Names two error window variants, one with a single OK button and one with no button.
 */
using UnityEngine;

namespace Assets._Debug
{
    enum ErrorWindowType
    {
        oneButtonOk,
        noButton,
    }
}
