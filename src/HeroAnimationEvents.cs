/*
 * Keeps the bound entity as a Hero; binding a non-Hero entity throws InvalidCastException.
 */
using Assets._Controllable.BasicEntity;

public class HeroAnimationEvents : AnimationEventHandler
    {
        protected Hero hero;

        public override void Initialize(Entity entity)
        {
            base.Initialize(entity);
            hero = (Hero)entity;
        }
    }
