/*
 * Tests for the attribute upgrade button, the prop upgrade button, the rating popup and the
 * free-view cool-down, all driven through Unity messages sent with SendMessage. The shared
 * GameDataInfo and RiseSdk singletons are reset before each test, so every test starts with no
 * tokens, coins, prop levels or ready reward ad. Button wires an AttributeButton's private fields
 * by reflection, then calls InitValue and Refresh. Tests then read which children are active
 * through Shown, along with the price label and the buy sprite name.
 */
using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class GameTests
{
    /// <summary>
    /// The singleton outlives each test instance, so any field not reset in the constructor carries
    /// over from earlier tests.
    /// </summary>
    readonly GameDataInfo data = GameDataInfo.Instance;
    GameObject[] children;
    UILabel need;
    UISprite buySprite;

    /// <summary>
    /// xUnit builds a new GameTests for every test, so this reset runs before each one.
    /// </summary>
    public GameTests()
    {
        data.attributeTokens = new int[3];
        data.characterAttributeTiers.Clear();
        data.coins = 0;
        data.propLevels = new int[3];
        data.UpgradeCharacterAttributeCount = 0;
        RiseSdk.Instance.rewardAdReady = false;
        RiseSdk.Instance.asked.Clear();
    }

    /// <summary>
    /// GetField returns null for an unknown name, so a misspelt field fails here with a
    /// NullReferenceException. The value is returned so callers can keep a reference to the object
    /// they injected.
    /// </summary>
    static T Serialize<T>(object component, string field, T value)
    {
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
        return value;
    }

    /// <summary>
    /// An AttributeButton wired as the scene does, on the Speed attribute (prices 5, 10, 20, 40, 80).
    /// </summary>
    AttributeButton Button(int max = 5, bool force = false)
    {
        AttributeButton button = new GameObject("AttributeButton").AddComponent<AttributeButton>();
        // The order buy, freeView, complete is the order Shown reports them in.
        children = new[] { "buy", "freeView", "complete" }.Select(name => Serialize(button, name, new GameObject(name))).ToArray();
        need = Serialize(button, "needLbl", new GameObject("needLbl").AddComponent<UILabel>());
        buySprite = Serialize(button, "buyBtnSpr", new GameObject("buyBtnSpr").AddComponent<UISprite>());
        Serialize(button, "iconSpr", new GameObject("iconSpr").AddComponent<UISprite>());
        button.InitValue(new Characters.CharacterAttribute { type = AttributeType.Speed, max = max, iconInBtnIcon = "icon" }, force);
        button.Refresh();
        return button;
    }

    string Shown()
    {
        // Joins the names of the active children in wiring order. For example, only the buy child
        // active gives "buy", and no active child gives an empty string.
        return string.Join(",", children.Where(child => child.activeSelf).Select(child => child.name));
    }

    [Fact]
    public void RefreshShowsBuyWithPriceUntilMaxThenComplete()
    {
        // Five tokens against the first price of 5 show "5/5" with the enough sprite. With 4
        // tokens the label falls short and the sprite switches to normal.
        data.attributeTokens[(int)AttributeType.Speed] = 5;
        Button();
        Assert.Equal("buy", Shown());
        Assert.Equal("5/5", need.text);
        Assert.Equal("btn_upgrade_enough", buySprite.spriteName);

        data.attributeTokens[(int)AttributeType.Speed] = 4;
        Button();
        Assert.Equal("btn_upgrade_normal", buySprite.spriteName);

        // A tier already at the button's max of 2 shows only complete.
        data.TiersOfCurrentShowCharacter[(int)AttributeType.Speed] = 2;
        Button(max: 2);
        Assert.Equal("complete", Shown());

        // force is passed into InitValue, and here it turns the button into the free-view choice.
        Button(force: true);
        Assert.Equal("freeView", Shown());
    }

    [Fact]
    public void BuyTapSpendsTokensForTheNextTierAndFailsWithoutChange()
    {
        // Nine tokens pay the first price of 5, leaving 4 and tier 1. The next price, 10, is what
        // the label then shows as "4/10".
        data.attributeTokens[(int)AttributeType.Speed] = 9;
        AttributeButton button = Button();
        button.gameObject.SendMessage("OnClick");
        button.Refresh();
        Assert.Equal(4, data.GetAttributeTokenAmount(AttributeType.Speed));
        Assert.Equal(1, data.GetTiersOfCurrentShowCharacter(AttributeType.Speed));
        Assert.Equal(1, data.UpgradeCharacterAttributeCount);
        Assert.Equal("4/10", need.text);

        // Four tokens are below the price of 10, so the tap leaves both tokens and tier unchanged.
        button.gameObject.SendMessage("OnClick");
        Assert.Equal(4, data.GetAttributeTokenAmount(AttributeType.Speed));
        Assert.Equal(1, data.GetTiersOfCurrentShowCharacter(AttributeType.Speed));

        // Exactly 10 tokens are enough for tier 2, and the upgrade counter rises to 2.
        data.attributeTokens[(int)AttributeType.Speed] = 10;
        button.gameObject.SendMessage("OnClick");
        Assert.Equal(2, data.GetTiersOfCurrentShowCharacter(AttributeType.Speed));
        Assert.Equal(2, data.UpgradeCharacterAttributeCount);

        // Past the last price, nothing is bought whatever the tokens.
        data.TiersOfCurrentShowCharacter[(int)AttributeType.Speed] = 5;
        data.attributeTokens[(int)AttributeType.Speed] = 1000;
        // Calls the handler directly. Tier 5 equals the number of listed prices, so there is no
        // next price to pay.
        PurchaseHandler.Instance.PurchaseAttribute(AttributeType.Speed, button);
        Assert.Equal(1000, data.GetAttributeTokenAmount(AttributeType.Speed));
    }

    [Fact]
    public void FreeViewTapShowsTheRewardAdOrTheNetworkErrorNotice()
    {
        // The notice starts hidden so the assertion below can only pass if the tap showed it.
        // Awake is sent explicitly so the slider's setup runs before the button is tapped.
        UISliderInController slider = new GameObject("UISliderInController").AddComponent<UISliderInController>();
        slider.netErrorNotice = new GameObject("NetErrorNotice");
        slider.netErrorNotice.SetActive(false);
        slider.gameObject.SendMessage("Awake");
        AttributeButton button = Button(force: true);

        // With no reward ad ready, the tap shows the notice and asks nothing of the SDK.
        button.gameObject.SendMessage("OnClick");
        Assert.True(slider.netErrorNotice.activeSelf);
        Assert.Empty(RiseSdk.Instance.asked);

        RiseSdk.Instance.rewardAdReady = true;
        button.gameObject.SendMessage("OnClick");
        Assert.Equal(new[] { "ShowRewardAd 8" }, RiseSdk.Instance.asked);
    }

    [Fact]
    public void UpgradeTapBuysThePropsNextLevelWithCoins()
    {
        UngradeBuyButtonHelp button = new GameObject("UngradeBuyButton").AddComponent<UngradeBuyButtonHelp>();
        button.initBuyButton(PropType.Power);
        // Seven coins buy level 1 for 4, leaving 3. The second tap cannot pay and changes nothing.
        // Eight coins then buy level 2 and leave 0.
        data.coins = 7;
        button.gameObject.SendMessage("OnClick");
        Assert.Equal(3, data.coins);
        Assert.Equal(1, data.propLevels[(int)PropType.Power]);

        button.gameObject.SendMessage("OnClick");
        Assert.Equal(3, data.coins);
        Assert.Equal(1, data.propLevels[(int)PropType.Power]);

        data.coins = 8;
        button.gameObject.SendMessage("OnClick");
        Assert.Equal(0, data.coins);
        Assert.Equal(2, data.propLevels[(int)PropType.Power]);
    }

    [Fact]
    public void RatingOkClosesThePopupAndRates()
    {
        RatingPopup popup = new GameObject("RatingPopup").AddComponent<RatingPopup>();
        // The popup is opened through the screen controller first, so OkClicked closes a popup
        // that is actually showing.
        UIScreenController.Instance.ShowPopup(popup);
        popup.gameObject.SendMessage("OkClicked");
        Assert.False(popup.gameObject.activeSelf);
        Assert.Equal(new[] { "Rate" }, RiseSdk.Instance.asked);
        Assert.True(data.hasRated);
    }

    [Fact]
    public void FreeTimeCoolsDownOneSlotForThreeMinutes()
    {
        WatchFreeViewSystem system = WatchFreeViewSystem.Instance;
        system.SetFreeTime(1);
        Assert.False(system.IsCoolingDownOver(1));
        // Either value is accepted because a second may tick between setting the time and reading
        // it back.
        Assert.Contains(system.GetCoolingDownTime(1), new[] { "03:00", "02:59" });
        // Only slot 1 was set, so slot 2 stays free.
        Assert.True(system.IsCoolingDownOver(2));

        // A new launch reads the saved cool-down back.
        typeof(WatchFreeViewSystem).GetField("_instance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        Assert.False(WatchFreeViewSystem.Instance.IsCoolingDownOver(1));
        Assert.True(WatchFreeViewSystem.Instance.IsCoolingDownOver(2));
    }
}
