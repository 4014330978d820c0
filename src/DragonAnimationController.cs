/*
 * Dragon animation driver for the legacy Animation component. SetState maps states 0 to 4 onto
 * animationClips by index and crossfades over 0.2 seconds, and the fire particles are active only
 * in state 2.
 */
using Assets._Controllable.BasicEntity;
using UnityEngine;

public class DragonAnimationController : GeneratedAnimationController
{
    public string[] animationClips;
    public GameObject fireParticles;
    private Animation _animation;

    public override void Awake()
    {
        base.Awake();
        this._animation = this.GetComponent<Animation>();
    }

    public override void SetState(int state, float speed, int specialId = -1, int stance = 0, AnimStateBoosts animStateBoost = AnimStateBoosts.None)
    {
        if (this._animation == null)
            return;
        // States above 4 are logged and ignored; animationClips needs at least five entries to
        // cover states 0 to 4.
        if (state > 4)
        {
            Debug.LogWarning("DragonController SetState(" + (EntityState) (byte) state + ") ignored.");
        }
        else
        {
            if ((bool) this.fireParticles)
            {
                if (state == 2)
                {
                    if (!this.fireParticles.activeSelf)
                        this.fireParticles.SetActive(true);
                }
                else if (this.fireParticles.activeSelf)
                    this.fireParticles.SetActive(false);
            }
            // State 3 plays at double speed, e.g. a speed of 1.2 gives 2.4.
            if (state == 3)
                this._animation[this.animationClips[state]].speed = speed * 2f;
            else
                this._animation[this.animationClips[state]].speed = speed;
            this._animation.CrossFade(this.animationClips[state], 0.2f);
        }
    }
}
