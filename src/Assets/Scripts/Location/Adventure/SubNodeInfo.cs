using SharedTypes;

/// <summary>
/// What a sub-node of a map node stands for (SubNodeBehaviour.info): an army placed at a slot around its node.
/// </summary>
public class SubNodeInfo
{
	/// <summary>The uid of the parent node in the location.</summary>
	public uint nodeId { get; private set; }

	/// <summary>The army's slot around the node (NodeArmyInfo.index / NodeDungeonArmyInfo.index).</summary>
	public int index { get; private set; }

	/// <summary>The army that stands in the sub-node.</summary>
	public NodeArmyDescription army { get; private set; }

	/// <summary>The army is a dungeon army.</summary>
	public bool isDungeon { get; private set; }

	public SubNodeInfo(uint nodeId, int index, NodeArmyDescription army, bool isDungeon)
	{
		this.nodeId = nodeId;
		this.index = index;
		this.army = army;
		this.isDungeon = isDungeon;
	}
}
