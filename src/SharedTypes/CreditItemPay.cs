namespace SharedTypes
{
    /// <summary>
    /// Who may see a lot of the shop for crystals (ItemForCredits2.payConditionType), by the player's payments:
    /// the same bits as PAYMENT_CONDITION_TYPE.
    /// </summary>
    public enum CreditItemPay : uint
    {
        /// <summary>The player has not paid yet (or paid only lately).</summary>
        NewPayer = PAYMENT_CONDITION_TYPE.PLAYER_NOT_PAYER,
        /// <summary>The player has paid before.</summary>
        OldPayer = PAYMENT_CONDITION_TYPE.PLAYER_PAYER,
        /// <summary>Any player.</summary>
        AllPayer = PAYMENT_CONDITION_TYPE.PLAYER_PAYER_ANY,
    }
}
