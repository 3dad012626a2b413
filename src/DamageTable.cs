/*
 * Holds the damage values for each damage type. Damageable's ApplyDamage picks an item by the
 * context's type, floors BaseValue times the multiplier, clamps that to Min..Max and subtracts it
 * from HP, which cannot go below zero.
 */
using UnityEngine;

public class DamageTable : ScriptableObject
{
    [System.Serializable]
    public class DamageTableItem
    {
        /// <summary>
        /// Example: BaseValue 10 with multiplier 1.5 floors to 15, which is then clamped into
        /// Min..Max.
        /// </summary>
        public int BaseValue;
        public int Min;
        public int Max = 1000;
    }

    public DamageTableItem MatchDamage;
    public DamageTableItem SideMatchDamage;
    public DamageTableItem PowerBoovDamage;
    public DamageTableItem PowerUpDamage;
    public DamageTableItem BoovMoveDamage;
    public DamageTableItem DeliveryLineDamage;

    public DamageTableItem GetDamageTableItem(Damageable.DamageTypes type)
    {
        switch (type)
        {
            case Damageable.DamageTypes.Match:
                return MatchDamage;
            case Damageable.DamageTypes.SideMatch:
                return SideMatchDamage;
            case Damageable.DamageTypes.PowerBoovs:
                return PowerBoovDamage;
            case Damageable.DamageTypes.PowerUps:
                return PowerUpDamage;
            case Damageable.DamageTypes.BoovMove:
                return BoovMoveDamage;
            case Damageable.DamageTypes.DeliveryLine:
                return DeliveryLineDamage;
            // Effect, and any other unlisted value, falls through to here.
            default:
                return null;
        }
    }
}
