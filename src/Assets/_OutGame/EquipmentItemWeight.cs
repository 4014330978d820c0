/*
 * Weight classes from Light 0 to Hard 4 with combined steps between; None comes last at 5.
 */
namespace Assets._OutGame
{
    public enum EquipmentItemWeight
    {
        Light, LightNMedium, Medium, MediumNHard, Hard, None
    }
}
