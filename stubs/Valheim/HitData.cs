// Stand-in for the game: a hit and the way a target takes each kind of damage.
using System;

public class HitData
{
    public enum DamageModifier { Normal, Resistant, Weak, Immune, Ignore, VeryResistant, VeryWeak, SlightlyResistant, SlightlyWeak }

    [Serializable]
    public struct DamageModifiers
    {
        public DamageModifier m_chop;
        public DamageModifier m_pickaxe;
    }
}
