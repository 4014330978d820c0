/*
 * Pushes the inspector-set state into the Animator's integer parameter and turns its loop flag on,
 * once, in Awake.
 */
using UnityEngine;

public class Death_vine_controller : MonoBehaviour
{

    public int state;
    Animator anim;


	void Awake()
    {
        Transform thisparent = this.transform.parent;
        anim = this.GetComponent<Animator>();
        anim.SetInteger("state", state);
        anim.SetBool("loop", true);
    }
}
