/*
 * Item kinds; None comes first, so an unset item type reads None.
 */
namespace Project.Data
{
    public enum ItemType
    {
        None,
        Shotgun,
        Ammo,
        Food,
        GeneratorTool,
        UVDetector
    }
}
