/*
 * Holds one shared IMicrosoftUnityBridge reference that starts out null.
 */
namespace MicrosoftBridge
{
    public class Singleton
    {
        public static IMicrosoftUnityBridge Instance = null;
    }
}
