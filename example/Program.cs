// The start: does the engine's part for the game's scripts, and no more. It builds the scene, sends
// Awake, Start and Update, posts a score to the boards, then delivers the taps read from stdin.
// Arguments: the player's attribute tokens, coins and score, as a save would give them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using PClient;
using Parse;
using UnityEngine;

static class Program
{
    /// <summary>
    /// Every GameObject made through Add, in creation order; Send and the tap lookup reach only
    /// these.
    /// </summary>
    static readonly List<GameObject> scene = new List<GameObject>();

    class Button
    {
        public AttributeButton script;
        public GameObject[] children;
        public UILabel need;
        public UISprite buy;
        public UISprite icon;
    }

    static GameObject Add(string name)
    {
        GameObject gameObject = new GameObject(name);
        scene.Add(gameObject);
        return gameObject;
    }

    static void Send(string message)
    {
        // This iterates a copy, so a handler that calls Add during the message does not break the
        // loop; the new object misses that message.
        foreach (GameObject gameObject in scene.ToArray())
            gameObject.SendMessage(message);
    }

    /// <summary>
    /// Sets a [SerializeField] field as a scene load does.
    /// </summary>
    static T Serialize<T>(object component, string field, T value)
    {
        // Only non-public instance fields are looked up, so a public or misspelled name gives null
        // and SetValue then throws.
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
        return value;
    }

    static Button AttributeButton(string name)
    {
        // Each button adds seven objects: its own, then buy, freeView, complete, needLbl,
        // buyBtnSpr and iconSpr, each set into the script field of that name.
        AttributeButton script = Add(name).AddComponent<AttributeButton>();
        return new Button
        {
            script = script,
            children = new[] { "buy", "freeView", "complete" }.Select(child => Serialize(script, child, Add(child))).ToArray(),
            need = Serialize(script, "needLbl", Add("needLbl").AddComponent<UILabel>()),
            buy = Serialize(script, "buyBtnSpr", Add("buyBtnSpr").AddComponent<UISprite>()),
            icon = Serialize(script, "iconSpr", Add("iconSpr").AddComponent<UISprite>()),
        };
    }

    static void Main(string[] args)
    {
        GameDataInfo data = GameDataInfo.Instance;
        // args[0] goes into every attribute's token slot; a missing or non-numeric argument throws
        // before anything is built.
        for (int i = 0; i < data.attributeTokens.Length; i++)
            data.attributeTokens[i] = int.Parse(args[0]);
        data.coins = int.Parse(args[1]);
        int score = int.Parse(args[2]);

        // These are set before Send("Awake"), so they are in place when the controller's Awake and
        // Start run.
        ParseController parse = Add("ParseController").AddComponent<ParseController>();
        parse.appId = "game";
        parse.serverUrl = "http://127.0.0.1:1337/parse";
        parse.windowsKey = "windows-key";
        parse.StageLeaderBoardTag = "WeekLeaderboard";
        parse.RaceLeaderboardTag = "RaceLeaderboard";
        UISliderInController slider = Add("UISliderInController").AddComponent<UISliderInController>();
        slider.netErrorNotice = Add("NetErrorNotice");
        // The notice starts hidden, so the notice value printed after each tap shows whether
        // OnNetErrorPickedUp has run.
        slider.netErrorNotice.SetActive(false);
        Button[] buttons = { AttributeButton("AttributeButton"), AttributeButton("AttributeAdButton") };
        UngradeBuyButtonHelp upgrade = Add("UngradeBuyButton").AddComponent<UngradeBuyButtonHelp>();
        upgrade.initBuyButton(PropType.Speed);
        RatingPopup popup = Add("RatingPopup").AddComponent<RatingPopup>();
        // ShowPopup activates it again and keeps it as the popup that ClosePopup hides.
        popup.gameObject.SetActive(false);
        UIScreenController.Instance.ShowPopup(popup);

        Send("Awake");
        Send("Start");
        // This runs at most 500 frames 10 ms apart, about five seconds; the run goes on even if
        // HasInited is still false.
        for (int frame = 0; frame < 500 && !parse.HasInited; frame++)
        {
            Send("Update");
            Thread.Sleep(10);
        }

        buttons[0].script.InitValue(new Characters.CharacterAttribute { type = AttributeType.Speed, max = 5, iconInBtnIcon = "icon_speed" });
        buttons[1].script.InitValue(new Characters.CharacterAttribute { type = AttributeType.Power, max = 5, iconInBtnIcon = "icon_power" }, true);
        foreach (Button button in buttons)
            button.script.Refresh();

        parse.SaveLeaderboardData(new WeekLeaderboardData(score), LeaderboardType.Week);
        parse.SaveLeaderboardData(new WeekLeaderboardData(score), LeaderboardType.Total, 1);
        Console.WriteLine("Week board:");
        // Result blocks until the query ends; a faulted query throws AggregateException here.
        foreach (ParseObject row in parse.GetLeaderboardData(LeaderboardType.Week, 1, 10, false, new CancellationTokenSource()).Result)
        {
            ParseUser user = row.Get<ParseUser>("User");
            // The row holds only a reference to the user, so it is fetched before Username is
            // read.
            user.FetchAsync(CancellationToken.None).Wait();
            Console.WriteLine("  {0} {1}", user.Username, row.Get<int>("Score"));
        }
        Console.WriteLine("Race 1: my score {0}, my rank {1}, total {2}", parse.GetLeaderboardMyScore(1),
            parse.GetLeaderboardMyCount(1).Result, parse.GetLeaderboardTotalCount(1).Result);

        string line;
        // Each line gives an object name and an optional method, OnClick by default; for example,
        // "UngradeBuyButton" calls OnClick on that object. The loop ends at end of input.
        while ((line = Console.ReadLine()) != null)
        {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                continue;
            // Find takes the first object of that name, so a name made for both buttons, such as
            // buy, reaches only the first button's object; an unknown name gives null and throws.
            scene.Find(gameObject => gameObject.name == words[0]).SendMessage(words.Length > 1 ? words[1] : "OnClick");
            Send("Update");
            foreach (Button button in buttons)
            {
                button.script.Refresh();
                // First throws if none of buy, freeView and complete is active.
                Console.Write("{0} ({1}): {2} {3} {4} | ", button.script.gameObject.name, button.icon.spriteName,
                    button.children.First(child => child.activeSelf).name, button.need.text, button.buy.spriteName);
            }
            Console.WriteLine("notice {0} | popup {1} | tokens {2} tier {3} coins {4} prop level {5} upgrades {6} rated {7}",
                slider.netErrorNotice.activeSelf, popup.gameObject.activeSelf, data.GetAttributeTokenAmount(AttributeType.Speed),
                data.GetTiersOfCurrentShowCharacter(AttributeType.Speed), data.coins, data.propLevels[(int)PropType.Speed],
                data.UpgradeCharacterAttributeCount, data.hasRated);
        }
    }
}
