namespace Battle
{
    /// <summary>
    /// The state of an ability button of the arena's ability panel (AbilityProcessor.CurrData.state,
    /// AbilitySlotData.SetState): can't be used now, can be chosen, chosen (the active ability).
    /// </summary>
    public enum AbilityBtnState
    {
        Disable,
        Enable,
        Active
    }
}
