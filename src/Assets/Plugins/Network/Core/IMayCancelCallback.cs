/*
 * Exposes a single read-only flag, isCancelCallback, for callback objects to report.
 */
namespace Network.Core
{
    public interface IMayCancelCallback
    {
        bool isCancelCallback{get;}
    }
}
