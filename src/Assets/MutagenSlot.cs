/*
 * A node of a mutagen slot tree. Each slot has an id, a parent, child slots, a current and a
 * default colour, a tier, and the mutagen placed in it. The add and remove methods change the
 * children list directly, and the constructor does not add the slot to its parent. MixColors ORs
 * the colours of the filled children into flags and reduces them to one colour by primary-colour
 * rules. Setting Mutagen to null resets the slot's colour, activity, bonus list and lock from its
 * tier.
 */
using System.Collections.Generic;

namespace Assets
{
	namespace _Mutagens
	{
		public class MutagenSlot : IMutagenSlot<New.Mutagen>
		{
			private New.MutagenColor _color;
			private New.MutagenColor _defaultColor;
			private List<MutagenSlot> _children;
			private New.Mutagen _mutagen;

			public MutagenSlot(int id, MutagenSlot parent, New.MutagenColor color, New.MutagenTier tier)
			{
				Color = color;
				_defaultColor = Color;
				Tier = tier;
				
				Parent = parent;
				Id = id;
				_children = new List<MutagenSlot>();
				Locked = false;
				MatchingBonus = new List<New.Mutagen>(); //Locked should be true, but we can manually set it later, after creation
				
				// E.g. under an Advanced parent the first child constructed gets 0 and the second
				// gets 1, while children of a PeakOfEvolution parent all stay 0; only siblings
				// already added to the parent are seen.
				PositionId = 0;
				if (parent != null && parent.Tier != New.MutagenTier.PeakOfEvolution)
				{
					foreach (var item in parent.Children)
					{
						if (item != this && item.PositionId == 0)
						{
							PositionId = 1;
						}
					}
				}
			}
			
			#region IMutagenSlot properties
			public int Id { get; private set; }
			public int PositionId { get; set; }

			public List<New.Mutagen> MatchingBonus { get; set; }
			
			public MutagenSlot Parent { get; private set; }
			public bool Locked { get; set; }
			public New.MutagenTier Tier { get; private set; }
			public bool IsMutagenActive { get; set; }
			#endregion
			
			//Mixes colors of the filled child slots into one color
			public New.MutagenColor MixColors()
			{
				int colorsCount;
				var mutagenColorSlots = GetChildrenMutagenColors(out colorsCount);
				// colorsCount counts filled children, not distinct colours, so two Red children
				// give count 2 with only the Red flag set.
				switch (colorsCount)
				{
					case 1:
						return mutagenColorSlots;
					case 2:
						if ((mutagenColorSlots & New.MutagenColor.Blue) == New.MutagenColor.Blue &&
						    (mutagenColorSlots & New.MutagenColor.Red) == New.MutagenColor.Red)
						{
							return New.MutagenColor.Purple;
						}

						if ((mutagenColorSlots & New.MutagenColor.Red) == New.MutagenColor.Red &&
						    (mutagenColorSlots & New.MutagenColor.Yellow) == New.MutagenColor.Yellow)
						{
							return New.MutagenColor.Orange;
						}

						if ((mutagenColorSlots & New.MutagenColor.Blue) == New.MutagenColor.Blue &&
						    (mutagenColorSlots & New.MutagenColor.Yellow) == New.MutagenColor.Yellow)
						{
							return New.MutagenColor.Green;
						}

						// Two filled children of one colour leave a single flag, e.g. Red with Red
						// is Red, which is returned as is; any other pair gives None.
						if (SameColors(mutagenColorSlots))
						{
							return mutagenColorSlots;
						}
						return New.MutagenColor.None;
					// Three filled children give White only when all three primaries are present;
					// e.g. Red, Red and Blue give None.
					case 3:
						if ((mutagenColorSlots & New.MutagenColor.Blue) == New.MutagenColor.Blue &&
						    (mutagenColorSlots & New.MutagenColor.Red) == New.MutagenColor.Red &&
						    (mutagenColorSlots & New.MutagenColor.Yellow) == New.MutagenColor.Yellow)
						{
							return New.MutagenColor.White;
						}
						return New.MutagenColor.None;
				}
				// No filled children, or more than three, give None.
				return New.MutagenColor.None;
			}
			
			public void ResetToDefaultColor()
			{
				Color = DefaultColor;
			}
			
			//Specialized mask for power of 2
			private static bool SameColors(New.MutagenColor colors)
			{
				// n & (n - 1) clears the lowest set bit, so it is zero only when exactly one flag
				// is set, e.g. 4 & 3 = 0 but 6 & 5 = 4.
				int n = (int) colors;
				bool result = n != 0 && (n & (n - 1)) == 0;
				return result;
			}
			
			//gets the Or operator of each child's color
			public New.MutagenColor GetChildrenMutagenColors(out int colorsCount)
			{
				colorsCount = 0;
				var returnColor = New.MutagenColor.None;
				foreach (var child in Children)
				{
					// Empty child slots are skipped and not counted.
					if (child.Mutagen != null)
					{
						returnColor |= child.Mutagen.Color;
						colorsCount++;
					}
				}
				return returnColor;
			}
			
			#region IMutagenSlot functions
			
			public void AddChild(MutagenSlot childMutagenSlot)
			{
				Children.Add(childMutagenSlot);
			}
			
			public void RemoveChild(MutagenSlot childMutagenSlot)
			{
				Children.Remove(childMutagenSlot);
			}
			
			public void RemoveChildAt(int index)
			{
				Children.RemoveAt(index);
			}
			
			public void ClearChildren()
			{
				Children.Clear();
			}
			
			#endregion
			
			#region Slot functions
			
			public New.Mutagen Mutagen
			{
				get { return _mutagen; }
				set
				{
					_mutagen = value;
					// Only clearing resets the slot; assigning a mutagen leaves colour, activity,
					// bonus and lock to the caller.
					if (value == null)
					{
						ClearSlot();
					}
					
				}
			}
			
			private void ClearSlot()
			{
				Color = _defaultColor;
				IsMutagenActive = false;
				MatchingBonus = new List<New.Mutagen>();
				// An emptied Advanced or PeakOfEvolution slot becomes locked, any other tier
				// unlocked.
				switch (Tier)
				{
					case New.MutagenTier.Advanced:
					case New.MutagenTier.PeakOfEvolution:
						Locked = true;
						break;
					default:
						Locked = false;
						break;
				}
			}
			
			#endregion
			
			public bool HasParentMutagen()
			{
				if(Parent == null)
				{
					return false;
				}
				return Parent.Mutagen != null;
			}
			
			public New.MutagenColor Color
			{
				get { return _color; }
				set { _color = value; }
			}
			public List<MutagenSlot> Children
			{
				get { return _children; }
			}

			public New.MutagenColor DefaultColor
			{
				get { return _defaultColor; }
			}
		}
	}
}
