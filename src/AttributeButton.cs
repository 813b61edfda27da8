/*
 * Drives one character-attribute button that shows one of three panels: buy, free view, or
 * complete. InitValue stores the attribute's type, tier cap and icon, and Refresh reads the
 * current tier to pick the panel. In the buy state, OnBuy fills in tokens against price, and a
 * click hands the purchase to PurchaseHandler, which reports back through the IPurchase callbacks.
 */
using UnityEngine;


public class AttributeButton : MonoBehaviour, IPurchase
{
    public enum State
    {
        Buy,
        FreeView,
        Complete,
        None
    }

    [SerializeField]
    private GameObject buy;
    [SerializeField]
    private UILabel needLbl;
    [SerializeField]
    private UISprite buyBtnSpr;

    [SerializeField]
    private UISprite iconSpr;
    [SerializeField]
    private GameObject freeView;
    [SerializeField]
    private GameObject complete;

    /// <summary>
    /// Starting at None means the first ChangeState call always passes its guard and sets every
    /// panel.
    /// </summary>
    State state = State.None;
    AttributeType type;
    private bool force = false;
    private int current;
    private int max;

    private bool _purchaseInProgress;

    public void InitValue(Characters.CharacterAttribute attribute, bool force=false)
    {
        type = attribute.type;
        max = attribute.max;
        iconSpr.spriteName = attribute.iconInBtnIcon;
        this.force = force;
    }

    public void Refresh()
    {
        current = GameDataInfo.Instance.GetTiersOfCurrentShowCharacter(type);
        // A forced button shows FreeView even when the tier is already at its cap.
        if (force)
        {
            ChangeState(State.FreeView);
        }
        else if (max > current)
        {
            //还能升级
            ChangeState(State.Buy);
            // This runs on every Refresh in Buy, even when the state is unchanged, so the label
            // and sprite stay current.
            this.OnBuy();
        }
        else
        {
            ChangeState(State.Complete);
        }
    }

    private void ChangeState(State newState)
    {
        // An unchanged state leaves the panels as they are.
        if (newState == state)
            return;

        buy.SetActive(newState == State.Buy);
        freeView.SetActive(newState == State.FreeView);
        complete.SetActive(newState == State.Complete);
        state = newState;
    }

    private void OnBuy()
    {
        Upgrade upgrade = Upgrades.upgrades[GameDataInfo.Instance.ConvertAttributeTypeToPropType(type)];
        int curTokenAmount = GameDataInfo.Instance.GetAttributeTokenAmount(type);
        // The price is read for the current tier: 3 tokens against a price of 5 shows "3/5" with
        // the normal sprite.
        int price = upgrade.getPrice(current);
        this.needLbl.text = string.Format("{0}/{1}", curTokenAmount, price);

        if (curTokenAmount >= price)
        {
            buyBtnSpr.spriteName = UIPosScalesAndNGUIAtlas.Instance.attributeUpgradeBuyBtnEnoughSpriteName;
        }
        else
        {
            buyBtnSpr.spriteName = UIPosScalesAndNGUIAtlas.Instance.attributeUpgradeBuyBtnNormalSpriteName;
        }
    }

    public void OnClick()
    {
        if (state == State.Buy)
        {
            // Extra clicks are ignored until PurchaseFailure or PurchaseSuccess clears the flag.
            if (_purchaseInProgress)
                return;
            _purchaseInProgress = true;

            PurchaseHandler.Instance.PurchaseAttribute(type, this);
        }
        else if (state == State.FreeView)
        {
            // With no reward ad ready, the network-error handler runs instead.
            if (RiseSdk.Instance.HasRewardAd())
            {
                RiseSdk.Instance.ShowRewardAd(8);
            }
            else
            {
                UISliderInController.Instance.OnNetErrorPickedUp();
            }
        }
    }

    public void PurchaseFailure()
    {
        _purchaseInProgress = false;
    }

    public void PurchaseSuccess()
    {
        _purchaseInProgress = false;
        // Success only counts the upgrade and does not call Refresh here.
        GameDataInfo.Instance.UpgradeCharacterAttributeCount++;
    }
}
