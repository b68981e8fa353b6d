namespace Life_After_Death_Windows_Client
{
    /// <summary>
    /// An interface for buff and debuff effects that modify self defense mechanisms.
    /// </summary>
    interface IDefensiveModifierEffect
    {
        /// <summary>
        /// Modifies the incoming damage of a target.
        /// </summary>        
        int ModifyIncomingDamage(int damage);
    }

    /// <summary>
    /// An interface for buff and debuff effects that modify power rates.
    /// </summary>
    interface IPowerGainModifierEffect
    {
        /// <summary>
        /// Modifies the power gain rate for a power.
        /// </summary>
        int ModifyPowerGain(GameUnit.GameUnitPower powerType, int amount);
    }
}
