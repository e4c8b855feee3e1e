/*
 * Builds both scenes in code, as trees of GameObjects carrying the components, inspector
 * references and button listeners that the game scripts expect. It also builds a set of prefabs,
 * held in static fields and shared by both scenes. RegisterAll hands BuildMenu and BuildGame to
 * PlayerLoop under scene names and build indices and makes the prefabs. Each builder calls
 * MakePrefabs again, which only remakes them once the pawn prefab is gone, and Persistent, which
 * makes the DontDestroy object once. Small helpers (UI, Obj, Make, Txt, Btn, Panel, Tgl, Radio)
 * fix the names and child order every panel follows, which is what Program's paths such as
 * Canvas/Computer/PlayButton rely on. BuildMenu fills boundCalls, which Program's `call` reads,
 * and ButtonCall and RadioToggle give prefab buttons their listeners and grouped toggles their
 * one-on rule.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using ui;

/// <summary>
/// The two scenes of the game, "menu" (build index 0) and "game" (1), built as placeholder objects
/// with the names, components and inspector references that the scripts look up or bind, and the
/// prefabs they instantiate or load. No art: blank sprites, four board colours.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// 0.1 s is about three frames of 1/30 s, so an open or close finishes well within the five
    /// frames Program runs after each command.
    /// </summary>
    const float animTime = 0.1f;   // every UIAnimator's duration, seconds
    /// <summary>
    /// Sprites Avatar0 to Avatar9, made once by MakePrefabs and given to PPLoader.
    /// </summary>
    const int avatarCount = 10;    // the last two are the computer players'

    /// <summary>The scene's own argument for a method a button passes one to ("MainUI openComputerPanel"), for `call` without one.</summary>
    public static readonly Dictionary<string, System.Action> boundCalls = new Dictionary<string, System.Action>();

    /// <summary>
    /// Static fields outlive scene loads, so both scenes share one set of prefabs. pawn doubles as
    /// the test for whether they still exist.
    /// </summary>
    static Sprite[] avatars;
    static GameObject pawn, hnEffect, immunityEffect, nativeAd, alertPopup, infoDisplay, leaderRow, rankRow;
    static BuddyUI buddyRow;
    static Text separatorText, iapTitle;
    static Transform iapButton;
    static RectTransform messageButton, emojiButton;
    static ChallengePopupUI challengePopup;
    static ChallengeMultiplayerUI challengePanel;

    /// <summary>
    /// Must run before the first scene is loaded, because the builders use these prefabs.
    /// </summary>
    public static void RegisterAll()
    {
        PlayerLoop.RegisterScene("menu", 0, BuildMenu);
        PlayerLoop.RegisterScene("game", 1, BuildGame);
        MakePrefabs();
    }

    // ---- helpers ----

    static GameObject UI(string name, Transform parent, bool active = true)
    {
        // SetParent with worldPositionStays false keeps the new object's local values. The
        // RectTransform is added after parenting, and deactivation comes last, so components are
        // added while the object is still active.
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.AddComponent<RectTransform>();
        if (!active) go.SetActive(false);
        return go;
    }

    /// <summary>
    /// A world object with no RectTransform, placed by its local position: for a root, that is its
    /// position in the world.
    /// </summary>
    static GameObject Obj(string name, Transform parent, float x = 0, float y = 0, float z = 0)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    static T Make<T>(string name, Transform parent, bool active = true) where T : Component
    {
        return UI(name, parent, active).AddComponent<T>();
    }

    static Text Txt(string name, Transform parent, string text = "")
    {
        // A UI object with a Text component showing the given string, empty by default.
        var t = Make<Text>(name, parent);
        t.text = text;
        return t;
    }

    /// <summary>A button (Image, Button, child "Text"); onClick is its persistent listener in the scene.</summary>
    static Button Btn(string name, Transform parent, string label = "", System.Action onClick = null, bool active = true)
    {
        // The label child "Text" is made right after the Image and Button, so it is always child
        // 0. Code below relies on that through GetChild(0).
        var go = UI(name, parent, active);
        go.AddComponent<Image>();
        var b = go.AddComponent<Button>();
        Txt("Text", go.transform, label);
        // Adds the action's own Invoke as the listener, so clicking runs exactly the delegate
        // passed in.
        if (onClick != null) b.onClick.AddListener(onClick.Invoke);
        return b;
    }

    /// <summary>A prefab button's persistent listener: each clone's button calls method on its own target.</summary>
    static Button PBtn(string name, Transform parent, string label, Component target, string method)
    {
        var b = Btn(name, parent, label);
        // No listener is added here. ButtonCall adds it in its own Awake, so each clone calls the
        // method on its own component.
        b.gameObject.AddComponent<ButtonCall>().set(target, method);
        return b;
    }

    /// <summary>
    /// Always named "CloseButton" and calls the panel's close, so every panel is closed by the path
    /// &lt;panel&gt;/CloseButton.
    /// </summary>
    static Button CloseBtn(UIAnimator panel, string label = "CLOSE") => Btn("CloseButton", panel.transform, label, panel.close);

    static Toggle Tgl(string name, Transform parent, bool on = false)
    {
        var go = UI(name, parent);
        // A toggle with a "Background" Image as child 0. isOn is set before any listener exists,
        // so the initial value fires nothing of the scene's own.
        var t = go.AddComponent<Toggle>();
        UI("Background", go.transform).AddComponent<Image>();
        t.isOn = on;
        return t;
    }

    /// <summary>A UIAnimator with one ScaleUp animation of its own object, so close() completes.</summary>
    static UIAnimator Anim(GameObject go, bool onStart = false, bool destroyOnClose = false)
    {
        var a = go.AddComponent<UIAnimator>();
        // The animation scales the object's own RectTransform. Without an entry, close() would
        // have nothing to finish.
        a.animations = new[] { new UIAnimation { animation = UIAnimationType.ScaleUp, transform = (RectTransform)go.transform } };
        // Every animator shares animTime, so all panels open and close in the same time.
        a.duration = animTime;
        a.animationOnStart = onStart;
        // When true, close() ends with the object destroyed, as used for popups that are spawned
        // from prefabs.
        a.destroyOnClose = destroyOnClose;
        return a;
    }

    static UIAnimator Panel(string name, Transform parent, bool active = false)
    {
        // Every panel has an Image and a UIAnimator. It is deactivated only after Anim, so the
        // animator is added to an active object, and panels start hidden unless active is passed.
        var go = UI(name, parent);
        go.AddComponent<Image>();
        var a = Anim(go);
        if (!active) go.SetActive(false);
        return a;
    }

    static Transform P(GameObject go) => go.transform;
    static Transform P(Component c) => c.transform;

    static Sprite Blank(string name)
    {
        // A 1×1 texture with a centred pivot: an empty sprite that only carries a name.
        var s = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
        s.name = name;
        return s;
    }

    static T Box<T>(T c, float size = 1f) where T : Component
    {
        // The collider is square in x and y with 0.2 depth. The pawn uses 0.8 and the die the
        // default 1.
        var box = c.gameObject.AddComponent<BoxCollider>();
        box.size = new Vector3(size, size, 0.2f);
        return c;
    }

    static Toggle AvatarToggleTemplate(string name, Transform parent)
    {
        var t = Tgl(name, parent);
        // RadioToggle makes picking one avatar turn its siblings off, and Program's click only
        // ever turns such a toggle on.
        t.gameObject.AddComponent<RadioToggle>();
        // Its picture sits under an "ImageMask" child, as in the other profile pictures.
        Make<Image>("ProfilePicture", UI("ImageMask", P(t)).transform);
        return t;
    }

    static void PlayerCounts(Transform panel, CoreGameSelectionUI ui, params int[] counts)
    {
        // Toggles are named by count, e.g. Players2, Players3, Players4. The one equal to
        // ui.players starts on, so players must be set before this is called.
        var content = UI("PlayerCount", panel).transform;
        // Turning a toggle on reports its index, which is mapped back to a count. With counts (2,
        // 3, 4), index 1 calls setPlayerCount(3). The initial isOn is set before the listener
        // exists, so building does not call it.
        Radio(counts.Select(n => Tgl("Players" + n, content, n == ui.players)).ToArray(), i => ui.setPlayerCount(counts[i]));
    }

    /// <summary>Sibling toggles of which one is on (a ToggleGroup); turning one on reports its index.</summary>
    static void Radio(Toggle[] group, System.Action<int> onSelect)
    {
        for (int i = 0; i < group.Length; i++)
        {
            // Each closure keeps its own copy of the index. Capturing i would report group.Length
            // for every toggle.
            int index = i;
            // Only turning a toggle on reports. A null onSelect still gets the one-on behaviour
            // without any report.
            if (onSelect != null) group[i].onValueChanged.AddListener(on => { if (on) onSelect(index); });
            group[i].gameObject.AddComponent<RadioToggle>();
        }
    }

    static Transform ColourSelection(Transform panel, System.Action<int> onColour)
    {
        var content = UI("ColourSelection", panel).transform;
        // Toggles Toggle0 to Toggle3, with Toggle0 on at the start.
        Radio(Enumerable.Range(0, 4).Select(i => Tgl("Toggle" + i, content, i == 0)).ToArray(), onColour);
        return content;
    }

    // ---- prefabs (templates outside the scenes; remade if a reset destroyed them) ----

    static void MakePrefabs()
    {
        // Avatars are made once per process and are not remade together with the prefabs below.
        if (avatars == null)
        {
            avatars = new Sprite[avatarCount];
            for (int i = 0; i < avatarCount; i++) avatars[i] = Blank("Avatar" + i);
        }
        // Only pawn is tested, so all the prefabs below are made again together whenever it is
        // gone.
        if (pawn != null) return;

        // Pawn: sprite, shield and glow, a trail, and a collider for taps, on the UI layer the shield pick casts at.
        pawn = PlayerLoop.NewPrefab("Pawn");
        pawn.layer = LayerMask.NameToLayer("UI");
        var pc = pawn.AddComponent<Pawn>();
        pc.spriteRenderer = pawn.AddComponent<SpriteRenderer>();
        pawn.AddComponent<TrailRenderer>();
        Box(pc, 0.8f);
        var shield = Obj("Shield", pawn.transform);
        pc.shieldRenderer = shield.AddComponent<SpriteRenderer>();
        // The shield is half-transparent white and starts hidden.
        pc.shieldRenderer.color = new Color(1f, 1f, 1f, 0.5f);
        shield.SetActive(false);
        pc.glowRenderer = Obj("Glow", pawn.transform).AddComponent<SpriteRenderer>();
        // The glow starts fully transparent, so it shows nothing until its colour is set.
        pc.glowRenderer.color = Color.clear;

        // Effect prefabs are bare particle systems, given to the board in BuildGame.
        hnEffect = PlayerLoop.NewPrefab("HigherNumbersActivation");
        hnEffect.AddComponent<ParticleSystem>();
        immunityEffect = PlayerLoop.NewPrefab("ImmunityActivation");
        immunityEffect.AddComponent<ParticleSystem>();

        // NativeAd: the parts FBAdObject.setupNative fills.
        nativeAd = PlayerLoop.NewPrefab("NativeAd");
        nativeAd.AddComponent<RectTransform>();
        UI("MediaView", nativeAd.transform);
        Btn("ActionButton", nativeAd.transform);
        UI("IconView", nativeAd.transform);
        Make<AudienceNetwork.AdChoices>("AdChoices", nativeAd.transform);
        foreach (var n in new[] { "AdvertiserLabel", "ContextLabel", "BodyLabel", "SponsoredLabel" }) Txt(n, nativeAd.transform);

        // AlertPopup: see src/AlertPopup.cs.
        alertPopup = PlayerLoop.NewPrefab("AlertPopup");
        alertPopup.AddComponent<RectTransform>();
        alertPopup.AddComponent<Image>();
        alertPopup.AddComponent<AlertPopup>();
        Txt("Title", alertPopup.transform);
        Txt("Message", alertPopup.transform);
        UI("ButtonsV", alertPopup.transform);
        UI("ButtonsH", alertPopup.transform);
        // The template starts inactive with a 300×100 size, so it does not show itself in a popup.
        Btn("ButtonTemplate", alertPopup.transform, "", null, false).GetComponent<RectTransform>().sizeDelta = new Vector2(300, 100);

        // PlayerInfoDisplay popup (Resources), destroyed when closed.
        infoDisplay = PlayerLoop.NewPrefab("PlayerInfoDisplay");
        infoDisplay.AddComponent<RectTransform>();
        infoDisplay.AddComponent<Image>();
        var pid = infoDisplay.AddComponent<PlayerInfoDisplay>();
        // Opens with its animation as soon as it is spawned, and is destroyed when closed.
        Anim(infoDisplay, true, true);
        var it = infoDisplay.transform;
        pid.profilePicture = Make<Image>("ProfilePicture", UI("ImageMask", it).transform);
        pid.titleText = Txt("TitleText", it);
        pid.rankText = Txt("RankText", it);
        pid.winsLeftText = Txt("WinsLeftText", it);
        pid.progressBar = Make<Image>("ProgressBar", it);
        pid.infoText = Txt("InfoText", it);
        pid.powerupsText = Txt("PowerupsText", it);
        pid.winsText = Txt("WinsText", it);
        pid.lossesText = Txt("LossesText", it);
        pid.button0 = Btn("Button", UI("Buttons", it).transform);
        // Targets the prefab's own UIAnimator, which each clone's ButtonCall resolves to that
        // clone's animator, so CLOSE closes the copy it sits on.
        PBtn("CloseButton", it, "CLOSE", infoDisplay.GetComponent<UIAnimator>(), "close");

        // Buddy row.
        var br = PlayerLoop.NewPrefab("BuddyUI");
        br.AddComponent<RectTransform>();
        buddyRow = br.AddComponent<BuddyUI>();
        buddyRow.bgImage = br.AddComponent<Image>();
        buddyRow.playerImage = Make<Image>("ProfilePicture", UI("ImageMask", br.transform).transform);
        buddyRow.playerUuid = Txt("PlayerUuid", br.transform);
        // The accept button is kept as a Button and the reject button as its GameObject, to match
        // the fields of the row.
        buddyRow.acceptButton = Btn("AcceptButton", br.transform, "ADD");
        buddyRow.rejectButton = Btn("RejectButton", br.transform, "REJECT").gameObject;
        PBtn("InfoButton", br.transform, "INFO", buddyRow, "ShowBuddyInfo");
        // Added directly instead of through PBtn, because these buttons are already made and
        // stored above.
        buddyRow.acceptButton.gameObject.AddComponent<ButtonCall>().set(buddyRow, "AcceptBuddy");
        buddyRow.rejectButton.AddComponent<ButtonCall>().set(buddyRow, "RejectBuddy");

        var sep = PlayerLoop.NewPrefab("SeparateText");
        sep.AddComponent<RectTransform>();
        // Used as the separator prefab by both the buddies list and the leaderboard.
        separatorText = sep.AddComponent<Text>();

        // Leaderboard row.
        leaderRow = PlayerLoop.NewPrefab("LeaderboardList");
        leaderRow.AddComponent<RectTransform>();
        leaderRow.AddComponent<Image>();
        var lr = leaderRow.AddComponent<leaderboardList>();
        lr.ProfilePicture = Make<Image>("ProfilePicture", UI("ImageMask", leaderRow.transform).transform);
        lr.Name = Txt("Name", leaderRow.transform);
        lr.Position = Txt("Position", leaderRow.transform);
        PBtn("InfoButton", leaderRow.transform, "INFO", lr, "showInfo");

        // Rank row: title, number badge, features, lock text.
        rankRow = PlayerLoop.NewPrefab("RankRow");
        // A rank row is 900×100. Its children, in order, are Title, Number with a Text, Features
        // and LockText.
        rankRow.AddComponent<RectTransform>().sizeDelta = new Vector2(900, 100);
        rankRow.AddComponent<Image>();
        Txt("Title", rankRow.transform);
        Txt("Text", UI("Number", rankRow.transform).transform);
        Make<EmojiText>("Features", rankRow.transform);
        Txt("LockText", rankRow.transform);

        // IAP list title and row (row: child 0 the description, "BuyBtn" the button).
        var itp = PlayerLoop.NewPrefab("IAPTitle");
        itp.AddComponent<RectTransform>();
        iapTitle = itp.AddComponent<Text>();
        var ib = PlayerLoop.NewPrefab("IAPButton");
        // The row's root is kept as a Transform. Its description is child 0 and its button
        // "BuyBtn" is child 1.
        iapButton = ib.AddComponent<RectTransform>();
        Txt("Text", iapButton);
        Btn("BuyBtn", iapButton, "BUY");

        // Chat message and emoji buttons.
        messageButton = MessagePrefab("MessageButton");
        emojiButton = MessagePrefab("EmojiButton");

        // Challenge popup (shown by LBClient from MainUI's or GameUI's reference) and panel.
        var cp = PlayerLoop.NewPrefab("ChallengePopup");
        cp.AddComponent<RectTransform>();
        cp.AddComponent<Image>();
        challengePopup = cp.AddComponent<ChallengePopupUI>();
        // Not animated on spawn, but destroyed when closed, like the challenge panel below.
        Anim(cp, false, true);
        challengePopup.title = Txt("Title", cp.transform);
        challengePopup.entry = Txt("Entry", cp.transform);
        challengePopup.coins = Txt("Coins", cp.transform);
        challengePopup.Accept = PBtn("Accept", cp.transform, "ACCEPT", challengePopup, "accept");
        challengePopup.buyMoreCoins = PBtn("BuyMoreCoins", cp.transform, "GET COINS", challengePopup, "byMore");
        challengePopup.watchAds = PBtn("WatchAds", cp.transform, "WATCH AD", challengePopup, "earnMore");
        PBtn("Reject", cp.transform, "REJECT", challengePopup, "reject");

        var cm = PlayerLoop.NewPrefab("ChallengeMultiplayer");
        cm.AddComponent<RectTransform>();
        cm.AddComponent<Image>();
        challengePanel = cm.AddComponent<ChallengeMultiplayerUI>();
        Anim(cm, false, true);
        // Starts as a two-player challenge.
        challengePanel.players = 2;
        challengePanel.prizeText = Txt("PrizeText", cm.transform);
        challengePanel.entryText = Txt("EntryText", cm.transform);
        PBtn("PlayButton", cm.transform, "PLAY", challengePanel, "play");
        PBtn("CloseButton", cm.transform, "CLOSE", cm.GetComponent<UIAnimator>(), "close");
        // Links the two prefabs, so the popup can open the challenge panel.
        challengePopup.challengeUIPrefab = challengePanel;

        // These three are also registered as resources by name, so they can be loaded by name
        // instead of through a reference.
        PlayerLoop.RegisterResource("PlayerInfoDisplay", infoDisplay);
        PlayerLoop.RegisterResource("NativeAd", nativeAd);
        PlayerLoop.RegisterResource("AlertPopup", alertPopup);
    }

    static RectTransform MessagePrefab(string name)
    {
        // Message and emoji buttons share one shape: an Image, a Button and a child "Text",
        // without a listener.
        var go = PlayerLoop.NewPrefab(name);
        var rt = go.AddComponent<RectTransform>();
        go.AddComponent<Image>();
        go.AddComponent<Button>();
        Txt("Text", rt);
        return rt;
    }

    // ---- menu ----

    static void Persistent()
    {
        // Kept across scenes (DontDestroyOnLoad); made with the first scene only.
        if (DontDestroy.instance != null) return;
        // Holds the objects kept across scenes: ads, sound, the background thread used by
        // Program's WaitForReplies, avatar images and board colours.
        var dd = new GameObject("DontDestroy");
        dd.AddComponent<DontDestroy>();
        var ads = dd.AddComponent<UniAds>();
        // Seven ad slots, all on one network, with banners, an interstitial, a native ad and three
        // rewarded ads, each named as the game asks for it.
        ads.ads = new[] {
            Ad("home_banner", AdType.Banner), Ad("banner", AdType.Banner), Ad("interstitial", AdType.Interstitial),
            Ad("fb_native", AdType.FBNative), Ad("roll_rewarded", AdType.Rewarded),
            Ad("adwatch_rewarded", AdType.Rewarded), Ad("removead_rewarded", AdType.Rewarded),
        };
        dd.AddComponent<SoundManager>();
        dd.AddComponent<Threading>();
        dd.AddComponent<AnimationController>();
        dd.AddComponent<PPLoader>().avatarImages = avatars;
        // Four board colours, one per entry of the colors array.
        dd.AddComponent<LudoColors>().colors = new[] {
            new Color(0.9f, 0.2f, 0.2f), new Color(0.2f, 0.4f, 0.9f), new Color(0.2f, 0.75f, 0.3f), new Color(0.95f, 0.85f, 0.2f)
        };
    }

    static AdParameters Ad(string name, AdType type)
    {
        // The platform ids are derived from the name. For example, "banner" gives "banner_ios" and
        // "banner_android".
        return new AdParameters { name = name, adNetwork = AdNetwork.FB, adType = type, iosID = name + "_ios", androidID = name + "_android" };
    }

    static void Camera(float size)
    {
        // Orthographic, at z -10 in front of the board. The size is half the visible height in
        // world units: 10 in the menu and 8 in the game.
        var cam = new GameObject("Main Camera");
        cam.tag = "MainCamera";
        cam.transform.position = new Vector3(0, 0, -10);
        var c = cam.AddComponent<UnityEngine.Camera>();
        c.orthographic = true;
        c.orthographicSize = size;
        cam.AddComponent<Share>();
    }

    static GameObject MakeCanvas()
    {
        var go = new GameObject("Canvas");
        // A 1080×1920 canvas, which the panel sizes above, such as 900×100 rows and the 300×100
        // template, are set against.
        go.AddComponent<RectTransform>().sizeDelta = new Vector2(1080, 1920);
        go.AddComponent<Canvas>();
        return go;
    }

    static void BuildMenu()
    {
        // Prefabs and the persistent object must exist before this scene refers to them
        // (challengePopup, buddyRow, avatars).
        MakePrefabs();
        Persistent();
        Camera(10);

        // The spinner's two dice, in the world; shown while the spinner screen is open.
        var dice = Obj("DiceContainer", null, 0, 0, -5);
        for (int i = 0; i < 2; i++)
        {
            // Die1 is at x -1.5 and Die2 at x 1.5, three units apart.
            var d = Obj("Die" + (i + 1), dice.transform, i == 0 ? -1.5f : 1.5f, 0, 0);
            d.AddComponent<MeshRenderer>();
            d.AddComponent<Die>();
            d.SetActive(false);
        }

        var canvas = MakeCanvas();
        var ct = canvas.transform;
        // All of the menu's scripts sit on the canvas, so ct.GetComponent finds any of them. Click
        // handlers below do exactly that at click time.
        var main = canvas.AddComponent<MainUI>();
        var login = canvas.AddComponent<LoginUI>();
        var buddies = canvas.AddComponent<BuddiesUI>();
        var adsUI = canvas.AddComponent<AdsUI>();
        canvas.AddComponent<SpinnerUI>();
        var iaps = canvas.AddComponent<IAPs>();
        var settings = canvas.AddComponent<SettingsHandler>();
        var board = canvas.AddComponent<leaderboard>();
        var ranks = canvas.AddComponent<RankManager>();
        var edit = canvas.AddComponent<EditPPUI>();
        var daily = canvas.AddComponent<DailyReward>();
        var computer = canvas.AddComponent<ComputerGameUI>();
        // Two players is set here, before PlayerCounts reads it to choose which count toggle
        // starts on.
        computer.players = 2;
        var local = canvas.AddComponent<LocalMultiplayerUI>();
        var online = canvas.AddComponent<OnlineMultiplayerUI>();
        online.players = 2;
        var friends = canvas.AddComponent<OnlineFriendsUI>();
        friends.players = 2;

        // Own info bar.
        var info = UI("MyInfoContainer", ct).transform;
        // Path Canvas/MyInfoContainer/ImageMask/ProfilePicture.
        main.profilePictureDisplay = Make<Image>("ProfilePicture", UI("ImageMask", info).transform);
        main.usernameText = Txt("UsernameText", info);
        main.coinsText = Txt("CoinsText", info);
        Btn("ProfileButton", info, "PROFILE", main.displayInfo);
        main.challengePopupUI = challengePopup;

        // Game modes with their live player counts (local, online, offline, friends).
        var modes = UI("GameModes", ct).transform;
        // The counts follow modeNames, one per mode button: local, online, computer, friends.
        main.onlinePlayersUI = new Text[4];
        string[] modeNames = { "LocalMultiplayer", "OnlineMultiplayer", "Computer", "OnlineFriends" };
        string[] modeLabels = { "LOCAL MULTIPLAYER", "ONLINE", "VS COMPUTER", "PLAY WITH FRIENDS" };
        // Looks the panel up by name when a button is clicked, not now, so it finds panels that
        // are made further down in this method.
        System.Func<string, UIAnimator> panel = n => ct.Find(n).GetComponent<UIAnimator>();
        var opens = new System.Action[] {
            () => main.openLocalMultiplayerPanel(panel("LocalMultiplayer")), () => main.openOnlinePanel(panel("OnlineMultiplayer")),
            () => main.openComputerPanel(panel("Computer")), () => main.openOnlinePanel(panel("OnlineFriends")) };
        // Only these two opens are registered, which lets `call MainUI openComputerPanel` with no
        // arguments pass the Computer panel as the button does.
        boundCalls["MainUI openLocalMultiplayerPanel"] = opens[0];
        boundCalls["MainUI openComputerPanel"] = opens[2];
        // Each mode button gets a "Players" text after its label, e.g.
        // Canvas/GameModes/ComputerButton/Players, which is the same text MainUI writes its counts
        // to.
        for (int i = 0; i < 4; i++) main.onlinePlayersUI[i] = Txt("Players", Btn(modeNames[i] + "Button", modes, modeLabels[i], opens[i]).transform);

        var bottom = UI("BottomButtons", ct).transform;
        // SettingsOn runs before the panel is opened.
        Btn("SettingsButton", bottom, "SETTINGS", () => { settings.SettingsOn(); main.openSettingPanel(panel("SettingsPanel")); });
        Btn("BuddiesButton", bottom, "BUDDIES", () => main.openOnlinePanel(panel("BuddiesPanel")));
        Btn("LeaderboardButton", bottom, "LEADERBOARD", () => main.openOnlinePanel(panel("LeaderboardPanel")));
        Btn("RanksButton", bottom, "RANKS", () => main.openOnlinePanel(panel("RankPanel")));
        Btn("SpinnerButton", bottom, "SPINNER", () => main.openOnlinePanel(panel("SpinnerScreen")));
        // The shop is opened directly through its animator, not through MainUI.
        Btn("ShopButton", bottom, "SHOP", () => panel("InAppPanel").open());
        var freeCoins = Btn("FreeCoinsButton", bottom, "FREE COINS", () => adsUI.showAd(true)).transform;
        adsUI.infoText = Txt("InfoText", freeCoins);
        adsUI.counterText = Txt("Text", UI("Counter", freeCoins).transform);
        // The button is kept as a GameObject so that IAPs can show or hide it.
        iaps.menuRemoveAdsBtn = Btn("RemoveAdsButton", bottom, "REMOVE ADS", iaps.showAd).gameObject;

        // Game setup panels.
        var cpa = Panel("Computer", ct);
        // Children in order: ColourSelection, PlayerCount, PlayButton, CloseButton.
        var cp = cpa.transform;
        ColourSelection(cp, computer.toggledPieceType);
        PlayerCounts(cp, computer, 2, 3, 4);
        Btn("PlayButton", cp, "PLAY", computer.play);
        CloseBtn(cpa);

        var lpa = Panel("LocalMultiplayer", ct);
        var lp = lpa.transform;
        // Order follows colourNames: index 0 is yellow, 1 blue, 2 red and 3 green.
        var lcols = new System.Action<bool>[] { local.yellowToggled, local.blueToggled, local.redToggled, local.greenToggled };
        string[] colourNames = { "Yellow", "Blue", "Red", "Green" };
        // All four colours start on. These toggles are not grouped, so any mix can be on, and each
        // change passes its new value.
        for (int i = 0; i < 4; i++) Tgl(colourNames[i] + "Toggle", lp, true).onValueChanged.AddListener(lcols[i].Invoke);
        Btn("PlayButton", lp, "PLAY", local.play);
        CloseBtn(lpa);

        var opa = Panel("OnlineMultiplayer", ct);
        var op = opa.transform;
        ColourSelection(op, online.toggledPieceType);
        // Online play offers only 2 or 4 players, so there is no Players3 toggle.
        PlayerCounts(op, online, 2, 4);
        online.prizeText = Txt("PrizeText", op);
        online.entryText = Txt("EntryText", op);
        Btn("PrevTierButton", op, "<", online.prevBetTier);
        Btn("NextTierButton", op, ">", online.nextBetTier);
        Btn("PlayButton", op, "PLAY", online.play);
        CloseBtn(opa);

        var fpa = Panel("OnlineFriends", ct);
        var fp = fpa.transform;
        ColourSelection(fp, friends.toggledPieceType);
        friends.prizeText = Txt("PrizeText", fp);
        friends.entryText = Txt("EntryText", fp);
        // Joining by code and creating a room live in separate sections, which OnlineFriendsUI
        // holds as RectTransforms.
        friends.joinSection = (RectTransform)UI("JoinSection", fp).transform;
        friends.inputField = Make<InputField>("InputField", friends.joinSection);
        Btn("JoinButton", friends.joinSection, "JOIN", friends.joinRoom);
        friends.createSection = (RectTransform)UI("CreateSection", fp).transform;
        Btn("PrevTierButton", friends.createSection, "<", friends.prevBetTier);
        Btn("NextTierButton", friends.createSection, ">", friends.nextBetTier);
        Btn("CreateButton", friends.createSection, "CREATE", friends.createRoom);
        CloseBtn(fpa);

        // Settings.
        var spa = Panel("SettingsPanel", ct);
        var sp = spa.transform;
        foreach (var n in new[] { "MusicToggle", "SfxToggle" })
        {
            var t = Tgl(n, sp, true);
            // Each sound toggle's "Off" marker sits inactive under Background, which is child 0
            // made by Tgl.
            UI("Off", t.transform.GetChild(0), false);
            // Both listeners ignore the new value and call the handler on every change.
            if (n == "MusicToggle") t.onValueChanged.AddListener(_ => settings.MusicToggle());
            else t.onValueChanged.AddListener(_ => settings.SfxToggle());
        }
        iaps.settingRestorePurchase = Btn("RestorePurchase", sp, "RESTORE PURCHASES", iaps.RestorePurchases).gameObject;
        Btn("FeedbackButton", sp, "FEEDBACK", settings.SendEmail);
        Btn("TermsButton", sp, "TERMS", settings.terms);
        Btn("LogoutButton", sp, "LOGOUT", settings.Logout);
        CloseBtn(spa);

        // Buddies: three tabs over a background (the tabs take sibling indices 1 to 3).
        var bp = Panel("BuddiesPanel", ct);
        buddies.BuddiesPanel = bp.gameObject;
        var tabs = UI("Tabs", bp.transform).transform;
        // Background comes first, so the three tab panels are siblings 1, 2 and 3 under Tabs.
        Make<Image>("Background", tabs);
        var show = Make<Image>("ShowPanel", tabs).transform;
        var request = Make<Image>("RequestPanel", tabs).transform;
        var add = Make<Image>("AddPanel", tabs).transform;
        buddies.ShowPanel = show; buddies.RequestPanel = request; buddies.AddPanel = add;
        buddies.buddiesParent = UI("BuddiesList", show).transform;
        // Shown while the buddies list is empty.
        buddies.infoText = Txt("InfoText", show, "NO BUDDIES YET!\nSEARCH FOR PLAYERS TO ADD THEM").gameObject;
        buddies.buddiesSlotsText = Txt("BuddiesSlotsText", show);
        Btn("BuySlotsButton", show, "BUY SLOTS", buddies.BuyBuddySlots);
        Btn("RefreshButton", show, "REFRESH", buddies.RefreshBuddyList);
        buddies.pendingParent = UI("PendingList", request).transform;
        buddies.noPendingText = Txt("NoPendingText", request, "NO PENDING REQUESTS").gameObject;
        buddies.searchName = Make<InputField>("SearchName", add);
        Btn("SearchButton", add, "SEARCH", buddies.CheckNameEntered);
        buddies.searchingParent = UI("SearchList", add).transform;
        // The counter sits on the panel itself, outside the tabs.
        buddies.counterObj = UI("CounterObj", bp.transform);
        buddies.counterText = Txt("Text", buddies.counterObj.transform);
        Btn("BuddiesTab", bp.transform, "BUDDIES", buddies.OpenShowPanel);
        Btn("RequestsTab", bp.transform, "REQUESTS", buddies.OpenRequestPanel);
        Btn("AddTab", bp.transform, "ADD", buddies.OpenAddPanel);
        CloseBtn(bp);
        buddies.buddyUIPrefab = buddyRow;
        buddies.separateText = separatorText;

        // Leaderboard.
        var lba = Panel("LeaderboardPanel", ct);
        var lbp = lba.transform;
        CloseBtn(lba);
        // Kept as a GameObject so it can be shown while the list loads.
        board.loading = Txt("Loading", lbp, "LOADING...").gameObject;
        board.ListParent = UI("List", lbp).transform;
        board.LeaderboardList = leaderRow;
        board.partitionText = separatorText;

        // Ranks.
        var rpa = Panel("RankPanel", ct);
        var rp = rpa.transform;
        CloseBtn(rpa);
        ranks.listParent = UI("List", rp).transform;
        ranks.rankPrefab = rankRow;

        // Spinner screen: RollButton's children are the label, the spins counter, the arrow and
        // the timer, in that order.
        var spina = Panel("SpinnerScreen", ct);
        var spin = spina.transform;
        // "x2Text" is a child of MultiplierText.
        UI("x2Text", P(Txt("MultiplierText", spin)));
        // The SpinnerUI is found on the canvas when the button is clicked.
        var roll = Btn("RollButton", spin, "", () => ct.GetComponent<SpinnerUI>().roll()).transform;
        Txt("Text", UI("Counter", roll).transform);
        UI("Arrow", roll);
        Txt("TimerText", roll);
        Txt("EarnedText", spin);
        // Both 2× coin buttons, here and in the ad popup, buy the same product id.
        Btn("IAPButton", spin, "GET 2X COINS", () => iaps.BuyProductID(IAPs.twoXCoinsProductId));
        Make<ParticleSystem>("Confetti", spin);
        CloseBtn(spina);

        // Ad watched popup and free coins popup.
        var adScreen = Panel("AdScreen", ct);
        adsUI.adSuccessPopup = adScreen;
        var adPopUp = UI("AdPopUp", adScreen.transform).transform;
        adsUI.adSuccessTitleText = Txt("TitleText", adPopUp);
        var watchAd = Btn("WatchAd", adPopUp, "", () => adsUI.showAd(true)).transform;
        // Child 0 of the button is the label made by Btn. It is kept so the ad script can rewrite
        // it.
        adsUI.adSuccessButtonText = watchAd.GetChild(0).GetComponent<Text>();
        UI("2xcoin", watchAd);
        Btn("IAPBtn", adPopUp, "GET 2X COINS", () => iaps.BuyProductID(IAPs.twoXCoinsProductId));
        Btn("CloseButton", adPopUp, "CLOSE", adScreen.close);
        // Holds only its text and has no close button.
        adsUI.freeCoinsPopup = Panel("FreeCoinsPopup", ct);
        Txt("Text", adsUI.freeCoinsPopup.transform, "FREE COINS!");

        // Both scenes build the shop the same way.
        InAppPanel(ct, iaps);

        // Edit profile picture.
        var epa = Panel("EditProfile", ct);
        var ep = epa.transform;
        edit.profilePictureDisplay = Make<Image>("ProfilePicture", UI("ImageMask", ep).transform);
        // The template lies inside the panel, and the clones go under "Avatars".
        // AvatarToggleTemplate's RadioToggle keeps a single choice.
        edit.avatarPrefab = AvatarToggleTemplate("AvatarToggle", ep);
        edit.content = UI("Avatars", ep).transform;
        edit.fbConnectButton = Btn("FBPictureButton", ep, "USE FACEBOOK PICTURE", edit.useFBPicture).gameObject;
        Btn("DoneButton", ep, "DONE", edit.endEditingProfilePicture);

        // Daily reward and rank up.
        var dp = Panel("DailyRewardPanel", ct);
        daily.dailyreward = dp;
        // The text starts at +0 and is rewritten when there is a reward.
        daily.RewardDetails = Txt("RewardDetails", dp.transform, "+0 COINS!");
        // The panel's close button is labelled COLLECT.
        CloseBtn(dp, "COLLECT");

        var ru = Panel("RankUpPanel", ct);
        var rup = ru.gameObject.AddComponent<RankUpPanel>();
        rup.titleText = Txt("TitleText", ru.transform);
        rup.benifitsText = Txt("BenefitsText", ru.transform);
        rup.freeCoinsText = Txt("FreeCoinsText", ru.transform);
        CloseBtn(ru, "OKAY");

        // Connecting panel: its "Text" and "Button" (label as child 0).
        var conn = Panel("ConnectPanel", ct).transform;
        Txt("Text", conn);
        // PLAY OFFLINE calls MainUI.cancelConnect.
        Btn("Button", conn, "PLAY OFFLINE", main.cancelConnect);

        // Login: a login section (guest or Facebook) and a registration section (name, avatar).
        var lgp = UI("LoginPanel", ct).transform;
        // Both sections are hidden Panels, so the login flow decides which of them shows.
        var ls = Panel("LoginSection", lgp).transform;
        Btn("GuestButton", ls, "PLAY AS GUEST", login.registerAsGuest);
        Btn("FacebookButton", ls, "LOGIN WITH FACEBOOK", login.registerWithFB);
        var rs = Panel("RegistrationSection", lgp).transform;
        login.playerAvatarImage = Make<Image>("AvatarImage", rs);
        // Every edit of the name field passes its text straight to setUsername.
        Make<InputField>("InputField", rs).onValueChanged.AddListener(login.setUsername);
        login.avatarPrefab = AvatarToggleTemplate("AvatarToggle", rs);
        login.content = UI("Avatars", rs).transform;
        login.backButton = Btn("BackButton", rs, "BACK", login.backButtonPressed);
        Btn("ContinueButton", rs, "CONTINUE", login.continueButtonPressed);
        // Deactivated only after all its children are made, so they are added under an active
        // parent.
        lgp.gameObject.SetActive(false);

        // Made last, so the working screen is the canvas's last child.
        WorkingScreen(ct);
    }

    static void InAppPanel(Transform ct, IAPs iaps)
    {
        // listParent.parent.parent.parent is the panel, holding "WatchAnAd" and "note".
        var ipa = Panel("InAppPanel", ct);
        var ip = ipa.transform;
        // Finds an AdsUI when clicked and does nothing if the scene has none, as in the game
        // scene.
        Btn("WatchAnAd", ip, "WATCH AN AD FOR COINS", () => { var a = Object.FindObjectOfType<AdsUI>(); if (a != null) a.showAd(true); });
        Txt("note", ip, "COINS BOUGHT ARE ADDED TO YOUR ACCOUNT");
        // The nesting is InAppPanel, then Scroll View, then Viewport, then Content. That depth is
        // what makes listParent.parent.parent.parent the panel.
        iaps.listParent = UI("Content", UI("Viewport", UI("Scroll View", ip).transform).transform).transform;
        iaps.titlePrefab = iapTitle;
        iaps.buttonPrefab = iapButton;
        CloseBtn(ipa);
    }

    static void WorkingScreen(Transform ct)
    {
        // Not a Panel: it has no animator, and it starts active.
        var ws = UI("WorkingScreen", ct);
        ws.AddComponent<Image>();
        ws.AddComponent<WorkingScreen>();
        Txt("Text", ws.transform, "WORKING...");
    }

    // ---- game ----

    static void BuildGame()
    {
        // Same order as the menu: prefabs and persistent objects first, then a camera with the
        // smaller size of 8.
        MakePrefabs();
        Persistent();
        Camera(8);

        // The board: squares one unit apart, centre at the origin. Team0 is the template each team
        // is cloned from; its "Start" is seat 0's first square and P1..P4 its yard.
        var boardGo = Obj("LudoBoard", null);
        // The board is given the pawn prefab's Pawn component and the two effect prefabs to clone
        // from.
        var board = boardGo.AddComponent<LudoBoard>();
        board.playerPrefab = pawn.GetComponent<Pawn>();
        board.higherNumberActivationPrefab = hnEffect;
        board.immunityActivationPrefab = immunityEffect;
        Obj("BoardBG", boardGo.transform, 0, 0, 0).AddComponent<SpriteRenderer>();
        var confetti = Obj("ConfettiBlast", boardGo.transform);
        confetti.AddComponent<ParticleSystem>();
        confetti.SetActive(false);
        var team = Obj("Team0", boardGo.transform).transform;
        // Seat 0's start square is at (-1, -6). The yard P1 to P4 is a 2×2 block at x -5/-3 and y
        // -3/-5, whose centre (-4, -4) is where the Cover sits.
        Obj("Start", team, -1, -6);
        Obj("P1", team, -5, -3);
        Obj("P2", team, -3, -3);
        Obj("P3", team, -5, -5);
        Obj("P4", team, -3, -5);
        Obj("Cover", team, -4, -4).AddComponent<SpriteRenderer>();
        // At z -0.5 this sits nearer the camera (z -10) than the board at z 0. Its clear colour
        // shows nothing until changed.
        var bg = Obj("BGText", team, -4, -4, -0.5f);
        bg.AddComponent<SpriteRenderer>().color = Color.clear;
        Obj("Text", bg.transform).AddComponent<TextMesh>();

        // The effect shares the die's place at (0, -9.5, -1), one unit in front of the board,
        // under DicePosition's y.
        var effect = Obj("DieEffect", null, 0, -9.5f, -1);
        effect.AddComponent<ParticleSystem>();

        // The die, off the board (GameUI moves it to "DicePosition" or "Buttons").
        var die = Obj("Die", null, 0, -9.5f, -1);
        die.AddComponent<MeshRenderer>();
        // A collider of the default size 1 lets a tap hit the die.
        Box(die.AddComponent<Die>());

        var canvas = MakeCanvas();
        var ct = canvas.transform;
        // GameUI sits on the canvas, with the chat button prefabs and the challenge popup.
        var ui = canvas.AddComponent<GameUI>();
        ui.buttonPrefab = messageButton;
        ui.emojiPrefab = emojiButton;
        ui.challengePopupUI = challengePopup;
        var iaps = canvas.AddComponent<IAPs>();

        // Top: seats 1 and 2 ("Panel B") and "Buttons", where the die goes on their turns.
        // The panels have no size, so placeUI's moves by half their height leave the die's places be.
        var top = UI("TopPanel", ct).transform;
        ((RectTransform)top).sizeDelta = Vector2.zero;
        UI("Panel B", top);
        var buttons = UI("Buttons", top).transform;
        // At y 9.5, the mirror of DicePosition at -9.5, so the die has a place at the top and one
        // at the bottom.
        buttons.localPosition = new Vector3(0, 9.5f, 0);
        Btn("LeaveButton", buttons, "LEAVE", ui.leaveOnConfirm);
        Btn("ChatButton", buttons, "CHAT", () => ui.setMessageSection(0));
        ui.powerupsButton = Btn("PowerupsButton", buttons, "POWER-UPS", ui.powerupsButtonPressed).gameObject;
        // Starts hidden.
        iaps.menuRemoveAdsBtn = Btn("RemoveAdsButton", buttons, "REMOVE ADS", iaps.showAd, false).gameObject;

        // Bottom: seat 0's PlayerUI (UI_0, cloned for the others), the die's place and the arrow.
        var bottom = UI("BottomPanel", ct).transform;
        ((RectTransform)bottom).sizeDelta = Vector2.zero;
        // UI_0 sits under Panel A and is cloned for the other seats.
        PlayerUIFor(UI("Panel A", bottom).transform);
        UI("Panel B", bottom);
        // At (0, -9.5), matching the die's starting x and y.
        UI("DicePosition", bottom).transform.localPosition = new Vector3(0, -9.5f, 0);
        var arrow = UI("Arrow", bottom);
        arrow.AddComponent<Image>();
        ((RectTransform)arrow.transform).sizeDelta = new Vector2(60, 60);
        // The bottom LEAVE button starts hidden.
        ui.BottomLeave = Btn("BottomLeave", bottom, "LEAVE", ui.leaveOnConfirm, false).gameObject;

        Txt("GameInfoText", ct);

        // Chat: preset texts, emojis and a custom field (a buddy match only).
        var msg = UI("MessageUI", ct).transform;
        UI("ScrollContentText", msg);
        UI("ScrollContentEmoji", msg);
        var custom = Make<InputField>("CustomMessageField", msg);
        // The field's text is read when SEND is clicked, not when the button is built.
        Btn("CustomChatButton", msg, "SEND", () => ui.sendTextMessage(custom.text));
        Btn("CloseChatButton", msg, "CLOSE", () => ui.setMessageSection(-1));
        // Shown to ask for a buddy before chatting, and starts hidden.
        ui.chatPopup = Txt("ChatPopup", ct, "ADD YOUR OPPONENT AS A BUDDY TO CHAT!").gameObject;
        ui.chatPopup.SetActive(false);

        // Power-ups: child 0 the balance, 1 the shield, 2 higher numbers (each with its price as
        // child 1), 3 the buy-coins button.
        var ppa = Panel("PowerupsPanel", ct);
        var pp = ppa.transform;
        // Balance is child 0, then ImmunityButton as 1, HigherNumbersButton as 2 and
        // BuyCoinsButton as 3, matching the order GameUI expects.
        Txt("BalanceText", pp);
        // Each PriceText is child 1 of its button, after the label that Btn made as child 0.
        Txt("PriceText", P(Btn("ImmunityButton", pp, "SHIELD", ui.requestImmunity)));
        Txt("PriceText", P(Btn("HigherNumbersButton", pp, "HIGHER NUMBERS", ui.requesthigherNumbers)));
        // The shop is found by name at click time, moved to the last sibling of the canvas and
        // then opened.
        Btn("BuyCoinsButton", pp, "GET COINS", () => { var p = ct.Find("InAppPanel"); p.SetAsLastSibling(); p.GetComponent<UIAnimator>().open(); });
        CloseBtn(ppa);
        // A hidden panel holding only its prompt.
        Txt("Text", Panel("PawnSelectionPanel", ct).transform, "TAP A PAWN TO SHIELD IT");

        // Waiting for players.
        var mm = Panel("MatchMaking", ct).transform;
        // Children in order: RoomCodeText, ShareButton, Board, CancelButton.
        Txt("RoomCodeText", mm);
        Btn("ShareButton", mm, "SHARE");
        var mb = UI("Board", mm).transform;
        var looking = UI("LookingForPlayers", mb).transform;
        Txt("Text", looking, "WAITING FOR PLAYERS...");
        Btn("StartButton", looking, "START", ui.startMatch);
        Txt("InfoText", mb);
        for (int i = 0; i < 4; i++)
        {
            var pi = UI("PlayerUI" + i, mb);
            // Each of the four slots has a repeating profile picture, a text and an INFO button.
            Make<Image>("ProfilePicture", UI("ImageMask", pi.transform).transform).gameObject.AddComponent<PPRepeater>();
            Txt("Text", pi.transform);
            var piu = pi.AddComponent<PlayerInfoUI>();
            // Each pass of the loop declares its own piu, so every INFO button opens its own slot.
            Btn("InfoButton", pi.transform, "INFO", piu.open);
        }
        Btn("CancelButton", mm, "CANCEL", ui.leave);

        // Game over.
        var gp = Panel("GameOverPanel", ct);
        // The game-over script sits on the panel object itself, next to its UIAnimator.
        var go = gp.gameObject.AddComponent<GameOverUI>();
        var gt = gp.transform;
        go.titleText = Txt("TitleText", gt);
        go.descriptionText = Txt("DescriptionText", gt);
        go.coinWinContainer = UI("CoinWinContainer", gt);
        go.coinsText = Txt("CoinsText", go.coinWinContainer.transform);
        // Fireworks start hidden, as does the challenge panel below.
        go.fireworksAnimation = UI("Fireworks", gt, false);
        go.statusContainer = UI("StatusContainer", gt);
        go.winUpdateText = Txt("WinsText", go.statusContainer.transform);
        go.lossUpdateText = Txt("LossesText", go.statusContainer.transform);
        go.challengePanel = UI("ChallengePanel", gt, false);
        go.entryText = Txt("EntryText", go.challengePanel.transform);
        // The challenge button's label (child 0) is kept so its text can be rewritten.
        go.buttonText = Btn("ChallengeButton", go.challengePanel.transform, "", go.challenge).transform.GetChild(0).GetComponent<Text>();
        go.spectateButton = Btn("SpectateButton", gt, "SPECTATE", ui.spectate).gameObject;
        Btn("LeaveButton", gt, "LEAVE", ui.leave);

        InAppPanel(ct, iaps);
        // A challenge panel opened here (from a challenge popup) reads its colours from this.
        ColourSelection(UI("OnlineMultiplayer", ct, false).transform, null);
        WorkingScreen(ct);
    }

    /// <summary>Seat 0's PlayerUI, "UI_0", with the children PlayerUI and GameUI look up.</summary>
    static void PlayerUIFor(Transform parent)
    {
        // Children in order: PPContainer, Image, PawnColor, Text, SpeechBubble, Crown,
        // ChanceMeter.
        var go = UI("UI_0", parent);
        go.AddComponent<Image>();
        var p = go.AddComponent<PlayerUI>();
        var t = go.transform;
        var ppc = UI("PPContainer", t).transform;
        p.profilePicture = Make<Image>("ProfilePicture", UI("ImageMask", ppc).transform);
        // The timer's Fill is a child of the Timer image.
        var fillBg = Make<Image>("Timer", ppc);
        p.fill = Make<Image>("Fill", fillBg.transform);
        p.currentDisplay = Make<Image>("Image", t);
        p.pawnColor = Make<Image>("PawnColor", t);
        p.text = Txt("Text", t);
        var bubble = UI("SpeechBubble", t);
        bubble.AddComponent<Image>();
        Txt("Text", bubble.transform);
        p.speechBubble = bubble;
        // The crown starts hidden.
        p.crown = UI("Crown", t, false);
        // The meter holds one sample "Image" with a "Fill" child, under a horizontal layout.
        var chances = UI("ChanceMeter", t);
        chances.AddComponent<HorizontalLayoutGroup>();
        var sample = UI("Image", chances.transform);
        sample.AddComponent<Image>();
        Make<Image>("Fill", sample.transform);
    }
}

/// <summary>
/// A prefab button's persistent listener (as a Unity prefab stores it): on the live clone, the
/// button calls the named method of target, which Instantiate points at the clone's component.
/// </summary>
public class ButtonCall : MonoBehaviour
{
    /// <summary>
    /// Set on the prefab. On a clone it points at the matching component of that clone.
    /// </summary>
    public Component target;
    /// <summary>
    /// The name of a parameterless method on the target.
    /// </summary>
    public string method;

    public void set(Component target, string method)
    {
        this.target = target;
        this.method = method;
    }

    void Awake()
    {
        // The method is looked up on the target's runtime type at every click. Only a
        // parameterless instance method, public or not, can match.
        GetComponent<Button>().onClick.AddListener(() =>
            target.GetType().GetMethod(method, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance, null, System.Type.EmptyTypes, null).Invoke(target, null));
    }
}

/// <summary>
/// Stand-in for a ToggleGroup (none in the engine stand-in): turning this toggle on turns its
/// sibling toggles off, so one of them is on.
/// </summary>
public class RadioToggle : MonoBehaviour
{
    void Awake()
    {
        var toggle = GetComponent<Toggle>();
        toggle.onValueChanged.AddListener(on =>
        {
            // Turning a toggle off does nothing here, so only a sibling turning on can turn it
            // off.
            if (!on || transform.parent == null) return;
            foreach (Transform sibling in transform.parent)
            {
                var other = sibling.GetComponent<Toggle>();
                // Each sibling's own listener receives false and returns at once, so turning
                // siblings off does not cascade.
                if (other != null && other != toggle) other.isOn = false;
            }
        });
    }
}
