namespace Gui
{
	/// <summary>
	/// A friend shown on a map node (MapNodeWiget): its layout ("FriendInfoWidget") shows the hero's name
	/// ("name") and level ("level"); clientId says which friend it shows.
	/// </summary>
	public class FriendInfoWidget : CustomWidget
	{
		public new const string TypeName = "FriendInfoWidget";

		[BindWidget("name")]
		protected RichTextWidget _name = null;
		[BindWidget("level")]
		protected RichTextWidget _level = null;

		public FriendInfoWidget() : base()
		{
			if (GetType() == typeof(FriendInfoWidget))
			{
				Reset();
			}
		}

		/// The client id of the friend shown (0: none).
		public long clientId { get; private set; }

		/// The form that shows the map (the owner of the node).
		public Form parentForm { get; set; }

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Clone()
		{
			return new FriendInfoWidget().Copy(this);
		}

		/// Shows the friend.
		public void setPlayer(Protocol.SimpleHeroDescription theDesc)
		{
			if (theDesc == null)
			{
				clientId = 0;
				return;
			}
			clientId = theDesc.clientId;
			if (_name != null)
			{
				_name.Text = theDesc.name;
			}
			if (_level != null)
			{
				_level.Text = theDesc.level.ToString();
			}
		}
	}
}
