/*
 * Turns pointer or gamepad input into an aimed skill shot. It runs while the controller's current
 * target skill uses line or curve targeting, or position targeting on a pad. Each press, hold and
 * release becomes a start and end point shown by a stretched arrow, or a list of curve points
 * shown by an animated chain. The handlers attached by RegisterEvents feed DrawingStart, which
 * latches one finger and sets drawBeg; DrawingHold then recomputes the end and raises update
 * events, and DrawingEnd clamps the result, raises the end event and clears drawBeg. UpdateMethod
 * runs every frame to decide whether drawing is active and, for joystick aiming, to refresh the
 * hold, while AutoDraw replays the pointer sequence from coroutines aimed at a found target.
 */
using Assets._Controllable.BasicEntity;
using Assets._Manager;
using QTree;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class DrawSkillCatcher : Singleton<DrawSkillCatcher>
{
	/// <summary>
	/// On begin both points are drawBeg; on update and end they are the current start and end of
	/// the line.
	/// </summary>
	public delegate void OnDrawEvent(Skill skillEffect, Vector3 drawEnd, Vector3 end);

	/// <summary>
	/// The list passed is the curvePoints list itself, which keeps growing during the draw and is
	/// re-clamped just before the end event.
	/// </summary>
	public delegate void OnDrawCurveEvent(Skill skillEffect, List<Vector3> points);

	public float maxChainLenght = 10f;

	/// <summary>
	/// Instantiated once per pointer curve draw; the copy follows endChain from beginChain.
	/// </summary>
	public ChainyAnim drawedChainPref;

	/// <summary>
	/// Set by whichever input last started or activated a draw; a pointer down sets Pointer even
	/// when a finger is already latched.
	/// </summary>
	private DrawingMethod drawingMethod;

	/// <summary>
	/// Start of the current draw; Vector3.zero means no draw has started, which DrawingHold,
	/// DrawingEnd and IsDrawingSkillStarted test.
	/// </summary>
	private Vector3 drawBeg;

	private Vector3 drawEnd;

	private bool isDrawingSkill;

	private bool isPointerHeld;

	/// <summary>
	/// Screen position of the press, reused by DrawingHold to recompute drawBeg for pointer draws.
	/// </summary>
	private Vector3 cursorBeginPos;

	/// <summary>
	/// Hidden by scaling it to 0.001 on every axis; UpdateMethod compares localScale.x with 0.001
	/// to tell whether it is shown.
	/// </summary>
	private Transform arrow;

	private ChainyAnim chain;

	private Transform beginChain;

	private Transform endChain;

	private Skill skill;

	private bool isCurveMode;

	/// <summary>
	/// Starts with drawBeg; later points are at most ExplosionRange apart, and the checks in
	/// DrawingHold cap the count at AdditionalBullets + 1.
	/// </summary>
	private List<Vector3> curvePoints;

	/// <summary>
	/// Last stick direction seen while held, used whenever the stick reads zero.
	/// </summary>
	private Vector2 nonZeroJoystickDirection;

	/// <summary>
	/// Finger that owns the draw, or -1 for none; joystick draws also store -1, so they never block
	/// a pointer press.
	/// </summary>
	private int latchedFinger = -1;

	public event OnDrawEvent onDrawBegin;

	public event OnDrawEvent onDrawEnd;

	public event OnDrawEvent onDrawUpdate;

	public event OnDrawCurveEvent onDrawCurveUpdate;

	public event OnDrawCurveEvent onDrawCurveEnd;

	/// <summary>
	/// Touch and Mouse share the pointer handlers; on Pad both skill activation and consumable use
	/// go to the same handler.
	/// </summary>
	public void RegisterEvents(InputType type)
	{
		switch (type)
		{
		case InputType.Touch:
		case InputType.Mouse:
			InputManager.PointerController.eventPointerUp += OnPointerUp;
			InputManager.PointerController.eventPointerDown += OnPointerDown;
			InputManager.PointerController.eventPointerHold += OnPointerHold;
			break;
		case InputType.Pad:
			InputManager.Controller.Joystick.eventJoystickHold += OnJoystickHold;
			InputManager.Controller.onSkillActivate += OnJoystickActivateSkill;
			InputManager.Controller.onConsumableUse += OnJoystickActivateSkill;
			InputManager.Controller.onSkillCast += OnJoystickCastSkill;
			break;
		}
	}

	public void UnregisterEvents(InputType type)
	{
		switch (type)
		{
		case InputType.Touch:
		case InputType.Mouse:
			if (InputManager.PointerController)
			{
				InputManager.PointerController.eventPointerUp -= OnPointerUp;
				InputManager.PointerController.eventPointerDown -= OnPointerDown;
				InputManager.PointerController.eventPointerHold -= OnPointerHold;
			}
			break;
		case InputType.Pad:
			if (InputManager.Controller != null)
			{
				InputManager.Controller.Joystick.eventJoystickHold -= OnJoystickHold;
				InputManager.Controller.onSkillActivate -= OnJoystickActivateSkill;
				InputManager.Controller.onConsumableUse -= OnJoystickActivateSkill;
				InputManager.Controller.onSkillCast -= OnJoystickCastSkill;
			}
			break;
		}
	}

	/// <summary>
	/// Only a press made while no finger is latched starts a draw; later fingers are ignored until
	/// DrawingEnd or Reset clears the latch.
	/// </summary>
	private void OnPointerDown(int fingerID, Vector2 position)
	{
		drawingMethod = DrawingMethod.Pointer;
		if (latchedFinger == -1)
		{
			DrawingStart(fingerID, position);
		}
	}

	/// <summary>
	/// Holds and releases from fingers other than the latched one are ignored.
	/// </summary>
	private void OnPointerHold(int fingerID, Vector2 position)
	{
		if (latchedFinger == fingerID)
		{
			isPointerHeld = true;
			DrawingHold(fingerID, position);
		}
	}

	private void OnPointerUp(int fingerID, Vector2 position)
	{
		if (latchedFinger == fingerID)
		{
			isPointerHeld = false;
			DrawingEnd();
		}
	}

	private void OnJoystickHold()
	{
		nonZeroJoystickDirection = InputManager.Controller.Joystick.TargetDirection;
	}

	private void OnJoystickActivateSkill(int index)
	{
		// Refreshes isDrawingSkill and skill from the controller before the type check below reads
		// them.
		UpdateMethod();
		drawingMethod = DrawingMethod.Joystick;
		// Line and area types start at the hero and are previewed at once; other types wait for
		// the cast.
		if (isDrawingSkill && (skill.Type == SkillType.LineShot || skill.Type == SkillType.LineShotCutTarget || skill.Type == SkillType.FrontShot || skill.Type == SkillType.AreaTarget))
		{
			DrawingStart(-1, Vector2.zero);
			DrawingHold(-1, Vector2.zero);
		}
	}

	private void OnJoystickCastSkill()
	{
		// Line and area types finish the draw begun at activation, Drawed skills are drawn by
		// AutoDraw, and any other type is started, held and ended in one call.
		if (isDrawingSkill)
		{
			if ((skill.Type == SkillType.LineShot || skill.Type == SkillType.LineShotCutTarget || skill.Type == SkillType.FrontShot || skill.Type == SkillType.AreaTarget) ? true : false)
			{
				DrawingEnd();
			}
			else if (skill.Type == SkillType.Drawed)
			{
				Singleton<DrawSkillCatcher>.instance.AutoDraw();
			}
			else
			{
				DrawingStart(-1, Vector2.zero);
				DrawingHold(-1, Vector2.zero);
				DrawingEnd();
			}
		}
	}

	private void DrawingStart(int fingerID, Vector2 position)
	{
		if (isDrawingSkill)
		{
			RaycastHit hitInfo;
			Ray ray = PersistentSingleton<GUIManager>.instance.guiCamera.ScreenPointToRay(position);
			// A press whose ray from the GUI camera hits any collider does nothing, so no draw
			// starts and no finger is latched.
			bool flag = Physics.Raycast(ray, out hitInfo, float.PositiveInfinity);
			if (flag)
			{
				return;
			}
			// Other types begin at the ground point under the pointer, lifted to hero height, or
			// with the joystick at the attack target; with no target the method returns without
			// latching.
			if (skill.Type != SkillType.LineShot && skill.Type != SkillType.LineShotCutTarget && skill.Type != SkillType.FrontShot && skill.Type != SkillType.AreaTarget)
			{
				if (drawingMethod == DrawingMethod.Pointer)
				{
					drawBeg = CastDrawRay(position);
					Vector3 position2 = Singleton<PlayerManager>.instance.LocalHero.Position;
					drawBeg.y = position2.y;
				}
				else if (drawingMethod == DrawingMethod.Joystick)
				{
					if (Singleton<PlayerManager>.instance.LocalHero.AttackTarget == null)
					{
						return;
					}
					drawBeg = Singleton<PlayerManager>.instance.LocalHero.AttackTarget.Position;
				}
			}
			else
			{
				// Line and area types always begin at the hero.
				drawBeg = Singleton<PlayerManager>.instance.LocalHero.Position;
			}
			if (this.onDrawBegin != null)
			{
				this.onDrawBegin(InputManager.Controller.CurrentTargetSkill, drawBeg, drawBeg);
			}
			if (!isCurveMode)
			{
				// The arrow stays hidden until DrawingHold gives it a length.
				arrow.localScale = new Vector3(0.001f, 0.001f, 0.001f);
				arrow.position = drawBeg;
			}
			else
			{
				if (drawingMethod == DrawingMethod.Pointer)
				{
					// Only pointer curves get a chain; joystick curves keep just the point list.
					beginChain = new GameObject("Begin chain").transform;
					endChain = new GameObject("End chain").transform;
					endChain.position = (beginChain.position = drawBeg);
					chain = (ChainyAnim)Object.Instantiate(drawedChainPref);
					chain.SetTheFollowTarget(endChain, beginChain);
				}
				curvePoints = new List<Vector3>();
				curvePoints.Add(drawBeg);
			}
			cursorBeginPos = position;
			latchedFinger = fingerID;
		}
		else if (beginChain != null)
		{
			// When no skill is being drawn, chain objects left from an earlier draw are removed.
			Object.Destroy(chain.gameObject);
			Object.Destroy(endChain.gameObject);
			Object.Destroy(beginChain.gameObject);
		}
	}

	/// <summary>
	/// drawBeg is recomputed on every call, so a start tied to the hero or the attack target
	/// follows it as it moves.
	/// </summary>
	private void DrawingHold(int fingerID, Vector2 position)
	{
		// Nothing updates until DrawingStart has set drawBeg; any chain is removed.
		if (!isDrawingSkill || !(drawBeg != Vector3.zero))
		{
			if (isCurveMode && chain != null)
			{
				Object.Destroy(chain.gameObject);
				Object.Destroy(endChain.gameObject);
				Object.Destroy(beginChain.gameObject);
			}
			return;
		}
		Vector2 targetDirection = InputManager.Controller.Joystick.TargetDirection;
		if (targetDirection == Vector2.zero)
		{
			targetDirection = nonZeroJoystickDirection;
		}
		if (skill.Type != SkillType.LineShot && skill.Type != SkillType.LineShotCutTarget && skill.Type != SkillType.FrontShot && skill.Type != SkillType.AreaTarget)
		{
			if (drawingMethod == DrawingMethod.Pointer)
			{
				drawBeg = CastDrawRay(cursorBeginPos);
				drawBeg.y = Singleton<PlayerManager>.instance.LocalHero.Position.y;
			}
			else if (drawingMethod == DrawingMethod.Joystick)
			{
				if (Singleton<PlayerManager>.instance.LocalHero.AttackTarget == null)
				{
					return;
				}
				drawBeg = Singleton<PlayerManager>.instance.LocalHero.AttackTarget.Position;
			}
		}
		else
		{
			drawBeg = Singleton<PlayerManager>.instance.LocalHero.Position;
		}
		// Stays zero except in the joystick path for other types, where it spans the whole
		// joystick curve: with 4 bullets and ExplosionRange 2 it points 8 units ahead of the
		// attack target.
		Vector3 vector = Vector3.zero;
		if (drawingMethod == DrawingMethod.Pointer || (drawingMethod == DrawingMethod.Joystick && (skill.Type == SkillType.LineShot || skill.Type == SkillType.FrontShot || skill.Type == SkillType.LineShotCutTarget || skill.Type == SkillType.Wall || skill.Type == SkillType.AreaTarget)))
		{
			if (drawingMethod == DrawingMethod.Pointer)
			{
				drawEnd = CastDrawRay(position);
			}
			else if (drawingMethod == DrawingMethod.Joystick)
			{
				if (skill.Type == SkillType.AreaTarget)
				{
					// AreaTarget puts the end along the stick direction, scaled by Range and by
					// the direction's length.
					drawEnd = drawBeg + new Vector3(targetDirection.x, 0f, targetDirection.y) * skill.Range;
				}
				else
				{
					Quaternion quaternion;
					if (targetDirection.magnitude < float.Epsilon)
					{
						quaternion = Singleton<PlayerManager>.instance.LocalHero.Rotation;
					}
					else
					{
						Quaternion quaternion2 = Quaternion.LookRotation(new Vector3(targetDirection.x, 0f, targetDirection.y));
						quaternion = quaternion2;
					}
					// Only the yaw is kept, so the joystick line lies flat and is a fixed 5 units
					// long.
					Vector3 eulerAngles = quaternion.eulerAngles;
					eulerAngles.z = 0f;
					eulerAngles.x = 0f;
					quaternion = Quaternion.Euler(eulerAngles);
					drawEnd = drawBeg + quaternion * Vector3.forward * 5f;
				}
			}
			drawEnd.y = drawBeg.y;
			// The end is lifted so it never sits below the terrain height at that spot.
			drawEnd.y = Mathf.Max(drawEnd.y, HeightMap.GetHeight(drawEnd));
		}
		else
		{
			vector = Singleton<PlayerManager>.instance.LocalHero.AttackTarget.Trans.forward * ((float)skill.AdditionalBullets * skill.ExplosionRange);
			drawEnd = drawBeg + vector;
			drawEnd.y = drawBeg.y;
		}
		if (!isCurveMode)
		{
			if (this.onDrawUpdate != null)
			{
				this.onDrawUpdate(InputManager.Controller.CurrentTargetSkill, drawBeg, drawEnd);
			}
			drawEnd.y = drawBeg.y;
			float z;
			// Wall arrows are capped at SecondaryRange and other non-line types at ExplosionRange.
			// Line types are capped at Range and drawEnd is pulled back too: Range 8 and a 10 unit
			// drag give z 8 and an end 8 units along the drag.
			if (skill.Type == SkillType.Wall)
			{
				z = Mathf.Min(skill.SecondaryRange, (drawEnd - drawBeg).magnitude);
			}
			else if (skill.Type != SkillType.LineShot && skill.Type != SkillType.LineShotCutTarget && skill.Type != SkillType.FrontShot && skill.Type != SkillType.AreaTarget)
			{
				z = Mathf.Min(skill.ExplosionRange, (drawEnd - drawBeg).magnitude);
			}
			else
			{
				z = (drawEnd - drawBeg).magnitude;
				if (z > skill.Range)
				{
					z = skill.Range;
					drawEnd = drawBeg + (drawEnd - drawBeg).normalized * z;
				}
			}
			drawEnd.y = Mathf.Max(drawBeg.y, HeightMap.GetHeight(drawEnd));
			// With StartsFromEndOfRange the arrow sits at drawEnd and points back at the start.
			if (!skill.StartsFromEndOfRange)
			{
				arrow.position = drawBeg;
				arrow.LookAt(drawEnd);
			}
			else
			{
				arrow.position = drawEnd;
				arrow.LookAt(drawBeg);
			}
			// Because of this z scale, the arrow's length in world units equals z.
			arrow.localScale = new Vector3(1f, 1f, z);
		}
		else if (drawingMethod == DrawingMethod.Pointer)
		{
			// A pointer curve stops taking points once it holds AdditionalBullets + 1 of them.
			if (curvePoints.Count > skill.AdditionalBullets || chain == null)
			{
				return;
			}
			Vector3 vector2 = drawEnd - curvePoints[curvePoints.Count - 1];
			float magnitude = vector2.magnitude;
			// With ExplosionRange 2, a pointer 3.5 units from the last point adds a point 2 units
			// toward it; at 1.5 units only the chain end moves.
			if (magnitude > skill.ExplosionRange)
			{
				Vector3 normalized = vector2.normalized;
				drawEnd = curvePoints[curvePoints.Count - 1] + normalized * skill.ExplosionRange;
			}
			endChain.LookAt(drawEnd);
			endChain.position = drawEnd;
			if (magnitude >= skill.ExplosionRange)
			{
				curvePoints.Add(drawEnd);
				if (this.onDrawCurveUpdate != null)
				{
					this.onDrawCurveUpdate(InputManager.Controller.CurrentTargetSkill, curvePoints);
				}
			}
		}
		else if (drawingMethod == DrawingMethod.Joystick)
		{
			// Each pass resets drawEnd to the full target, so each pass adds at most one point,
			// one ExplosionRange step further toward it, until the cap is reached.
			for (int i = 0; i < skill.AdditionalBullets; i++)
			{
				drawEnd = drawBeg + vector;
				if (curvePoints.Count > skill.AdditionalBullets)
				{
					break;
				}
				Vector3 vector3 = drawEnd - curvePoints[curvePoints.Count - 1];
				float magnitude2 = vector3.magnitude;
				if (magnitude2 > skill.ExplosionRange)
				{
					Vector3 normalized2 = vector3.normalized;
					drawEnd = curvePoints[curvePoints.Count - 1] + normalized2 * skill.ExplosionRange;
				}
				if (magnitude2 >= skill.ExplosionRange)
				{
					curvePoints.Add(drawEnd);
					if (this.onDrawCurveUpdate != null)
					{
						this.onDrawCurveUpdate(InputManager.Controller.CurrentTargetSkill, curvePoints);
					}
				}
			}
		}
	}

	private void DrawingEnd()
	{
		// Runs only for a started draw; releases with no started draw just drop the latch and any
		// chain below.
		if (isDrawingSkill && drawBeg != Vector3.zero)
		{
			Skill currentTargetSkill = InputManager.Controller.CurrentTargetSkill;
			if (isCurveMode)
			{
				if (drawingMethod == DrawingMethod.Pointer)
				{
					Object.Destroy(chain.gameObject);
					Object.Destroy(endChain.gameObject);
					Object.Destroy(beginChain.gameObject);
				}
				if (this.onDrawCurveEnd != null)
				{
					// Each segment is clamped again to ExplosionRange before the curve is handed
					// to listeners.
					for (int i = 1; i < curvePoints.Count; i++)
					{
						Vector3 vector = curvePoints[i] - curvePoints[i - 1];
						if (vector.sqrMagnitude > currentTargetSkill.ExplosionRange * currentTargetSkill.ExplosionRange)
						{
							curvePoints[i] = curvePoints[i - 1] + vector.normalized * currentTargetSkill.ExplosionRange;
						}
					}
					this.onDrawCurveEnd(currentTargetSkill, curvePoints);
				}
			}
			else if (this.onDrawEnd != null)
			{
				// Wall ends exactly SecondaryRange out, LineShotCutTarget and AreaTarget at most
				// Range out, and the rest exactly Range out along the drag; a zero-length drag
				// normalizes to zero, so the end equals the start.
				if (skill.Type == SkillType.Wall)
				{
					drawEnd = drawBeg + (drawEnd - drawBeg).normalized * skill.SecondaryRange;
				}
				else if (skill.Type == SkillType.LineShotCutTarget || skill.Type == SkillType.AreaTarget)
				{
					Vector3 vector2 = drawEnd - drawBeg;
					float num = Mathf.Min(skill.Range, vector2.magnitude);
					drawEnd = drawBeg + vector2.normalized * num;
				}
				else
				{
					drawEnd = drawBeg + (drawEnd - drawBeg).normalized * skill.Range;
				}
				this.onDrawEnd(currentTargetSkill, drawBeg, drawEnd);
			}
			// Clearing drawBeg marks the draw as finished for later holds and for
			// IsDrawingSkillStarted.
			drawBeg = Vector3.zero;
			arrow.localScale = new Vector3(0.001f, 0.001f, 0.001f);
		}
		// The latch is released even when the draw was cancelled or blocked while the finger was
		// down, so the next press can start a draw.
		latchedFinger = -1;
		if (chain != null)
		{
			Object.Destroy(chain.gameObject);
			Object.Destroy(endChain.gameObject);
			Object.Destroy(beginChain.gameObject);
		}
	}

	/// <summary>
	/// Drops the latch and any chain and clears the target skill; the UpdateMethod call then finds
	/// no skill and hides the arrow.
	/// </summary>
	public void Reset()
	{
		latchedFinger = -1;
		if (beginChain != null)
		{
			Object.Destroy(chain.gameObject);
			Object.Destroy(endChain.gameObject);
			Object.Destroy(beginChain.gameObject);
		}
		InputManager.Controller.CurrentTargetSkill = null;
		UpdateMethod();
	}

	/// <summary>
	/// Loads the arrow from Resources, parents it under the GUI manager and hides it; other methods
	/// use arrow without checking it.
	/// </summary>
	private void Start()
	{
		arrow = ((GameObject)Object.Instantiate(Resources.Load("DrawingArrow"))).transform;
		arrow.parent = PersistentSingleton<GUIManager>.instance.transform;
		arrow.localScale = new Vector3(0.001f, 0.001f, 0.001f);
	}

	private void Update()
	{
		UpdateMethod();
	}

	/// <summary>
	/// Drawing is off while there is no game layout, the bug report screen is visible or clicks are
	/// blocked; then the arrow is hidden and both points are reset.
	/// </summary>
	public void UpdateMethod()
	{
		isDrawingSkill = false;
		if (PersistentSingleton<GUIManager>.instance.GameLayout == null || _GUI._Daikon.Screen.UIReportBugScreen.instance.IsVisible || ClickableObject.BlockAllClicks)
		{
			if (arrow.localScale.x != 0.001f)
			{
				arrow.localScale = new Vector3(0.001f, 0.001f, 0.001f);
				drawEnd = (drawBeg = Vector3.zero);
			}
			return;
		}
		isDrawingSkill = InputManager.Controller.CurrentTargetSkill != null;
		if (isDrawingSkill)
		{
			skill = InputManager.Controller.CurrentTargetSkill;
			// Line and curve skills always draw, but position skills draw only with a pad.
			isDrawingSkill = skill.TargetingType == Skill.TargetType.Line || skill.TargetingType == Skill.TargetType.Curve || (InputManager.InputType == InputType.Pad && skill.TargetingType == Skill.TargetType.Pos);
			if (skill.TargetingType == Skill.TargetType.Curve)
			{
				isCurveMode = true;
			}
			else
			{
				isCurveMode = false;
			}
			// The stick raises no hold events through this class, so joystick draws are refreshed
			// every frame here.
			if (drawingMethod == DrawingMethod.Joystick)
			{
				DrawingHold(-1, Vector2.zero);
			}
		}
		if (!isDrawingSkill && arrow.localScale.x != 0.001f)
		{
			arrow.localScale = new Vector3(0.001f, 0.001f, 0.001f);
			drawEnd = (drawBeg = Vector3.zero);
		}
	}

	/// <summary>
	/// Line mode hits the SkillsCollider layer and curve mode the Ground layer. Curve hits are
	/// pulled in to Range minus the hero radius: Range 10 and radius 1 move a point 12 units away
	/// to 9. forceCast bypasses the click block. A miss returns Vector3.zero, which callers treat
	/// as no start.
	/// </summary>
	public Vector3 CastDrawRay(Vector3 mousePos, bool forceCast = false)
	{
		if (ClickableObject.BlockAllClicks && !forceCast)
		{
			return Vector3.zero;
		}
		LayerMask mask = 1 << LayerMask.NameToLayer((!isCurveMode) ? "SkillsCollider" : "Ground");
		RaycastHit hitInfo;
		Ray ray = Singleton<CameraController>.instance.cam.ScreenPointToRay(mousePos);
		try
		{
			if (Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, mask))
			{
				if (isCurveMode)
				{
					Vector3 point = hitInfo.point;
					Vector3 vector = point - Singleton<PlayerManager>.instance.LocalHero.Position;
					float num = skill.Range - Singleton<PlayerManager>.instance.LocalHero.Radius;
					if (vector.sqrMagnitude > num * num)
					{
						point = Singleton<PlayerManager>.instance.LocalHero.Position + vector.normalized * num;
					}
					return point;
				}
				return hitInfo.point;
			}
		}
		catch (System.Exception ex)
		{
			Debug.LogError("CastDrawRay error: " + ex);
		}
		// If a curve is under way and the ground was missed, the ray is re-aimed at points
		// stepping from the SkillsCollider hit toward the hero in tenths until one reaches the
		// ground.
		if (isCurveMode && curvePoints != null && curvePoints.Count > 0)
		{
			LayerMask layerMask = 1 << LayerMask.NameToLayer("SkillsCollider");
			if (Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, layerMask))
			{
				Vector3 point2 = hitInfo.point;
				for (float num2 = 0f; num2 <= 1f; num2 += 0.1f)
				{
					Vector3 point3 = point2 * (1f - num2) + Singleton<PlayerManager>.instance.LocalHero.Position * num2;
					ray = new Ray(Singleton<CameraController>.instance.trans.position, point3 - Singleton<CameraController>.instance.trans.position);
					if (Physics.Raycast(ray, out hitInfo, float.PositiveInfinity, mask))
					{
						Vector3 point4 = hitInfo.point;
						Vector3 vector2 = point4 - Singleton<PlayerManager>.instance.LocalHero.Position;
						float num3 = skill.Range - Singleton<PlayerManager>.instance.LocalHero.Radius;
						if (vector2.sqrMagnitude > num3 * num3)
						{
							point4 = Singleton<PlayerManager>.instance.LocalHero.Position + vector2.normalized * num3;
						}
						return point4;
					}
				}
			}
		}
		return Vector3.zero;
	}

	/// <summary>
	/// The coroutine is picked from the current target skill's targeting type.
	/// </summary>
	public void AutoDraw()
	{
		if (IsDrawingSkill)
		{
			if (InputManager.Controller.CurrentTargetSkill.TargetingType == Skill.TargetType.Curve)
			{
				StartCoroutine(AutoDrawCurve());
			}
			else
			{
				StartCoroutine(AutoDrawLine());
			}
		}
	}

	/// <summary>
	/// Plays finger 10 through the pointer handlers. With a victim in range it presses 1.1
	/// ExplosionRange short of the victim on the hero's side, holds on the victim the next frame
	/// and continues in the victim's heading, or its move direction when the move target is more
	/// than 1 unit away. With no victim in range it starts at the hero and uses the hero's move
	/// direction or facing. It holds once per frame for each bullet, then releases.
	/// </summary>
	protected IEnumerator AutoDrawCurve()
	{
		IHeroControllable hero = Singleton<PlayerManager>.instance.LocalHero;
		Skill skill = InputManager.Controller.CurrentTargetSkill;
		IEntityControllable victim = SearchForVictim(hero, skill);
		Vector3 lastTargetPos;
		Vector3 direction;
		if (victim != null && hero.HasInRange(victim, skill.Range))
		{
			direction = victim.Trans.forward;
			if (victim.IsMover)
			{
				IMoverControllable mover = (IMoverControllable)victim;
				if (mover.MoveTargetPosition != Vector3.zero && (mover.MoveTargetPosition - mover.Position).sqrMagnitude > 1f)
				{
					direction = mover.MoveTargetPosition - mover.Position;
				}
			}
			direction.Normalize();
			lastTargetPos = victim.Position + (hero.Position - victim.Position).normalized * skill.ExplosionRange * 1.1f;
			OnPointerDown(10, Vector3ToScreen2D(lastTargetPos));
			yield return new WaitForEndOfFrame();
			lastTargetPos = victim.Position;
			OnPointerHold(10, Vector3ToScreen2D(lastTargetPos));
		}
		else
		{
			direction = hero.Trans.forward;
			if (hero.MoveTargetPosition != Vector3.zero && (hero.MoveTargetPosition - hero.Position).sqrMagnitude > 1f)
			{
				direction = hero.MoveTargetPosition - hero.Position;
			}
			else
			{
				direction = hero.Trans.forward;
			}
			lastTargetPos = hero.Position;
			OnPointerDown(10, Vector3ToScreen2D(lastTargetPos));
		}
		for (int i = 0; i < skill.AdditionalBullets; i++)
		{
			lastTargetPos += direction * skill.ExplosionRange;
			OnPointerHold(10, Vector3ToScreen2D(lastTargetPos));
			yield return new WaitForEndOfFrame();
		}
		OnPointerUp(10, Vector3ToScreen2D(lastTargetPos));
	}

	/// <summary>
	/// Aims at a victim in range, else Range along the hero's move direction, else Range ahead; it
	/// presses, holds on the next frame and releases 0.2 seconds later.
	/// </summary>
	protected IEnumerator AutoDrawLine()
	{
		IHeroControllable hero = Singleton<PlayerManager>.instance.LocalHero;
		Skill skill = InputManager.Controller.CurrentTargetSkill;
		IEntityControllable victim = SearchForVictim(hero, skill);
		Vector3 vector = hero.Trans.forward * skill.Range + hero.Position;
		if (victim != null && hero.HasInRange(victim, skill.Range))
		{
			vector = victim.Position;
		}
		else if (hero.MoveTargetPosition != Vector3.zero && (hero.MoveTargetPosition - hero.Position).sqrMagnitude > 1f)
		{
			vector = (hero.MoveTargetPosition - hero.Position).normalized * skill.Range + hero.Position;
		}
		OnPointerDown(10, Vector3ToScreen2D(vector));
		yield return new WaitForEndOfFrame();
		OnPointerHold(10, Vector3ToScreen2D(vector));
		yield return new WaitForSeconds(0.2f);
		OnPointerUp(10, Vector3ToScreen2D(vector));
	}

	/// <summary>
	/// Tries the attack target, then the selected entity, then the first targetable, visible entity
	/// of another team found within Range; only that last fallback is filtered, and the result may
	/// be null.
	/// </summary>
	private IEntityControllable SearchForVictim(IHeroControllable hero, Skill skill)
	{
		IEntityControllable entityControllable = hero.AttackTarget;
		if (entityControllable == null)
		{
			entityControllable = Singleton<SelectionManager>.instance.SelectedEntity;
		}
		if (entityControllable == null)
		{
			List<Entity> list = QuadTreeFinder.FindCircle(hero.QuadTreePosition, skill.Range);
			foreach (Entity item in list)
			{
				if (item.IsTargetable && item.EntityTeam != hero.EntityTeam && item.MainRenderer.isVisible)
				{
					entityControllable = item;
					break;
				}
			}
		}
		return entityControllable;
	}

	private Vector2 Vector3ToScreen2D(Vector3 pos)
	{
		// Depth is dropped so the result can be passed to the pointer handlers as a screen
		// position.
		Vector3 vector = Singleton<CameraController>.instance.cam.WorldToScreenPoint(pos);
		return new Vector2(vector.x, vector.y);
	}

	public bool IsDrawingSkill => isDrawingSkill;

	/// <summary>
	/// True from DrawingStart until DrawingEnd clears drawBeg.
	/// </summary>
	public bool IsDrawingSkillStarted => isDrawingSkill && drawBeg != Vector3.zero;

	public bool IsDrawingCurveSkillStarted => IsDrawingSkillStarted && isCurveMode;

	public bool IsCurveMode => isCurveMode;

	public bool IsPointerHeld => isPointerHeld;

	public DrawingMethod DrawingMethod => drawingMethod;

	/// <summary>
	/// Draws a green sphere in the editor at the point CastDrawRay returns for the mouse.
	/// </summary>
	public void OnDrawGizmosSelected()
	{
		if (Singleton<DrawSkillCatcher>.instance != null)
		{
			Vector3 vector = CastDrawRay(Input.mousePosition);
			Gizmos.color = Color.green;
			Gizmos.DrawSphere(vector, 0.5f);
		}
	}
}
