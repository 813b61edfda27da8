/*
 * Tier prices per prop, which PurchaseHandler reads; Speed, for example, has five tiers costing 5
 * up to 80.
 */
using System.Collections.Generic;

public static class Upgrades
{
    public static Dictionary<PropType, Upgrade> upgrades = new Dictionary<PropType, Upgrade>
    {
        { PropType.Speed, new Upgrade(5, 10, 20, 40, 80) },
        { PropType.Power, new Upgrade(4, 8, 16, 32, 64) },
        { PropType.Stamina, new Upgrade(6, 12, 24, 48, 96) }
    };
}
