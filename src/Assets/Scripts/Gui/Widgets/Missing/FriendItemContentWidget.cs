namespace Gui
{
	/// <summary>
	/// The content of the invite button of a friend item (FriendItemWidget): its layout
	/// ("friend_item_content") holds the invite image ("img_invite") that the item sets.
	/// </summary>
	public class FriendItemContentWidget : CustomWidget
	{
		public new const string TypeName = "friend_item_content";

		public FriendItemContentWidget() : base()
		{
			if (GetType() == typeof(FriendItemContentWidget))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Clone()
		{
			return new FriendItemContentWidget().Copy(this);
		}
	}
}
