/*
 * Turns terrain clicks into commands for the local hero. Start attaches a ClickableObject and
 * routes its single click to the static onClick; the double click does nothing. onClick first
 * checks that the hero and HUD are ready and raises onTerrainClick. It jitters the point while the
 * hero is confused. It then spends the click on a pending position-targeted skill or item if there
 * is one, and otherwise issues a move order, unless input is held, locked or multi-touch.
 */
using System;
using Assets._Controllable.BasicEntity;
using Assets._Controller;
using Assets._Controller.Dispatcher;
using Assets._Manager;
using UnityEngine;

namespace Assets.terrain
{
	public class TerrainMap : MonoBehaviour
	{
		public static event Action<Vector3> onTerrainClick;

		private ClickableObject clickable;

		private void Start()
		{
			clickable = (ClickableObject) gameObject.AddComponent(typeof(ClickableObject));
			clickable.onClick = onClick;
			clickable.onDoubleClick = onDoubleClick;
		}

		public static void onClick(Vector3 pos)
		{
			// When any of these checks fails, the click is dropped before onTerrainClick is
			// raised.
			if (PlayerManager.InputDispatcher == null
				|| PlayerManager.instance.LocalHero == null
				|| !PlayerManager.instance.LocalHero.Inited
				|| PlayerManager.instance.LocalHero.State == EntityState.Dead
				|| PersistentSingleton<GUIManager>.instance.GameLayout == null)
			{
				return;
			}

			if (onTerrainClick != null)
			{
				onTerrainClick(pos);
			}

			if (PlayerManager.instance.LocalHero.IsConfused)
			{
				// The height is kept, so only x and z shift, by up to 10 units within the sphere's
				// projection.
				float y = pos.y;
				pos = UnityEngine.Random.insideUnitSphere * 10f + pos;
				pos.y = y;
			}

			// Set when a pending position skill or item uses this click, so that the click does
			// not also become a move order.
			bool flag = false;

			if (InputManager.Controller.CurrentTargetSkill != null && InputManager.Controller.CurrentTargetSkill.TargetingType == Skill.TargetType.Pos)
			{
				flag = true;

				// An item slot waiting for a target takes priority over the skill itself. The item
				// is used at the position, and then both the slot and the pending skill are
				// cleared.
				if (InputManager.Controller.SlotWithSkillItem != null && InputManager.Controller.SlotWithSkillItem.Item != null)
				{
					SkillParams skillParams2 = PlayerManager.InputDispatcher.EmptySkillParams;
					skillParams2.targetPosition = pos;
					PersistentSingleton<GUIManager>.instance.GameLayout.HudConsumables.ActivateButtonsWithItem(InputManager.Controller.SlotWithSkillItem, InputManager.Controller.SlotWithSkillItem.ItemId);
					PlayerManager.InputDispatcher.UseItem(InputManager.Controller.SlotWithSkillItem.ItemId, InputManager.Controller.SlotWithSkillItem.Id, skillParams2);
					InputManager.Controller.SlotWithSkillItem = null;
					InputManager.Controller.CurrentTargetSkill = null;
				}
				else
				{
					PlayerManager.InputDispatcher.UsePositionSkill(InputManager.Controller.CurrentTargetSkill, pos);
					InputManager.Controller.CurrentTargetSkill = null;
				}
			}

			// This check also runs after a skill was cast. Holding, a lock or more than one touch
			// blocks only the move order.
			if (InputManager.PointerController.IsHolding
				|| InputManager.Controller.IsLocked
				|| UnityEngine.Input.touchCount > 1)
			{
				return;
			}

			if (!flag && !PingTargetManager.instance.IsCatchingTarget && !DrawSkillCatcher.instance.IsDrawingSkill)
			{
				// The point is snapped to the terrain height before both the marker and the move
				// order use it.
				pos.y = HeightMap.GetHeight(pos);
				MovePointer.instance.SetTarget(pos);
				PlayerManager.InputDispatcher.MoveToPositionOnMap(pos);
				SelectionManager.instance.Select(PlayerManager.instance.LocalHero.AttackTarget, true);
				PlayerManager.instance.LocalHero.Audio.PlayCommand();
			}
		}

		private void onDoubleClick(Vector3 pos)
		{
		}
	}
}
