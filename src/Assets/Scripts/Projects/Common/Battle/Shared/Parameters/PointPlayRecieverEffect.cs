/*
 * Points on a receiver: Head is 0, Body 1, Feet 2, and MAX_VAL 3.
 */
namespace RPG
{
    public enum PointPlayRecieverEffect
    {
        Head,
        Body,
        Feet,
        MAX_VAL
    }
}
