/*
 * Declares ThreadTask, a delegate that takes no arguments and returns nothing.
 */
namespace Network.Core.Shared
{
    public delegate void ThreadTask();
}
