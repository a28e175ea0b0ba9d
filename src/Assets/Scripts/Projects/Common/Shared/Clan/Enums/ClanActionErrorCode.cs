/*
 * Results for clan operations; failures run from FullNameAlreadyExist at 2 through NotEnoughPoints
 * at 22 by implicit numbering.
 */
namespace SharedTypes
{
	public enum ClanActionErrorCode
	{
		/// <summary>
		/// Unlike CastleActionState, zero is UnknownError and Ok is 1, so an unset value reads as
		/// failure.
		/// </summary>
		UnknownError = 0,
		Ok = 1,

		FullNameAlreadyExist,
		ShortNameAlreadyExist,
		PlayerWaitCompleteRenameClanAction,
		PlayerWaitCompleteCreateClanAction,
		PlayerWaitCompleteOtherClanAction,
		PlayerAlreadyReservedDataForRenameClan,
		PlayerAlreadyReservedDataForCreateClan,
		PlayerNotFound,
		PlayerNotInited,
		PlayerClanNotFound,
		PlayerAlreadyHaveClan,
		AccessDenied,
		EmptyClanName,

		LimitClanRequestInvite,
		MinPlayerLevelLimit,
		ClanFull,
		InviteRequestNotFound,

		InviteRequestTimeout,
		CantKickClanLeader,

		AuraAlreadyActivated,
		NotEnoughPoints,
	}
}
