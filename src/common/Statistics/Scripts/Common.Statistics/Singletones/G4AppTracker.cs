/*
 * Numbers the tracked statistics event kinds from 1 to 10, so no kind uses zero.
 */
namespace Common.Statistics.Standalone
{
	internal enum EventType
	{
		ApplicationAdded = 0x1,
		PageRequest = 0x2,
		UserInformation = 0x3,
		CustomEvent = 0x4,
		InviteSent = 0x5,
		InviteResponse = 0x6,
		RevenueTracking = 0x7,
		StreamPost = 0x8,
		GoalCount = 0x9,
		ThirdPartyCommunicationClick = 0x0A
	}
}
