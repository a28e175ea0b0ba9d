/*
 * Byte-sized resurrection results starting at RES_OK 1, so 0 matches no member.
 */
namespace Protocol
{
    public enum ResurrectCreaturesFitCurrentLeadership : byte
    {
        RES_OK = 1,
        RES_INSUFFICIENT_FUNDS,
        RES_UNSPECIFIED_ERROR
    }
}
