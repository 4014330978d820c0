/*
 * Copies the Animator float parameter visValue into the alpha of a material instance every frame,
 * keeping its colour channels. Awake caches the material and the Animator from the two assigned
 * transforms.
 */
using UnityEngine;

public class Alpha_from_animation : MonoBehaviour
{
    public Transform animHolder;
    public Transform materialHolder;
    Animator anim;
    Material thisMaterial;
    float alphaValue;

    void Awake()
    {
        thisMaterial = materialHolder.renderer.material;
        anim = animHolder.GetComponent<Animator>();
    }

    void Update()
    {
        alphaValue = anim.GetFloat("visValue");
        thisMaterial.color = new Color(thisMaterial.color.r, thisMaterial.color.g, thisMaterial.color.b, alphaValue); ;
    }
}
