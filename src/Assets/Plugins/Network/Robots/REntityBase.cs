/*
 * Declares a factory delegate that builds a remote entity from a network and an array of int
 * parameters.
 */
using Network.Core.BinSaver;
using Network.Types;

namespace Network.Core.RClasses
{
    public delegate REntityBase RemoteEntityFactory(NetworkBase network, int[] pars);
}
