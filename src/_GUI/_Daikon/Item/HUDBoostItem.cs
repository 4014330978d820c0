/*
 * One timed boost icon in the boost queue. Setup binds a boost and starts a countdown from the
 * current time. Each frame, the remaining fraction drives the radial fill. When the fraction drops
 * below zero, the icon hides and asks its queue to drop the boost.
 */
using UnityEngine;
using _GUI._Daikon.HUD;
using Assets._Controllable._EntityPreferences;

namespace _GUI._Daikon.Item
{
    public class HUDBoostItem : GUIListItem
    {
        public dfTextureSprite icon;
        public dfRadialSprite cooldownIcon;

        private float debuffDuration;
        private float startTime;
        private float cooldown;
        private int cooldownCount;
        private float debufDurationTime;
        private float progress;

        private HUDBoostQueue queue;

        private EntityBoost _boost;


        public void Setup(EntityBoost boost, HUDBoostQueue queue)
        {
            this.queue = queue;
            _boost = boost;
			// Boosts without a duration or a skill are removed at once, which matches the filter
			// in HUDBoostQueue.AddBoost.
			if (boost.activeTime > 0 && boost.Skill != null)
            {
                Initialize();
            }
            else
            {
                Hide();
                Remove();
            }
		}

		private void Update()
        {
            DurationCalc();
		}

        private void Initialize()
        {
            Show();
            cooldownIcon.FillAmount = 0;
            icon.Texture = _boost.Icon;
            debuffDuration = _boost.activeTime;
            startTime = Time.time;
            Update();
		}

		private void DurationCalc()
		{
			debufDurationTime = startTime + debuffDuration;
			if (debuffDuration < 1000){ // when debuffduration is too high (999999999), it creates precision errors when calculating progress
                // Example: a 4 s duration with 1 s elapsed gives 1 - 1/4 = 0.75; after 4 s the
                // value goes negative.
                progress = 1 - ((Time.time - startTime) / debuffDuration);
				if (CoolDown != progress)
				{
					CoolDown = progress;
				}
			}
            else
            {
                // Very long boosts show an empty fill and never expire here; they leave only
                // through the queue's poll.
                CoolDown = 0;
            }
        }

		public float CoolDown
		{
			get { return cooldown; }
			set 
			{
				cooldown = value;
				// A negative value marks expiry, and the fill is not updated in that case.
				if(cooldown < 0)
				{
					Hide ();
					Remove();
                } 
				else 
				{
					cooldownIcon.FillAmount = cooldown;
				}
			}
		}

        public EntityBoost Boost
        {
            get { return _boost; }
        }

		public void Remove()
		{
            queue.Remove(Boost);
		}

		public void OnDisable()
		{
			Remove ();
			Hide ();
        }

        public void Hide()
        {
            icon.IsVisible = false;
            cooldownIcon.IsVisible = false;
        }

        public void Show()
        {
            icon.IsVisible = true;
            cooldownIcon.IsVisible = true;
        }
    }
}
