namespace SharedTypes
{
    /// <summary>
    /// A lot of the shop for crystals shown to every player as a bonus offer (ItemForCredits2.payConditionType),
    /// beside the CreditItemPay conditions.
    /// </summary>
    public enum CreditBonusVisible : uint
    {
        bonusAllPlayer = 0x00000100,
    }
}
