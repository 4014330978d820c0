// Stand-in for SpriteText, the text component of a sprite-text library (EZ GUI / SpriteManager 2), as
// the HUD items in src/_GUI/_Daikon/ use it: a component holding its text and colour, drawn by the
// mesh renderer beside it, which the HUD items tint.
using UnityEngine;

[RequireComponent(typeof(MeshRenderer))]
public class SpriteText : MonoBehaviour
{
    public Color color = Color.white;

    public string Text { get; set; }
}
