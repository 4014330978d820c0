/*
 * Holds one inventory page's items and answers whether a rectangle fits on it. HasSpaceFor builds
 * a grid of occupied cells, sized from EquipmentMenu's slot counts, then tries every top-left
 * position. The grid is rebuilt on each call, so it always matches the current Items.
 */
using System.Collections.Generic;
using Assets._OutGame;

namespace Galmetec.ServerEngine.Client.Model
{
    /// <summary>
    /// One page of the user's inventory grid and the items placed on it.
    /// </summary>
    public class EquipmentPage
    {
        /// <summary>
        /// The grid of a page, as EquipmentMenu lays it out.
        /// </summary>
        public static int Columns { get { return (int)EquipmentMenu.InventorySlotsHorizontal; } }
        /// <summary>
        /// Both values are read from EquipmentMenu on every access.
        /// </summary>
        public static int Rows { get { return (int)EquipmentMenu.InventorySlotsVertical; } }

        public EquipmentPage(int pageNo)
        {
            PageNo = pageNo;
            Items = new List<Item>();
        }

        public int PageNo { get; private set; }

        public List<Item> Items { get; private set; }

        public void AddItem(Item item)
        {
            // Duplicates are judged by Item's equality, which is reference equality unless Item
            // overrides Equals.
            if (!Items.Contains(item))
            {
                Items.Add(item);
            }
        }

        /// <summary>
        /// True when a width by height item fits somewhere on the page without covering another.
        /// </summary>
        public bool HasSpaceFor(int width, int height)
        {
            bool[,] taken = new bool[Columns, Rows];
            foreach (Item item in Items)
            {
                // A size below 1 still takes the item's own cell. Cells past the right or bottom
                // edge are clipped, and negative positions are skipped just below.
                for (int x = item.PosX; x < item.PosX + System.Math.Max(1, item.SizeX) && x < Columns; x++)
                {
                    for (int y = item.PosY; y < item.PosY + System.Math.Max(1, item.SizeY) && y < Rows; y++)
                    {
                        if (x >= 0 && y >= 0)
                        {
                            taken[x, y] = true;
                        }
                    }
                }
            }

            // Tries columns from left to right, and each column from top to bottom, stopping at
            // the first fit. With 10 columns and width 3, left runs from 0 to 7. A rectangle
            // larger than the page never enters the loop and gives false. A zero width or height
            // passes IsFree at once and gives true.
            for (int left = 0; left + width <= Columns; left++)
            {
                for (int top = 0; top + height <= Rows; top++)
                {
                    if (IsFree(taken, left, top, width, height))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The callers keep the rectangle inside the grid; any cell outside it would throw
        /// IndexOutOfRangeException.
        /// </summary>
        private static bool IsFree(bool[,] taken, int left, int top, int width, int height)
        {
            for (int x = left; x < left + width; x++)
            {
                for (int y = top; y < top + height; y++)
                {
                    if (taken[x, y])
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
