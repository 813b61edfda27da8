/*
 * Buy button for one upgrade prop type, set by initBuyButton. A click starts a purchase through
 * PurchaseHandler.
 */
using UnityEngine;

public class UngradeBuyButtonHelp : MonoBehaviour, IPurchase
{
    bool _purchaseInProgress;
    PropType _type;
    public UpgradeHelper updater;
    public void initBuyButton(PropType type)
    {
        _type = type;
    }

    void OnClick()
    {
        // Clicks are ignored until one of the IPurchase callbacks clears the pending flag.
        if (_purchaseInProgress)
            return;
        _purchaseInProgress = true;

        PurchaseHandler.Instance.PurchaseUpgrade(_type, this);
    }

    public void PurchaseFailure()
    {
        _purchaseInProgress = false;
    }

    public void PurchaseSuccess()
    {
        _purchaseInProgress = false;
    }
}
