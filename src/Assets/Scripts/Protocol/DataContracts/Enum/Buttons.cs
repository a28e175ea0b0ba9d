/*
 * Message box answers stored as int: BUTTON_YES is 0 and NUTTON_NO is 1.
 */
namespace Protocol
{
    public enum Buttons : int
    {
        BUTTON_YES,
        NUTTON_NO,  
    }
}
