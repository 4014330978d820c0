/*
 * Runs the in-game ping flow for the local player. While IsCatchingTarget is on, a pointer release
 * raycasts into the world for a hero, tower, commander or conquest point. onEntityPing then shows
 * the matching marker locally and sends the entity id over the network. Pings received from the
 * network go straight to the display handlers through ReceivePing. ActivationTime together with
 * pingCooldownTime gates how often pings are available. Drawn arrows share the same drawBeg and
 * drawEnd state, with drawBeg == zero meaning no drawing is in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using _GUI._Daikon.HUD;
using Assets._Client;
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using ExitGames.Client.Photon;
using UnityEngine;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class PingTargetManager : Singleton<PingTargetManager>
{
	public const float pingDisplayTime = 3.0f;
	/// <summary>
	/// Seconds after the last ping before IsActivable becomes true again.
	/// </summary>
	public const float pingCooldownTime = 6.0f;

	public Transform arrowPrefab;

	public Transform pingEnemyPrefab;
	public Transform pingEnemyStructPrefab;

	public Transform pingAllyPrefab;
	public Transform pingAllyStructPrefab;

	public Transform pingSelfPrefab;
	public Transform pingMinimapPrefab;

	private float activationTime;
	/// <summary>
	/// Set to Time.time after each successful ping. For example, a ping at t = 10 makes IsActivable
	/// true once Time.time exceeds 16.
	/// </summary>
	public float ActivationTime { get { return activationTime; } set { activationTime = value; } }

	private Transform arrow;

	private bool isCatchingTarget;
	public bool IsCatchingTarget
	{
		get
		{
			return isCatchingTarget;
		}
		set
		{
			// Turning catching off hides the arrow by shrinking it and resets drawBeg to zero.
			// That zero is what DrawingHold and DrawingEnd test to know that no drawing is in
			// progress.
			if (!value && isCatchingTarget != value)
			{
				if (arrow != null)
				{
					arrow.localScale = new Vector3(0.001f, 0.001f, 0.001f);
				}

				drawBeg = Vector3.zero;
			}

			isCatchingTarget = value;

			// The local hero's clickable object is at full scale only while catching and is shrunk
			// to near zero otherwise.
			if (Singleton<PlayerManager>.instance.LocalHero != null &&
				Singleton<PlayerManager>.instance.LocalHero.LocalEntity.clickableObject != null)
			{
				if (isCatchingTarget)
				{
					Singleton<PlayerManager>.instance.LocalHero.LocalEntity.clickableObject.transform.localScale = Vector3.one;
				}
				else
				{
					Singleton<PlayerManager>.instance.LocalHero.LocalEntity.clickableObject.transform.localScale =
						new Vector3(0.001f, 0.001f, 0.001f);
				}
			}
		}
	}

	public bool IsActivable { get { return Time.time > ActivationTime + pingCooldownTime; } }

	public event Action<Entity> onEntityPing;
	public event Action<Vector3, Vector3> onDrownArrow;

	/// <summary>
	/// Starts this instance.
	/// </summary>
	public void Start()
	{
		// The single arrow instance is created once and kept hidden by scale instead of being
		// destroyed and recreated.
		arrow = (Transform) UnityEngine.Object.Instantiate(arrowPrefab);
		arrow.parent = transform;
		arrow.localScale = new Vector3(0.001f, 0.001f, 0.001f);


		// Subscription order means a local ping is displayed before it is sent to the network.
		onEntityPing += this.OnEntityPing;
		onEntityPing += this.OnEntityPingSend;
	}

	private void Update()
	{
		// Catching is cancelled when there is no game layout or the bug-report screen is open.
		if (GUIManager.instance.GameLayout == null || _GUI._Daikon.Screen.UIReportBugScreen.instance.IsVisible)
		{
			if (isCatchingTarget)
			{
				IsCatchingTarget = false;
			}
		}
	}

	/// <summary>
	/// Method invoked by listener
	/// </summary>
	public void OnEntityPing(Entity e)
	{
		// Enemy conquest points get Capture and other enemies get Attack. Allied conquest points
		// last captured by another team get Capture, and other allies get Defend.
		var localHero = Singleton<PlayerManager>.instance.LocalHero;
		
		if (localHero == null)
		{
			return;
		}
		if (localHero.IsEnemy(e)) // show enemy
		{
			if (e.EntityType == EType.ConquestPoint)
				e.EntityVisual.OnPing(PingType.Capture);
			else
				e.EntityVisual.OnPing(PingType.Attack);
		}
		else // show ally
		{
			if (e.EntityType == EType.ConquestPoint && ((ConquestPoint)e).LastCaptureTeam != Singleton<PlayerManager>.instance.LocalHero.EntityTeam)
				e.EntityVisual.OnPing(PingType.Capture);
			else
				e.EntityVisual.OnPing(PingType.Defend);
		}
	}

	/// <summary>
	/// Triggers from networking.
	/// </summary>
	private void OnDrownArrow(Vector3 begin, Vector3 end)
	{
		// Classifies an arrow by its direction relative to the local base. If the end is farther
		// from the base than the start, it counts as Push, otherwise Retreat. For example, a start
		// 10 units from the base and an end 25 units away gives Push.
		var localHero = Singleton<PlayerManager>.instance.LocalHero;
		var myBase = Singleton<EntityManager>.instance.GetBaseOrCommander(localHero);

		if (localHero == null || myBase == null)
		{
			return;
		}

		if (Vector3.Distance(myBase.Position, end) > Vector3.Distance(myBase.Position, begin))
		{
			HUDPings.instance.OnPing(PingType.Push);
		}
		else
		{
			HUDPings.instance.OnPing(PingType.Retreat);
		}
	}

	/// <summary>
	/// Registers input events.
	/// </summary>
	public void RegisterEvents(InputType type)
	{
		// Only pointer-up is subscribed, for Mouse and Touch. Calls must be paired with
		// UnregisterEvents for the same type, because each registration adds another subscription.
		switch (type)
		{
			case InputType.Mouse:
			case InputType.Touch:
				InputManager.PointerController.eventPointerUp += OnPointerUp;
				break;
			default:
				break;
		}
	}

	/// <summary>
	/// Unregisters input events.
	/// </summary>
	/// <param name="type">Type.</param>
	public void UnregisterEvents(InputType type)
	{
		switch (type)
		{
			case InputType.Mouse:
			case InputType.Touch:
				InputManager.PointerController.eventPointerUp -= OnPointerUp;
				break;
			default:
				break;
		}
	}

	private void OnPointerDown(int fingerID, Vector2 position)
	{
		DrawingStart(fingerID, position);
	}

	private void OnPointerHold(int fingerID, Vector2 position)
	{
		if (latchedFinger == fingerID)
		{
			DrawingHold(fingerID, position);
		}
	}

	private void OnPointerUp(int fingerID, Vector2 position)
	{
		// A pointer release, not a press, is what performs the ping.
		DrawingStart(fingerID, position);
	}

	/// <summary>
	/// Finger that started the current interaction; -1 means none. Hold events from other fingers
	/// are ignored.
	/// </summary>
	private int latchedFinger = -1;

	private Vector3 drawBeg;
	private Vector3 drawEnd;

	private float pingActivationTime;

	/// <summary>
	/// Drawing begin.
	/// </summary>
	private void DrawingStart(int fingerID, Vector2 position)
	{
		// Any collider hit by the GUI camera ray means the pointer is over UI. The click is then
		// ignored and catching stays on.
		if (IsCatchingTarget)
		{
			RaycastHit hit;
			Ray ray = GUIManager.instance.guiCamera.ScreenPointToRay(position);
			
			if(Physics.Raycast(ray, out hit, float.PositiveInfinity))
			{
				return;
			}
			
			// A hit entity raises the ping, stamps the cooldown and ends catching at the end of
			// this frame. A miss cancels catching at once.
			var entity = CastToPoint(position, out drawBeg);
			if (entity != null)
			{
				if (onEntityPing != null)
					onEntityPing(entity);

				ActivationTime = Time.time;
				StartCoroutine(TurnOffCatching());
			}
			else
			{
				IsCatchingTarget = false;
			}
			latchedFinger = fingerID;
		}
	}

	private IEnumerator TurnOffCatching()
	{
		yield return new WaitForEndOfFrame();
		IsCatchingTarget = false;
	}

	/// <summary>
	/// Drawing hold.
	/// </summary>
	private void DrawingHold(int fingerID, Vector2 position)
	{
		// The arrow starts at the hero's current position and points toward the draw-ray hit. Its
		// end is raised to at least the hero's height and the terrain height.
		if (IsCatchingTarget && drawBeg != Vector3.zero)
		{
			drawBeg = Singleton<PlayerManager>.instance.LocalHero.Position;

			drawEnd = CastDrawRay(position);
			
			drawEnd.y = Mathf.Max(drawEnd.y, drawBeg.y);
			drawEnd.y = Mathf.Max(drawEnd.y, HeightMap.GetHeight(drawEnd));

			arrow.position = drawBeg;
			arrow.LookAt(drawEnd);

			var range = 4.0f;

			// Length is capped at 4 units along the arrow's forward axis. A 2.5-unit drag gives a
			// z scale of 2.5, and a 10-unit drag gives 4.
			range = Mathf.Min(range, (drawEnd - drawBeg).magnitude);

			arrow.localScale = new Vector3(1.0f, 1.0f, range);
		}
	}

	/// <summary>
	/// End of drawing.
	/// </summary>
	private void DrawingEnd()
	{
		if (IsCatchingTarget && drawBeg != Vector3.zero)
		{
			// Only West and East players raise the arrow event and restart the cooldown, but
			// catching ends for every team.
			if (Singleton<PlayerManager>.instance.LocalHeroTeam == Team.West ||
				Singleton<PlayerManager>.instance.LocalHeroTeam == Team.East)
			{
				if (onDrownArrow != null)
					onDrownArrow(drawBeg, drawEnd);

				ActivationTime = Time.time;
			}

			IsCatchingTarget = false;
		}
	}

	/// <summary>
	/// Casts ray to point.
	/// </summary>
	/// <returns>The to point.</returns>
	public Entity CastToPoint(Vector3 mousePos, out Vector3 pos)
	{
		// Masks the raycast to the Default and SkillsCollider layers.
		var layer = (1 << LayerMask.NameToLayer("Default")) | (1 << LayerMask.NameToLayer("SkillsCollider"));

		var entity = default(Entity);
		// pos is zero on a miss and the hit point otherwise, even when no qualifying entity is
		// found. DrawingStart stores it in drawBeg.
		pos = Vector3.zero;
		
		RaycastHit hitInfo;

		var ray = CameraController.instance.cam.ScreenPointToRay(mousePos);

		if (Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, layer))
		{
			pos = hitInfo.point;

			var trans = hitInfo.transform;

			// Walks from the hit transform up through its parents. The first Entity of the four
			// pingable types is returned. Reaching a Terrain stops the walk with null, and
			// entities of other types let the walk continue upward.
			do
			{
				entity = trans.GetComponent<Entity>();
				if (entity)
				{
					if (entity.EntityType == EType.Hero ||
					    entity.EntityType == EType.Tower ||
					    entity.EntityType == EType.Commander ||
						entity.EntityType == EType.ConquestPoint)
						return entity;
				}

				var ground = trans.GetComponent<Terrain>();
				if (ground)
				{
					return null;
				}

				trans = trans.parent;
			} while (trans != null);
		}

		return entity;
	}

	/// <summary>
	/// Casts ray to point.
	/// </summary>
	public Vector3 CastDrawRay(Vector3 mousePos)
	{
		// Only SkillsCollider is hit. A miss returns Vector3.zero.
		var layer = (LayerMask)(1 << LayerMask.NameToLayer("SkillsCollider"));

		RaycastHit hitInfo;

		var ray = CameraController.instance.cam.ScreenPointToRay(mousePos);

		if (Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, layer))
		{
			return hitInfo.point;
		}

		return Vector3.zero;
	}

	public void OnEntityPingSend(Entity e)
	{
		var nm = NetworkManager.instance;
		// Solo mode sends nothing, but the local display handler has already run.
		if (nm.IsSoloMode) return;

		var data = new Hashtable();
		// Key 0 carries the entity id. Keys 8 and 9 carry arrow start and end, so one table can
		// hold both kinds of ping.
		data.Add((byte) 0, e.Id);

		nm.SendPingTarget(data);
	}

	public void OnDrownArrowSend(Vector3 begin, Vector3 end)
	{
		var nm = NetworkManager.instance;
		if (nm.IsSoloMode) return;

		var data = new Hashtable();
		data.Add((byte) 8, begin);
		data.Add((byte) 9, end);

		nm.SendPingTarget(data);
	}

	public void ReceivePing(Hashtable data)
	{
		if (data.Contains((byte) 0))
		{
			// Remote pings call OnEntityPing directly, not through the event, so they are not sent
			// back out.
			var entity = Singleton<EntityManager>.instance.GetEntity((int) data[(byte) 0]);
			OnEntityPing(entity);
		}

		if (data.Contains((byte) 8))
		{
			var begin = (Vector3) data[(byte) 8];
			// Key 9 is read without a check, so key 8 must always come with key 9.
			var end = (Vector3) data[(byte) 9];

			OnDrownArrow(begin, end);
		}
	}
}
