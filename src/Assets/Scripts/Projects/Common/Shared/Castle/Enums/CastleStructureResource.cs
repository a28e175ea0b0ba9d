/*
 * Resource a castle structure deals in; None is 0 and the default.
 */
namespace SharedTypes
{
    public enum CastleStructureResource
    {
        None,
        Gold,
        Sphere
    }
}
