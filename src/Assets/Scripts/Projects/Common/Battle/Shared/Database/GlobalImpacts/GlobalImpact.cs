/*
 * Declares GlobalImpactInstance, a parameterless delegate type that yields a GlobalImpactBase.
 */
#region Using Directives

using Protocol;

using Newtonsoft.Json;

#endregion

namespace Shared.GlobalImpacts
{
    #region GlobalImpacts Delegates

    public delegate GlobalImpactBase GlobalImpactInstance();

    #endregion
}
