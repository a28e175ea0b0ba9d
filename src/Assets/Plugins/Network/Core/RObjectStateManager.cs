/*
 * Names the slot positions 0 to 3, with COUNT giving 4, and declares a callback that delivers a
 * remote interface with an int status.
 */
using Network.Types;

namespace Network.Core
{
	public enum RObjectDataIndexes :int
	{
		ENTITY_ID_LOW = 0,
		ENTITY_ID_HI,
		HOST_NODE_ID,
		TYPE,
		COUNT,
	}

    public delegate void onGetRInterface(RClasses.REntityBase iterf, int status);
}
