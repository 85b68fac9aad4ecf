/*
 * The game's start: builds the splash scene and the game scene in code, as the engine would load
 * them from scene files, with blank placeholders for art and sound, and wires the buttons, toggles
 * and events as a scene would. Register() hands both builders to the SceneManager; loading
 * "Splash" starts the game. Settings (databaseUrl, probeUrl, staffEmails) point the content
 * database, the connection probe and the staff list at this machine; characterIndex picks the
 * player's character, as the scene's inspector value would.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using VIEW;

/// <summary>
/// Shared static state ties the builders together: settings is filled by the caller before a scene
/// loads and is read at build time, and prefabs is set at the start of BuildGame and used as the
/// parent by every template builder it calls. So BuildRoad, Trash, Circle, BuildPlayer and
/// BuildStages only work after that assignment.
/// </summary>
public static class GameScenes
{
    /// <summary>
    /// These names are the keys handed to SceneManager.Register, and Game is also what BuildSplash
    /// gives the splash as the scene to load next, so a rename has to keep every use the same.
    /// </summary>
    public const string Splash = "Splash";
    public const string Game = "Game";

    /// <summary>
    /// Keys use the default ordinal, case-sensitive string comparer, so "ProbeUrl" does not match
    /// the "probeUrl" that Setting asks for. Values are read when a scene is built, not when
    /// Register runs.
    /// </summary>
    public static Dictionary<string, string> settings = new Dictionary<string, string>();

    /// <summary>
    /// One 1x1 sprite with its pivot at the centre stands in for every sprite and image built here,
    /// including the rank lists; it is created once for the class.
    /// </summary>
    static readonly Sprite blank = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f));
    /// <summary>
    /// Templates live under this root, which Node creates inactive, so every template is inactive
    /// in the hierarchy. The host's Find requires activeInHierarchy, so it never picks a template,
    /// only live copies, whose names it also accepts with a "(Clone)" suffix.
    /// </summary>
    static Transform prefabs;

    /// <summary>
    /// Only records the builders; nothing is built until a scene is loaded. Loading Game again runs
    /// BuildGame again, which makes a fresh set of roots and a new prefabs root.
    /// </summary>
    public static void Register()
    {
        SceneManager.Register(Splash, BuildSplash);
        SceneManager.Register(Game, BuildGame);
    }

    /// <summary>
    /// An empty value counts as missing: a settings line "probeUrl=" leaves "" in the dictionary,
    /// and this returns the fallback instead.
    /// </summary>
    static string Setting(string key, string fallback)
    {
        return settings.TryGetValue(key, out var s) && !string.IsNullOrEmpty(s) ? s : fallback;
    }

    #region Object helpers

    /// <summary>
    /// Every node gets a RectTransform, world objects as well as UI. SetParent with false keeps the
    /// node's local position, rotation and scale, and a null parent makes it a scene root. A node
    /// under an inactive parent is inactive in the hierarchy whatever its own flag.
    /// </summary>
    static GameObject Node(string name, Transform parent, bool active = true)
    {
        var go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    /// <summary>
    /// The component sits on its own new child node; callers reach that node through .gameObject or
    /// .transform.
    /// </summary>
    static T Add<T>(string name, Transform parent) where T : Component
    {
        return Node(name, parent).AddComponent<T>();
    }

    static SpriteRenderer SpriteNode(string name, Transform parent)
    {
        var renderer = Add<SpriteRenderer>(name, parent);
        renderer.sprite = blank;
        return renderer;
    }

    static Text Label(string name, Transform parent, string text = "")
    {
        var label = Add<Text>(name, parent);
        label.text = text;
        return label;
    }

    static Image Picture(string name, Transform parent)
    {
        var image = Add<Image>(name, parent);
        image.sprite = blank;
        return image;
    }

    /// <summary>
    /// The caption is a child named "&lt;name&gt; Text" whose text is the name itself, so the
    /// host's screen command lists a button as "Pause Text: Pause", while its tap command must use
    /// the button's own name. With a null onClick the button gets no listener here, and the caller
    /// adds one, as Reward does.
    /// </summary>
    static Button Press(string name, Transform parent, UnityAction onClick)
    {
        var button = Add<Button>(name, parent);
        Label(name + " Text", button.transform, name);
        if (onClick != null)
        {
            button.onClick.AddListener(onClick);
        }
        return button;
    }

    /// <summary>
    /// isOn is set before the listener is attached, so the starting value never calls onChanged;
    /// handlers only see later flips. The listener drops the bool and passes the toggle itself, so
    /// each handler reads toggle.isOn.
    /// </summary>
    static Toggle Switch(string name, Transform parent, bool isOn, UnityAction<Toggle> onChanged)
    {
        var toggle = Add<Toggle>(name, parent);
        toggle.isOn = isOn;
        toggle.onValueChanged.AddListener(on => onChanged(toggle));
        return toggle;
    }

    /// <summary>
    /// The Slider keeps the range and the starting value in its own units. The UISlider added to
    /// the same object gets that slider and the scale factor.
    /// </summary>
    static UISlider Scaled(string name, Transform parent, float min, float max, float value, float scale)
    {
        var slider = Add<Slider>(name, parent);
        slider.minValue = min;
        slider.maxValue = max;
        slider.value = value;
        var scaled = slider.gameObject.AddComponent<UISlider>();
        scaled.slider = slider;
        scaled.scale = scale;
        return scaled;
    }

    // A panel shown and hidden by its UIAnimation; shown panels start shown, the others hidden.
    static UIAnimation Panel(string name, Transform parent, bool isShow)
    {
        // The node's active flag comes from isShow along with the state, so a hidden panel starts
        // both inactive and in IsHide.
        var anim = Node(name, parent, isShow).AddComponent<UIAnimation>();
        anim.state = isShow ? UIAnimation.State.IsShow : UIAnimation.State.IsHide;
        return anim;
    }

    /// <summary>
    /// Tag and layer are set on the whole object, so a second call on the same object overwrites
    /// the first call's values. With height 1, an offset of (0, 0.5) puts the box from the object's
    /// origin to one unit above it, while a zero offset centres it on the origin.
    /// </summary>
    static Collider2D Box(GameObject go, string tag, string layer, Vector2 size, Vector2 offset, bool isTrigger = false)
    {
        var box = go.AddComponent<BoxCollider2D>();
        box.size = size;
        box.offset = offset;
        box.isTrigger = isTrigger;
        go.tag = tag;
        go.layer = LayerMask.NameToLayer(layer);
        return box;
    }

    static ParticleSystem Particles(string name, Transform parent)
    {
        return Add<ParticleSystem>(name, parent);
    }

    /// <summary>
    /// Only a name and a length in seconds are set; the animated character's overrides copy each
    /// clip's name.
    /// </summary>
    static AnimationClip Clip(string name, float length)
    {
        return new AnimationClip() { name = name, length = length };
    }

    static AudioClip Silence(string name)
    {
        // 4410 samples at 44100 Hz in one channel make a clip one tenth of a second long; false
        // means it is not streamed.
        return AudioClip.Create(name, 4410, 1, 44100, false);
    }

    #endregion

    /// <summary>
    /// The root is built inactive and only switched on at the end, so every field that UISplash and
    /// its parts need is set before the object becomes active.
    /// </summary>
    static void BuildSplash()
    {
        var root = Node("Canvas Splash", null, false);
        var splash = root.AddComponent<UISplash>();
        splash.anim = root.AddComponent<UIAnimation>();
        splash.anim.state = UIAnimation.State.IsShow;
        splash.loadingBar = Add<Slider>("Loading Bar", root.transform);
        // A maxValue of 100 makes the bar a percentage.
        splash.loadingBar.maxValue = 100;
        splash.loadingStatus = Label("Loading Status", root.transform);
        // When the splash is done it loads the scene registered under Game, which runs BuildGame.
        splash.nameLoadSceneAsync = Game;
        root.SetActive(true);
    }

    static void BuildGame()
    {
        // Must come first, because the template builders below parent to this root.
        prefabs = Node("Prefabs", null, false).transform;

        // Managers and helpers
        var managers = Node("Managers", null, false).transform;
        // All managers are built under one inactive root and woken together later, so they can
        // first be wired to each other and to the UI in any order.
        var game = Add<GameUIManager>("GameUIManager", managers);
        var ui = Add<UIManager>("UIManager", managers);
        // The music AudioSource sits on the UIManager's own object, and the same instance is given
        // to the SpectrumHelper below, so the spectrum follows whatever the music plays.
        ui.musicAudioSource = ui.gameObject.AddComponent<AudioSource>();
        ui.soundAudioSource = Add<AudioSource>("Sound", ui.transform);
        ui.sounds = new List<AudioClip> { Silence("sfx_achievement_unlocked"), Silence("sfx_highscore"), Silence("sfx_bombexplode") };
        // The data folder is "Data" beside the directory of the assembly that holds this class,
        // not under persistentDataPath.
        ui.dataFolder = Path.Combine(Path.GetDirectoryName(typeof(GameScenes).Assembly.Location), "Data");
        Add<AssetBundlesHelper>("AssetBundlesHelper", managers);
        Add<ConnectionHelper>("ConnectionHelper", managers).probeUrl = Setting("probeUrl", "http://google.com");
        var firebase = Add<FirebaseHelper>("FirebaseHelper", managers);
        // The host sets Application.persistentDataPath from its settings before Register and the
        // first load, so the default contents.json path already follows that setting when this
        // runs.
        firebase.url = Setting("databaseUrl", Path.Combine(Application.persistentDataPath, "contents.json"));
        firebase.initializeAtStart = true;
        var facebook = Add<FacebookHelper>("FacebookHelper", managers);
        facebook.initAtStart = true;
        facebook.emailAdminList = Setting("staffEmails", "staff@example.com").Split(',').Select(x => x.Trim()).ToList();
        Add<ZenAdManager>("ZenAdManager", managers);
        Add<AnalyticsHelper>("AnalyticsHelper", managers);
        var helper = Add<GameHelper>("GameHelper", managers);
        helper.androidAppId = "com.game.app";
        Add<AppsFlyerHelper>("AppsFlyerHelper", managers);
        Add<TapStreamHelper>("TapStreamHelper", managers);
        Add<ApplovinHelper>("ApplovinHelper", managers);
        var life = Add<LifeCountdownHelper>("LifeCountdownHelper", managers);
        var spectrum = Add<SpectrumHelper>("SpectrumHelper", managers);
        spectrum.audioSource = ui.musicAudioSource;

        // Each built-in track's index matches its position in the list, and its id, source and
        // note share one key.
        game.builtInTracks = new List<Track>
        {
            new Track() { index = 0, id = "track0", name = "First Light", source = "track0", note = "track0", isPublished = true },
            new Track() { index = 1, id = "track1", name = "Night Drive", source = "track1", note = "track1", isPublished = true },
            new Track() { index = 2, id = "track2", name = "Last Step", source = "track2", note = "track2", isPublished = true },
        };

        // World
        var world = Node("World", null, false).transform;
        // The map, the player and the rhythm particles live under Game Content, which is switched
        // off at the end of BuildGame.
        var content = Node("Game Content", world);
        game.gameContent = content;
        var map = Add<MapRegenaration>("Map", content.transform);
        var player = BuildPlayer(content.transform);
        map.player = player;
        // int.Parse throws on a value that is not a whole number, which stops the build. The value
        // indexes allCharacters as set in BuildPlayer, which holds two entries: 0 for the plain
        // ball and 1 for the animated one.
        player.characterIndex = int.Parse(Setting("characterIndex", "0"));
        // Every rhythm event from the spectrum calls ScalePlayer with 0.8.
        spectrum.OnRhythm.AddListener(() => player.ScalePlayer(0.8f));
        map.mapPrefabs = BuildRoad();
        map.cornerPrefabs = Add<MapCorner>("Corner", prefabs);
        map.cornerPrefabs.bottom = SpriteNode("Bottom", map.cornerPrefabs.transform).transform;
        map.cornerPrefabs.top = SpriteNode("Top", map.cornerPrefabs.transform).transform;
        // The corner's two ends join a small road to the turns before and after it.
        Box(map.cornerPrefabs.bottom.gameObject, "map", "Map Layer", Vector2.one, Vector2.zero);
        Box(map.cornerPrefabs.top.gameObject, "map", "Map Layer", Vector2.one, Vector2.zero);
        map.jumpPrefab = Add<MapJumpBorder>("Jump Border", prefabs);
        map.jumpPrefab.child = SpriteNode("Border", map.jumpPrefab.transform).transform;
        // The border stands half a unit before the road after a jump: a landing margin for an early tap.
        Box(map.jumpPrefab.child.gameObject, "map", "Map Layer", new Vector2(1, 0.5f), new Vector2(0, 0.25f));
        // Three trash templates, each holding four sprites.
        map.trashObjPrefabs = new[] { Trash("Trash 0"), Trash("Trash 1"), Trash("Trash 2") };
        map.defaultCheckpointColor = Color.white;
        map.doneCheckpointColor = Color.yellow;
        var rhythm = Particles("Rhythm Particles", content.transform);
        spectrum.particleList.Add(rhythm);

        // An orthographic size of 5 shows 10 world units from top to bottom. The camera sits at z
        // -10, in front of objects at z 0, and the MainCamera tag lets Camera.main find it.
        var cam = Add<Camera>("Main Camera", world);
        cam.tag = "MainCamera";
        cam.orthographic = true;
        cam.orthographicSize = 5;
        cam.transform.position = new Vector3(0, 2, -10);
        var follow = cam.gameObject.AddComponent<CameraFollow>();
        follow.target = player;
        follow.zoomSizes = new float[] { 8, 7.5f, 8.5f, 9 };

        var background = SpriteNode("Background", world);
        var bgColor = background.gameObject.AddComponent<BGColorHelper>();
        bgColor.bgColors = new[] { new Color(0.1f, 0.1f, 0.3f), new Color(0.3f, 0.1f, 0.2f), new Color(0.1f, 0.3f, 0.2f) };
        bgColor.lightColors = new[] { new Color(0, 1, 1), new Color(1, 0, 1), Color.yellow };
        bgColor.waitTime = 5;
        bgColor.animateTime = 2;

        // UI
        var canvas = Node("Canvas", null, false).transform;
        ((RectTransform)canvas).sizeDelta = new Vector2(720, 1280);
        game.status = Label("Status", canvas);
        helper.clientVersionText = Label("Version", canvas);
        BuildStages(canvas, game);
        game.lifeCanvasMenuTop = Panel("Life Top", canvas, true);
        var top = game.lifeCanvasMenuTop.transform;
        life.lifeText = Label("Life", top);
        BuildGamePlay(canvas, game, map, player);
        BuildSettings(canvas, map, player, spectrum, ui);
        game.touchPanel = Node("Touch Panel", canvas, false);
        game.touchPanel.AddComponent<TouchPanelEventScript>();
        // BuildPopups runs after the stages, game play, settings and touch panel, so its popups
        // and toast come later among the canvas's children; Unity UI draws later siblings on top.
        BuildPopups(canvas, game);
        // The lambda reads game.popupIAP when tapped, not when built, so it finds the popup that
        // BuildPopups stored; the button sits in the Life Top panel.
        Press("Get Lifes", top, () => game.popupIAP.Show());

        // Awake runs as each part becomes active: managers first, as the scene orders them.
        managers.gameObject.SetActive(true);
        // Activating a root makes all of its active children active in the hierarchy at once.
        canvas.gameObject.SetActive(true);
        world.gameObject.SetActive(true);
        // GamePlay and Game Content were active when their roots switched on, so their components
        // have woken once; turning them off here makes them start hidden.
        game.gamePlayCanvas.SetActive(false);
        content.SetActive(false);
    }

    static MapChild BuildRoad()
    {
        // The road template itself carries a trigger box on the Default layer, raised half a unit,
        // while the solid parts below use Map Layer.
        var road = Add<MapChild>("Road v2", prefabs);
        var t = road.transform;
        Box(road.gameObject, "map", "Default", Vector2.one, new Vector2(0, 0.5f), true);
        // A part without a tag gets no collider, as with the Star. centred puts the box on the
        // part's origin; otherwise the box sits above it. Every part starts inactive.
        GameObject Part(string name, string tag, bool centred)
        {
            var part = SpriteNode(name, t).gameObject;
            if (tag != null)
            {
                Box(part, tag, "Map Layer", Vector2.one, centred ? Vector2.zero : new Vector2(0, 0.5f));
            }
            part.SetActive(false);
            return part;
        }
        // The segment group starts inactive, with its Sprite and Body children active inside it,
        // so switching the group on shows the sprite and its collider together. The sprite size
        // and the box share the given width: 1 for Normal and 0.5 for Small.
        GameObject Segment(string name, float width)
        {
            var part = Node(name, t, false);
            SpriteNode("Sprite", part.transform).size = new Vector2(width, 1);
            Box(Node("Body", part.transform), "map", "Map Layer", new Vector2(width, 1), new Vector2(0, 0.5f));
            return part;
        }
        road.action = Part("Action", "map", true);
        road.star = Part("Star", null, true);
        road.upright = Part("Up Right", "map", true);
        road.upleft = Part("Up Left", "map", true);
        road.rightup = Part("Right Up", "map", true);
        road.leftup = Part("Left Up", "map", true);
        road.normal = Segment("Normal", 1);
        road.small = Segment("Small", 0.5f);
        // Start and End share the "start map" tag; Jump is tagged "jump", and its box sits above
        // its origin.
        road.start = Part("Start", "start map", true);
        road.end = Part("End", "start map", true);
        road.jump = Part("Jump", "jump", false);
        return road;
    }

    static TrashChild Trash(string name)
    {
        var trash = Add<TrashChild>(name, prefabs);
        // The child sprites are named "Trash 0" to "Trash 3".
        trash.trashes = Enumerable.Range(0, 4).Select(i => SpriteNode("Trash " + i, trash.transform)).ToArray();
        return trash;
    }

    static CircleEfx Circle(string name)
    {
        var efx = Add<CircleEfx>(name, prefabs);
        efx.sprite = efx.gameObject.AddComponent<SpriteRenderer>();
        return efx;
    }

    /// <summary>
    /// The player gets a Rigidbody2D and a centred half-unit box tagged "Player". The effect,
    /// toast, character and trail templates go under prefabs, while the completed effect and the
    /// two lights are live objects under the given parent.
    /// </summary>
    static PlayerController BuildPlayer(Transform parent)
    {
        var player = Add<PlayerController>("Player", parent);
        player.gameObject.AddComponent<Rigidbody2D>();
        Box(player.gameObject, "Player", "Default", new Vector2(0.5f, 0.5f), Vector2.zero);
        player.perfectEfxPrefab = Circle("Perfect Efx");
        player.normalEfxPrefab = Circle("Normal Efx");
        player.starEfxPrefab = Circle("Star Efx");

        var move = Add<ObjectMoveEfx>("Move Efx", prefabs);
        move.gameObject.AddComponent<Animator>();
        move.gameObject.AddComponent<TrailRenderer>();
        move.zoomClips = new[] { Clip("Zoom", 0.5f) };
        move.star = SpriteNode("Star", move.transform);
        move.circle = SpriteNode("Circle", move.transform);
        player.objMoveEfxPrefab = move;

        var toast = Add<ToastPerfect>("Toast Perfect", prefabs);
        toast.message = Label("Perfect Text", toast.transform);
        player.toastPerfectPrefab = toast;
        player.completedEfx = Particles("Completed Efx", parent);
        player.dynLightGradient = Add<DynamicLight2D.DynamicLight>("Light Gradient", parent);
        player.dynLightNoGradient = Add<DynamicLight2D.DynamicLight>("Light No Gradient", parent);

        var character = Add<DefaultCharacter>("Ball", prefabs);
        character.playerMain = SpriteNode("Main", character.transform).transform;
        character.playerDir = Node("Direction", character.transform).transform;
        character.playerEfx = SpriteNode("Efx", character.transform).transform;
        character.moveParticle = Particles("Move Particle", character.transform);
        character.jumpParticle = Particles("Jump Particle", character.transform);
        character.deadParticle = Particles("Dead Particle", character.transform);

        var animated = Add<TestAnimationCharacter>("Animated Ball", prefabs);
        animated.gameObject.AddComponent<Animator>();
        // The clip order must match CharacterState, because each override's state is the clip's
        // position cast to that enum: Idle 0 is IDLE, Move 1 is MOVE, Jump 2 is JUMP and Die 3 is
        // DIE.
        var clips = new[] { Clip("Idle", 1), Clip("Move", 1), Clip("Jump", 0.5f), Clip("Die", 0.5f) };
        animated.baseController = new RuntimeAnimatorController(clips);
        animated.clipOverrides = clips.Select((c, i) => new AnimationClipOverride() { state = (CharacterState)i, clipNamed = c.name, overrideWith = c }).ToArray();
        animated.playerMain = SpriteNode("Main", animated.transform).transform;
        animated.playerDir = Node("Direction", animated.transform).transform;
        animated.playerEfx = SpriteNode("Efx", animated.transform).transform;
        animated.moveParticle = Particles("Move Particle", animated.transform);
        animated.jumpParticle = Particles("Jump Particle", animated.transform);
        animated.deadParticle = Particles("Dead Particle", animated.transform);
        // This order is what characterIndex picks from.
        player.allCharacters = new[] { character.gameObject, animated.gameObject };

        var trail = Add<DefaultTrail>("Trail", prefabs);
        trail.trail = trail.gameObject.AddComponent<TrailRenderer>();
        trail.sprite = SpriteNode("Head", trail.transform);
        player.allTrails = new[] { trail.gameObject };
        return player;
    }

    static void BuildStages(Transform canvas, GameUIManager game)
    {
        // The stage list, its scroll snap and its page buttons all sit on the one Stages panel,
        // which starts shown.
        game.stagesCanvas = Panel("Stages", canvas, true);
        var stages = game.stagesCanvas.gameObject.AddComponent<StageListView>();
        var snap = stages.gameObject.AddComponent<HorizontalScrollSnap>();
        stages.uiListView = snap;
        // On each page change the list is first told it is no longer changing, then asked for the
        // current stage, in that order.
        snap.onPageChanged.AddListener(page =>
        {
            stages.IsChanging(false);
            stages.GetCurrentStage();
        });

        // The stage card is a template. The scroll snap gets it as its detail view, and tapping
        // the card calls its Click.
        var card = Add<StageView>("Stage", prefabs);
        card.numbText = Label("Numb", card.transform);
        card.titleText = Label("Title", card.transform);
        card.isLocked = Label("Lock", card.transform);
        card.imageGroup = Node("Image Group", card.transform);
        card.image = Picture("Image", card.imageGroup.transform);
        card.imageLoad = Picture("Load", card.imageGroup.transform);
        // The load picture starts empty, with fillAmount 0.
        card.imageLoad.fillAmount = 0;
        card.imageTimer = Picture("Timer", card.imageGroup.transform);
        card.imageRank = Picture("Rank", card.imageGroup.transform);
        // All four rank images are the blank sprite.
        card.listRanks = Enumerable.Range(0, 4).Select(i => blank).ToList();
        var tap = card.gameObject.AddComponent<Button>();
        tap.onClick.AddListener(card.Click);
        snap.detailView = card.gameObject;

        var t = stages.transform;
        Press("Next Page", t, snap.NextScreen);
        Press("Previous Page", t, snap.PreviousScreen);
        Press("Sign In", t, game.SignIn);
        Press("Track Editor", t, game.OpenTrackEditor);
        // These lambdas look up GameUIManager.MesBox, GameHelper.instance and
        // FacebookHelper.instance when tapped, so the managers only have to exist by then, not at
        // build time.
        Press("Reset Data", t, () => GameUIManager.MesBox.ResetData());
        Press("Rate", t, () => GameHelper.instance.Rate());
        Press("Feedback", t, () => GameHelper.instance.Feedback());
        Press("Facebook Share", t, () => FacebookHelper.instance.Share(ok => UILogView.Log("[Share] " + ok), "https://example.com/game", Application.productName, GameHelper.instance.shareDescription, null));
        Press("Facebook Invite", t, () => FacebookHelper.instance.Invite(ok => UILogView.Log("[Invite] " + ok)));
        // Logout signs out of Facebook, then out of Firebase, then resets the game data with
        // false, in that order.
        Press("Facebook Logout", t, () =>
        {
            FacebookHelper.instance.Logout();
            FirebaseHelper.SignOut();
            GameUIManager.instance.ResetGameData(false);
        });
    }

    static void BuildGamePlay(Transform canvas, GameUIManager game, MapRegenaration map, PlayerController player)
    {
        var play = Node("GamePlay", canvas);
        game.gamePlayCanvas = play;
        ((RectTransform)play.transform).sizeDelta = new Vector2(720, 1280);
        // Toasts is an empty node under GamePlay.
        Node("Toasts", play.transform);
        var scoreAnim = Panel("Score", play.transform, true);
        var score = scoreAnim.gameObject.AddComponent<ToastScore>();
        score.anim = scoreAnim;
        score.message = Label("Score Text", score.transform);
        var progress = Add<ProcessSliderHelper>("Progress", play.transform);
        progress.slider = progress.gameObject.AddComponent<Slider>();
        progress.slider.maxValue = 100;
        progress.sliderHandle = Node("Handle", progress.transform).transform;
        map.checkPointSlider = progress;
        // Range(1, 3) yields 1, 2 and 3, which gives three checkpoint pictures on the progress
        // bar.
        map.checkPoints = Enumerable.Range(1, 3).Select(i => Picture("Checkpoint " + i, progress.transform)).ToList();
        Press("Pause", play.transform, player.Pause);
        Press("Resume", play.transform, player.Resume);
    }

    static void BuildSettings(Transform canvas, MapRegenaration map, PlayerController player, SpectrumHelper spectrum, UIManager ui)
    {
        var t = Node("Settings", canvas).transform;
        // Autoplay is the only setting that starts off. Because Switch attaches its listener after
        // setting isOn, none of these handlers runs at build.
        Switch("Autoplay", t, false, player.CheckAutoPlay);
        Switch("Trash", t, true, map.ToogleTrash);
        Switch("Light", t, true, map.ToggleLight);
        Switch("Toast Perfect", t, true, player.ToggleOnToastPerfect);
        Switch("Road Coroutine", t, true, map.ToggleDOupdateRoadCoroutine);
        Switch("Rhythm", t, true, spectrum.ToggleOnActionOnRhythm);
        // Latency runs from -500 to 500 starting at 0, and Speed runs from 50 to 300 starting at
        // 135; both use scale 0.001.
        ui.latencySlider = Scaled("Latency", t, -500, 500, 0, 0.001f);
        map.speedSlider = Scaled("Speed", t, 50, 300, 135, 0.001f);
    }

    static void BuildPopups(Transform canvas, GameUIManager game)
    {
        // Each popup is a hidden Panel; its popup component is added to the same object and given
        // that panel's UIAnimation as anim.
        var overAnim = Panel("Popup GameOver", canvas, false);
        var over = overAnim.gameObject.AddComponent<PopupGameOver>();
        over.anim = overAnim;
        var t = over.transform;
        over.title = Label("GameOver Title", t);
        over.rankImage = Picture("Rank", t);
        over.processSlide = Add<Slider>("Process", t);
        over.processSlide.maxValue = 100;
        over.processText = Label("Process Text", t);
        over.note = Label("GameOver Note", t);
        // This button gets no direct listener. Reward makes a tap ask for an ad and ties Reborn to
        // the ad's finished event, while the Reborn button below calls Reborn directly.
        over.buttonRebornByAds = Press("Reborn By Ad", t, null);
        Reward(over.buttonRebornByAds, "rewardedVideo", game.Reborn);
        over.timerRebornByAds = Picture("Timer Reborn By Ad", t);
        over.buttonRebornByNone = Press("Reborn", t, game.Reborn);
        over.timerRebornByNone = Picture("Timer Reborn", t);
        over.buttonBack = Press("Back", t, game.BackToMenu);
        over.buttonRestart = Press("Restart", t, game.Restart);
        over.buttonShare = Press("Share", t, game.Share);
        over.buttonNext = Press("Next", t, game.Next);
        over.rankImageList = Enumerable.Range(0, 4).Select(i => blank).ToList();
        over.listString = new[] { "Great", "Awesome", "Amazing" };
        // A second PresentAdReward, in the "video" zone, sits on the popup itself; its finished
        // and skipped events both call ResetDieCount.
        over.adsSkip = over.gameObject.AddComponent<PresentAdReward>();
        over.adsSkip.zoneId = "video";
        over.adsSkip.OnFinishedEvent.AddListener(over.ResetDieCount);
        over.adsSkip.OnSkippedEvent.AddListener(over.ResetDieCount);
        // A tap on the popup halves the reborn countdown.
        overAnim.gameObject.AddComponent<Button>().onClick.AddListener(over.RemoveRebornCountdown);
        game.popupGameOver = over;

        var boxAnim = Panel("Popup MesBox", canvas, false);
        var box = boxAnim.gameObject.AddComponent<PopupMesBox>();
        box.anim = boxAnim;
        t = box.transform;
        box.contentAnim = Node("Content", t).AddComponent<UIAnimation>();
        box.title = Label("MesBox Title", t);
        box.note = Label("MesBox Note", t);
        // Press with null adds no listener to these four buttons.
        box.okButton = Press("OK", t, null);
        box.downloadButton = Press("Download", t, null);
        box.closeButton = Press("Close", t, null);
        box.cancelButton = Press("Cancel", t, null);
        box.watchAdsToUnlockButton = Press("Watch Ad To Unlock", t, null);
        Reward(box.watchAdsToUnlockButton, "rewardedVideo", game.RewardUnlock);
        box.watchAdsToGetLifesButton = Press("Watch Ad To Get Lifes", t, null);
        Reward(box.watchAdsToGetLifesButton, "rewardedVideo", game.RewardLifes);
        game.mesBox = box;

        var iapAnim = Panel("Popup IAP", canvas, false);
        var iap = iapAnim.gameObject.AddComponent<PopupIAP>();
        iap.anim = iapAnim;
        t = iap.transform;
        iap.titleText = Label("IAP Title", t);
        iap.watchAdLifeTitle = Label("Ad Life Title", t);
        iap.watchAdLifePrice = Label("Ad Life Price", t);
        iap.buttonRemoveAds = Press("Remove Ads", t, null).gameObject;
        // The IAP popup's Watch Ad button gives the same RewardLifes as the message box's button.
        Reward(Press("Watch Ad", t, null), "rewardedVideo", game.RewardLifes);
        Press("Close IAP", t, () => iap.anim.Hide());
        game.popupIAP = iap;

        var editorAnim = Panel("Popup Track Editor", canvas, false);
        var editor = editorAnim.gameObject.AddComponent<PopupTrackEditor>();
        editor.anim = editorAnim;
        t = editor.transform;
        // The host's type command finds these fields by name, and several names have more than one
        // word. For example, "type Track Name Hello World" tries "Track Name Hello World", then
        // "Track Name Hello", then matches "Track Name" and sets its text to "Hello World".
        editor.trackIndex = Add<InputField>("Track Index", t);
        editor.trackId = Add<InputField>("Track Id", t);
        editor.trackName = Add<InputField>("Track Name", t);
        editor.trackUrlAudio = Add<InputField>("Track Url Audio", t);
        editor.trackUrlMidi = Add<InputField>("Track Url Midi", t);
        editor.trackUpdateTime = Label("Track Update Time", t);
        // Published is a bare Toggle with no listener.
        editor.trackIsPublished = Add<Toggle>("Track Published", t);
        editor.trackDel = Press("Track Delete", t, editor.Delete);
        editor.trackSave = Press("Track Save", t, editor.Save);
        editor.trackPreview = Press("Track Preview", t, editor.Preview);
        Press("Close Editor", t, () => editor.anim.Hide());
        game.popupTrackEditor = editor;

        // The toast is the canvas's last child, and both it and its Loading node start inactive.
        var toast = Add<ToastView>("Toast", canvas);
        toast.message = Label("Toast Text", toast.transform);
        toast.loading = Node("Loading", toast.transform, false);
        toast.gameObject.SetActive(false);
        game.toast = toast;
    }

    // A rewarded-video button: tapping it asks for an ad in its zone; a finished ad gives the reward.
    static void Reward(Button button, string zone, UnityAction reward)
    {
        // The ad component goes on the button's own object. This wires only OnFinishedEvent to the
        // reward, and the tap's listener is added after any listener the button already has.
        var ad = button.gameObject.AddComponent<PresentAdReward>();
        ad.zoneId = zone;
        ad.OnFinishedEvent.AddListener(reward);
        button.onClick.AddListener(ad.ShowAdsReward);
    }
}
