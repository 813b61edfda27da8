/// <summary>
/// Buys the next tier of an attribute with its tokens, or the next level of a prop with coins.
/// </summary>
public class PurchaseHandler
{
    private static readonly PurchaseHandler _instance = new PurchaseHandler();

    public static PurchaseHandler Instance
    {
        get { return _instance; }
    }

    public void PurchaseAttribute(AttributeType type, IPurchase purchase)
    {
        GameDataInfo data = GameDataInfo.Instance;
        Buy(data.ConvertAttributeTypeToPropType(type), data.TiersOfCurrentShowCharacter, (int)type,
            ref data.attributeTokens[(int)type], purchase);
    }

    public void PurchaseUpgrade(PropType type, IPurchase purchase)
    {
        GameDataInfo data = GameDataInfo.Instance;
        Buy(type, data.propLevels, (int)type, ref data.coins, purchase);
    }

    /// <summary>
    /// Takes the price of the next level from owned and raises levels[index]; fails when owned is short
    /// of the price or no level is left.
    /// </summary>
    private void Buy(PropType type, int[] levels, int index, ref int owned, IPurchase purchase)
    {
        Upgrade upgrade = Upgrades.upgrades[type];
        int level = levels[index];
        if (level < upgrade.Tiers && owned >= upgrade.getPrice(level))
        {
            owned -= upgrade.getPrice(level);
            levels[index]++;
            purchase.PurchaseSuccess();
        }
        else
        {
            purchase.PurchaseFailure();
        }
    }
}
