/// <summary>
/// The prices of an upgrade's tiers, in order.
/// </summary>
public class Upgrade
{
    private int[] prices;

    public Upgrade(params int[] prices)
    {
        this.prices = prices;
    }

    public int Tiers
    {
        get { return prices.Length; }
    }

    /// <summary>
    /// The price of the next tier after tier, for example getPrice(0) for the first one.
    /// </summary>
    public int getPrice(int tier)
    {
        return prices[tier];
    }
}
