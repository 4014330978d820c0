/*
 * Item colors with None at 0, then Yellow, Red, Blue as 1 to 3.
 */
using Assets._Shop;

namespace Assets._Shop
{
    public enum ItemColor {
        None, Yellow, Red, Blue
    }
}
