/*
 * Hero actions for one character that add a logging action on top of the inherited ones.
 */
using UnityEngine;
using System.Collections;
using React;
using Assets._Controllable.BasicEntity;
using Assets;

class EithneActions : HeroActions
{	//You could customize every action! Override just as any other class!

	public EithneActions() : base() { }

    public override void Initialize(IEntityControllable entity)
    {
        base.Initialize(entity);

        UnityMock.Debug.Log("[BotAI] Eithne of Brokilon Actions initialized!", this);
    }

    /// <summary>
    /// Logs the hero's name and yields a single Success, so a behaviour graph node that uses it
    /// succeeds at once.
    /// </summary>
    public System.Collections.IEnumerable SayHello() {
        UnityMock.Debug.Log("Hi! Eithne's here! - " + Hero.EntityName, this);
        yield return NodeResult.Success;
    }
}
