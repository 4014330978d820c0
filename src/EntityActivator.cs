/*
 * An entity that only heroes can target, holding up to four optional skills that Initialize builds
 * from name strings at level 1. FindSkillId and GetSkill map these skills to ids 0 to 3 and back,
 * so both must keep the same order. ReceiveHit discards damage that comes with a skill, and the
 * selected-object gizmo draws the line activation area as a row of spheres.
 */
using UnityEngine;

public class EntityActivator : Assets._Controllable.BasicEntity.Attacker, Assets._Controllable.BasicEntity.IAttackerControllable, Assets._Controllable.BasicEntity.IEntityControllable, IEntityActivatorControllable
{
  public string baseName;
  public string skillNameOnSelectAndSee;
  public string skillNameOnHit;
  public string skillNameOnSee;
  public string skillNameOnLineColide;
  public Vector2 lineActivationBegin;
  public Vector2 lineActivationEnd;
  public float lineActivationWidth;

  public bool isVisibleOnMinimap;
  private Skill skillOnSelectAndSee;
  private Skill skillOnHit;
  private Skill skillOnSee;
  private Skill skillOnLineColide;

  public override void Awake()
  {
    base.Awake();
    this.EntityType = Assets._Controllable.BasicEntity.EType.Activator;
  }

  public override void Initialize(Assets._Controller.IEntityController controller, EntityInitValues initValues, Assets._Client.Team team, int entityId)
  {
    base.Initialize(controller, initValues, team, entityId);
    // A null or empty name leaves the matching skill field null, so the getters and GetSkill can
    // return null.
    if (!string.IsNullOrEmpty(this.skillNameOnSelectAndSee))
    {
      this.skillOnSelectAndSee = SkillManager.CreateSkill(this.skillNameOnSelectAndSee, (Assets._Controllable.BasicEntity.Attacker) this);
      this.skillOnSelectAndSee.Level = 1;
    }
    if (!string.IsNullOrEmpty(this.skillNameOnHit))
    {
      this.skillOnHit = SkillManager.CreateSkill(this.skillNameOnHit, (Assets._Controllable.BasicEntity.Attacker) this);
      this.skillOnHit.Level = 1;
    }
    if (!string.IsNullOrEmpty(this.skillNameOnSee))
    {
      this.skillOnSee = SkillManager.CreateSkill(this.skillNameOnSee, (Assets._Controllable.BasicEntity.Attacker) this);
      this.skillOnSee.Level = 1;
    }
    // The early return skips only this last skill; anything added after it would also be skipped
    // when this name is empty.
    if (string.IsNullOrEmpty(this.skillNameOnLineColide))
      return;
    this.skillOnLineColide = SkillManager.CreateSkill(this.skillNameOnLineColide, (Assets._Controllable.BasicEntity.Attacker) this);
    this.skillOnLineColide.Level = 1;
  }

  public override bool IsTargetableBy(Assets._Controllable.BasicEntity.IEntityControllable attacker)
  {
    // A hero still has to pass the base targeting rules.
    return attacker.EntityType == Assets._Controllable.BasicEntity.EType.Hero && base.IsTargetableBy(attacker);
  }

  public override float ReceiveHit(float dmg, Assets._Controllable.BasicEntity.IAttackerControllable attacker, Skill skill)
  {
    // A hit that carries a skill deals nothing and returns 0; only a hit with no skill reaches the
    // base damage handling.
    return skill == (UnityEngine.Object) null ? base.ReceiveHit(dmg, attacker, (Skill) null) : 0.0f;
  }

  public Skill SkillOnSelectAndSee
  {
    get
    {
      return this.skillOnSelectAndSee;
    }
  }

  public Skill SkillOnHit
  {
    get
    {
      return this.skillOnHit;
    }
  }

  public Skill SkillOnSee
  {
    get
    {
      return this.skillOnSee;
    }
  }

  public Skill SkillOnLineColide
  {
    get
    {
      return this.skillOnLineColide;
    }
  }

  public override int FindSkillId(Skill skill)
  {
    // If skill is null and skillOnSelectAndSee is also unset, the null comparison matches and the
    // result is 0, not -1.
    if ((UnityEngine.Object) skill == (UnityEngine.Object) this.skillOnSelectAndSee)
      return 0;
    if ((UnityEngine.Object) skill == (UnityEngine.Object) this.skillOnHit)
      return 1;
    if ((UnityEngine.Object) skill == (UnityEngine.Object) this.skillOnSee)
      return 2;
    return (UnityEngine.Object) skill == (UnityEngine.Object) this.skillOnLineColide ? 3 : -1;
  }

  public override Skill GetSkill(int id)
  {
    switch (id)
    {
      case 0:
        return this.skillOnSelectAndSee;
      case 1:
        return this.skillOnHit;
      case 2:
        return this.skillOnSee;
      case 3:
        return this.skillOnLineColide;
      default:
        UnityEngine.Debug.LogWarning((object) ("Not found skill " + (object) id));
        return (Skill) null;
    }
  }

  protected override void OnDrawGizmosSelected()
  {
    // A zero width would divide by zero in the segment count below.
    if (this.lineActivationWidth == 0.0)
      return;
    Gizmos.color = new Color(1f, 1f, 0.0f, 0.5f);
    Vector2 dir = this.lineActivationEnd - this.lineActivationBegin;
    // Example: a length of 5 and a width of 2 give 2.5, which rounds up to 3 spheres spaced 5/3
    // apart, starting at the begin point.
    float segments = dir.magnitude / this.lineActivationWidth;
    float segmentCount = Mathf.Ceil(segments);
    Vector2 step = dir / segmentCount;
    // The 2D x becomes world x and the 2D y becomes world z, so the line lies flat at the entity's
    // height.
    Vector3 worldStep = new Vector3(step.x, 0.0f, step.y);
    Vector3 position = new Vector3(this.lineActivationBegin.x, 0.0f, this.lineActivationBegin.y) + this.transform.position;
    for (int index = 0; (double) index < (double) segmentCount; ++index)
    {
      // The sphere's diameter equals the line width.
      Gizmos.DrawSphere(position, this.lineActivationWidth * 0.5f);
      position += worldStep;
    }
  }
}
