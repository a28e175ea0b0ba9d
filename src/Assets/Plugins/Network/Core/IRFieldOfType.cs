/*
 * Describes a field that reports pending changes, writes them to a ManagedWriter, and applies
 * changes read from a Reader.
 */
using Network.Core.BinSaver;

namespace Network.Core
{
    public interface IRFieldOfType
    {
        bool isHasChanges { get; }
        void makeChanges(ManagedWriter writer);
        bool applyChanges(Reader reader);
    }
}
