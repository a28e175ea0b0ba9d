namespace Common
{
	/// <summary>What a posted Command calls when it is due: with the sender and the data it was posted with.</summary>
	public delegate void CommandHandler(object theSender, object theData);
}
