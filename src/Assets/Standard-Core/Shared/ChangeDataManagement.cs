namespace SharedTypes
{
	/// <summary>
	/// The base of the data kept for a player that records when it last changed (HeroDescription.changeTime, stored as
	/// "chgTm"): the server sets the time when it changes the data, and a copy is newer than another when its change
	/// time is later.
	/// </summary>
	public abstract class ChangeDataManagement
	{
		/// <summary>When the data last changed (unix time, server clock; 0 - never).</summary>
		protected int _lastChangeTime;
	}
}
