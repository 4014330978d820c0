/*
 * Floating health bar that follows an Entity on screen: each frame Update projects the entity's
 * position, raised by offsetY, into GUI space and eases the background fill toward the current HP.
 * Damage and heal calls write a value label, which Update then grows, raises and fades for 1.5
 * seconds before hiding it. While the component is active, hits are summed and shown once by a
 * short coroutine; otherwise they are written at once. Update also strips child colliders once,
 * picks the ping type from team and capture state, and refreshes the shield bar at most every 0.25
 * seconds.
 */
using System.Collections;
using System.Collections.Generic;
using Assets;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using _GUI._Daikon.HUD;
using UnityEngine;

namespace _GUI._Daikon.Item
{
	public class EntityHUDItem : MonoBehaviour
	{
		private Transform trans;
		private bool isEnemy;
		public SpriteText labelValue;
		public GUIProgressBar progressBar;
		public GUIPing ping;
		public GUIProgressBar shieldBar;
		private float maxHP;

		public float offsetY = 2.4f;
		private float valueLabelStartTime;
		private bool isInited;
		private Entity entity;

		private void Awake()
		{
			// Scales the item by the main layout's pixels-to-units factor so that GUI pixel sizes
			// map to world units.
			float pixelsToUnits = GUIManager.instance.mainLayout.dfGUIManager.PixelsToUnits();
			Trans.localScale = new Vector3(pixelsToUnits, pixelsToUnits, 1);
		}

		private float lastShieldUpdateTime;
		private void OnEnable()
		{
			dmgToSummary = 0;
		}

		private float lastColliderCheck;

		private void RemoveColliders()
		{

			// The true argument includes colliders on inactive children, and DestroyImmediate
			// removes them now rather than at the end of the frame.
			Collider[] colliders = transform.GetComponentsInChildren<Collider>(true);
			for (int i = 0; i < colliders.Length; i++)
			{
				Collider t = colliders[i];
				DestroyImmediate(t);
			}
		}

		public Entity Entity
		{
			get
			{
				return this.entity;
			}
			set
			{
				this.entity = value;
			}
		}

		public Transform Trans
		{
			get
			{
				if (trans == null)
				{
					trans = transform;
				}
				return trans;
			}
		}

		public float HP
		{
			get
			{
				// HP is the foreground fill of bar index 0, or 0 when no bar is assigned.
				return (progressBar == null) ? 0 : progressBar.GetProgress(0);
			}
			set
			{
				if (progressBar != null)
				{
					// Keeps the background fill as it is, so that Update can ease it toward the
					// new value and show the lost part.
					progressBar.SetProgress(0, value, progressBar.GetBcgProgress(0));
				}
			}
		}

		public void SetHP(float hp)
		{
			if (progressBar != null)
			{
				// Sets both fills together, so there is no easing.
				progressBar.SetProgress(0, hp, hp);
			}
		}

		public virtual float MaxHP
		{
			get
			{
				return this.maxHP;
			}
			set
			{
				this.maxHP = value;
			}
		}

		public virtual bool IsEnemy
		{
			get
			{
				return this.isEnemy;
			}
			set
			{
				this.isEnemy = value;
				if (this.progressBar == null)
				{
					return;
				}
				// IsEnemy must be set after Entity, because the local hero check reads entity;
				// enemies get red tones, the local hero yellow-orange and other allies green.
				if (this.isEnemy)
				{
					this.progressBar.SetColors(0, new Color(0.6666667f, 0.15686275f, 0.15686275f), new Color(1f, 0.3137255f, 0.3137255f));
				}
				else
				{
					// Casting to object forces a plain reference comparison instead of any
					// overloaded == operator.
					if ((object)this.entity == (object)PlayerManager.instance.LocalHero)
					{
						this.progressBar.SetColors(0, new Color(1f, 0.78431374f, 0f), new Color(1f, 0.9019608f, 0.15686275f));
					}
					else
					{
						this.progressBar.SetColors(0, new Color(0f, 0.88235295f, 0f), new Color(0.3137255f, 1f, 0.3137255f));
					}
				}
			}
		}

		private float dmgToSummary;
		public void ShowHealthLabel(float damage)
		{
			if (labelValue == null)
			{
				return;
			}
			if (damage > 0)
			{
				if (this.enabled && this.gameObject.activeSelf)
				{
					// While a summary is pending, later hits add to it: hits of 30 and then 20
					// before the coroutine runs show -50.
					if (dmgToSummary > 1)
						dmgToSummary += damage;
					else
					{
						dmgToSummary = damage;
						StartCoroutine(ShowSummaryHit());
					}
				}
				else
				{
					// A coroutine cannot start on an inactive object, so the hit is written
					// straight to the label.
					dmgToSummary += damage;
					labelValue.Text = "-" + dmgToSummary;
					labelValue.renderer.material.color = new Color(1, 0, 0, 1);
					dmgToSummary = 0;
				}
			}

			if (damage < 0)
			{
				// Heals arrive as negative values; Substring(1) drops the minus sign, so -25 is
				// shown as +25.
				labelValue.Text = "+" + (damage.ToString().Substring(1));
				labelValue.renderer.material.color = new Color(0, 1, 0, 1);
			}

			// This runs for every call, including a zero value, and restarts the label animation.
			ShowValueLabel();
		}

		private IEnumerator ShowSummaryHit()
		{
			// The short wait lets hits from the same moment add up before the total is shown; the
			// sum is then cleared for the next burst.
			yield return new WaitForSeconds(0.01f);
			labelValue.Text = "-" + dmgToSummary;
			labelValue.renderer.material.color = new Color(1, 0, 0, 1);
			dmgToSummary = 0;
		}

		public void ShowCashLabel(int cash)
		{
			if (labelValue == null)
			{
				return;
			}
			labelValue.Text = "+" + cash;
			labelValue.renderer.material.color = new Color(1, 1, 0, 1);

			ShowValueLabel();
		}

		private void ShowValueLabel()
		{
			if (labelValue == null)
			{
				return;
			}

			labelValue.transform.localPosition = new Vector3(0, 80, 0);
			labelValue.transform.localScale = new Vector3(0.75f, 0.75f, 0.75f);
			if (!labelValue.gameObject.activeSelf)
				labelValue.gameObject.SetActive(true);
			// Update measures the 1.5 second animation from this time.
			this.valueLabelStartTime = Time.time;
		}

		protected virtual void Update()
		{
			// Checks at most once a second until colliders are found; after they are stripped,
			// isInited stops further checks.
			if (!isInited && gameObject.activeInHierarchy && lastColliderCheck + 1f < Time.time)
			{
				lastColliderCheck = Time.time;
				if (gameObject.GetComponentInChildren<Collider>() != null)
				{
					RemoveColliders();
					isInited = true;
				}
			}

			if (GUIManager.instance.GameLayout == null || this.entity == null)
			{
				return;
			}

			Vector3 vector = (this.entity != null) ? this.entity.Position : Vector3.zero;
			vector.y += this.offsetY;
			Vector3 vector2 = GUIManager.instance.GameLayout.dfGUIManager.WorldPointToGUI(vector);
			vector2 *= HUDUnits.instance.Control.PixelsToUnits();
			// y is negated to flip the GUI y axis into local space.
			this.Trans.localPosition = new Vector3(vector2.x, -vector2.y, this.Trans.localPosition.z);
			if (this.labelValue != null && this.labelValue.gameObject.activeSelf && Time.time - this.valueLabelStartTime < 1.5f)
			{
				// Each frame the label grows by 0.01, rises 1.5 units and loses 0.03 alpha, so
				// starting from alpha 1 it is transparent after about 33 frames.
				this.labelValue.transform.localScale = new Vector3(labelValue.transform.localScale.x + 0.01f, labelValue.transform.localScale.y + 0.01f, labelValue.transform.localScale.z + 0.01f);

				this.labelValue.transform.localPosition = new Vector3(labelValue.transform.localPosition.x, labelValue.transform.localPosition.y + 1.5f, labelValue.transform.localPosition.z);
				this.labelValue.renderer.material.color = new Color(this.labelValue.renderer.material.color.r, this.labelValue.renderer.material.color.g, this.labelValue.renderer.material.color.b, this.labelValue.renderer.material.color.a - 0.03f);
			}
			else if (this.labelValue != null && this.labelValue.gameObject.activeSelf)
			{
				iTween.Stop(this.labelValue.gameObject);
				this.labelValue.gameObject.SetActive(false);
			}
			if (this.progressBar != null)
			{
				float hPPrecent = this.HP;
				float bcgHpPercent = this.progressBar.GetBcgProgress(0);
				if (hPPrecent != bcgHpPercent)
				{
					// Each frame the background closes a fraction deltaTime*1.5 of the gap: at
					// deltaTime 0.02, going from 0.8 toward 0.5 it moves 3% of 0.3, to 0.791.
					this.progressBar.SetProgress(0, hPPrecent, Mathf.Lerp(bcgHpPercent, hPPrecent, Time.deltaTime * 1.5f));
				}
			}

			if (ping != null && PlayerManager.instance.LocalHero != null)
			{
				// Enemies get Attack; an allied conquest point last captured by a team other than
				// the local hero's gets Capture; all other allies get Defend.
				if (IsEnemy)
					ping.SetType(entity.EntityTeam, PingType.Attack);
				else
					if ((entity.EntityType == EType.ConquestPoint) && ((ConquestPoint)entity).LastCaptureTeam != PlayerManager.instance.LocalHero.EntityTeam)
						ping.SetType(entity.EntityTeam, PingType.Capture);
					else
						ping.SetType(entity.EntityTeam, PingType.Defend);

				ping.IsPinged = entity.EntityVisual.IsPinged;
			}

			if (shieldBar != null && lastShieldUpdateTime + 0.25f < Time.time)
			{
				lastShieldUpdateTime = Time.time;
				// Shield is shown as a fraction of max life: 50 shield on 400 max life fills
				// 0.125.
				float shieldPercent = entity.SimpleShieldSummaryLife / entity.MaxLife;
				shieldBar.SetProgress(0, shieldPercent, shieldPercent);
			}

		}
	}
}
