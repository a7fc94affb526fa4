using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

/// <summary>
/// Builds in code the objects that the game's scene holds, each inactive until its fields are set,
/// with blank placeholders named after their role for the art.
/// </summary>
public class Scene
{
    public GameStateManager game;
    public InputManager input;
    public MusicController music;
    public MenuController menu;
    public VictorZoom zoom;
    public CameraShake shake;
    public ReflectionCamScript reflection;
    public Renderer floor;
    public Leader leaderPrefab;

    public static Scene Build()
    {
        SceneManager.Clear();
        var scene = new Scene();

        var floor = Make("Floor", new Vector3(0, -0.5f, 0));
        Box(floor, new Vector3(30, 1, 30));
        scene.floor = Blank(floor, "Floor");
        var rear = Make("Rear wall", new Vector3(0, 1.5f, -15.5f));
        var rearCollider = Box(rear, new Vector3(30, 3, 1));
        var killbox = Make("Killbox", new Vector3(0, -20, 0));
        Box(killbox, new Vector3(200, 10, 200)).isTrigger = true;
        killbox.AddComponent<Killbox>();

        var rig = Make("Camera rig", new Vector3(0, 12, -18));
        rig.transform.rotation = Quaternion.LookRotation(-rig.transform.position);
        scene.zoom = rig.AddComponent<VictorZoom>();
        var mainCamera = Make("Main Camera", Vector3.zero, rig);
        mainCamera.tag = "MainCamera";
        mainCamera.AddComponent<Camera>();
        scene.shake = mainCamera.AddComponent<CameraShake>();
        mainCamera.AddComponent<DepthOfField>();
        var reflectionCamera = Make("Reflection Camera", Vector3.zero);
        reflectionCamera.AddComponent<Camera>();
        scene.reflection = reflectionCamera.AddComponent<ReflectionCamScript>();
        scene.reflection.reflectionSurface = scene.floor;

        var inputObject = Make("Input", Vector3.zero);
        scene.input = inputObject.AddComponent<InputManager>();
        var channels = new InputManager.Channel[4];
        for (var i = 0; i < channels.Length; i++)
        {
            channels[i] = new InputManager.Channel { name = "P" + (i + 1) };
        }
        typeof(InputManager).GetField("channels", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(scene.input, channels);

        var musicObject = Make("Music", Vector3.zero);
        scene.music = musicObject.AddComponent<MusicController>();
        scene.music.layers = new[] { musicObject.AddComponent<AudioSource>(), musicObject.AddComponent<AudioSource>() };
        scene.music.intros = new[] { Clip("Intro 0", 8), Clip("Intro 1", 8) };
        scene.music.masterVolume = 1;

        var menuObject = Make("Menu", Vector3.zero);
        scene.menu = menuObject.AddComponent<MenuController>();
        scene.menu.menuRoot = Make("Menu root", Vector3.zero, menuObject);
        scene.menu.resumeButton = Make("Resume", new Vector3(0, 50, 0), scene.menu.menuRoot).AddComponent<Button>();
        scene.menu.resumeButton.onClick.AddListener(scene.menu.HideMenu);
        scene.menu.quitButton = Make("Quit", new Vector3(0, -50, 0), scene.menu.menuRoot).AddComponent<Button>();
        scene.menu.quitButton.onClick.AddListener(scene.menu.Quit);
        scene.menu.cursor = Make("Cursor", Vector3.zero, scene.menu.menuRoot).AddComponent<Image>();
        var eventSystem = Make("EventSystem", Vector3.zero);
        eventSystem.AddComponent<EventSystem>();

        var details = ScriptableObject.CreateInstance<PlayerDetails>();
        details.stepSounds = Sounds("Step");
        details.deathSounds = Sounds("Death");
        var domino = Make("Domino", Vector3.zero);
        domino.AddComponent<Rigidbody>();
        Box(domino, new Vector3(0.8f, 2, 0.2f)).center = Vector3.up;
        details.dominoPrefab = domino.AddComponent<Domino>();
        details.dominoPrefab.sounds = Sounds("Domino hit");
        details.dominoPrefab.face = Blank(Make("Face", Vector3.up, domino), "Domino face");
        details.dominoPrefab.back = Blank(Make("Back", Vector3.up, domino), "Domino back");
        var feedback = Make("Removal feedback", Vector3.zero);
        details.removalFeedbackPrefab = feedback.AddComponent<RemovalFeedback>();
        feedback.AddComponent<FeedbackRegistry>();
        FeedbackRegistry.bars.Clear();
        details.removalFeedbackPrefab.bar = Blank(Make("Bar", new Vector3(0, 1.5f, 0), feedback), "Bar");
        details.removalFeedbackPrefab.zombieFeedback = Blank(Make("Zombie marker", new Vector3(0, 1.5f, 0), feedback), "Zombie marker");

        var leader = Make("Leader", Vector3.zero);
        leader.AddComponent<Rigidbody>();
        leader.AddComponent<AudioSource>();
        Box(leader, new Vector3(0.8f, 0.8f, 0.8f));
        scene.leaderPrefab = leader.AddComponent<Leader>();
        scene.leaderPrefab.details = details;
        scene.leaderPrefab.maxTrailCount = 20;
        var visual = Make("Visual", Vector3.zero, leader);
        Blank(visual, "Body");
        scene.leaderPrefab.face = Blank(Make("Face", new Vector3(0, 0.2f, 0.4f), visual), "Face");
        Make("Pusher", Vector3.zero, leader);

        var gameObject = Make("Game", Vector3.zero);
        scene.game = gameObject.AddComponent<GameStateManager>();
        scene.game.rearCollider = rearCollider;
        scene.game.playerLeaderPrefab = scene.leaderPrefab;
        scene.game.players = new List<Player>
        {
            new Player { name = "P1", color = new Color32(230, 60, 60, 255), victoryText = new Sprite { name = "P1 wins" } },
            new Player { name = "P2", color = new Color32(60, 90, 230, 255), victoryText = new Sprite { name = "P2 wins" } },
            new Player { name = "P3", color = new Color32(60, 200, 90, 255), victoryText = new Sprite { name = "P3 wins" } },
            new Player { name = "P4", color = new Color32(240, 210, 50, 255), victoryText = new Sprite { name = "P4 wins" } },
        };
        scene.game.radius = 5;
        scene.game.input = scene.input;
        scene.game.music = scene.music;
        scene.game.zoom = scene.zoom;
        scene.game.winnerName = Banner("Winner name", 120);
        scene.game.winMessage = Banner("Win message", -80);
        scene.game.normalWin = new Sprite { name = "Normal win" };
        scene.game.dominatingWin = new Sprite { name = "Dominating win" };
        var noWin = Make("No win", Vector3.zero);
        scene.game.noWin = noWin.AddComponent<Animation>();
        noWin.AddComponent<AudioSource>();

        foreach (var built in new[] { floor, rear, killbox, rig, reflectionCamera, inputObject, musicObject, menuObject, eventSystem, gameObject })
        {
            built.SetActive(true);
        }
        return scene;
    }

    static GameObject Make(string name, Vector3 localPosition, GameObject parent = null)
    {
        var made = new GameObject(name);
        if (parent == null)
        {
            made.SetActive(false);
        }
        made.transform.parent = parent?.transform;
        made.transform.localPosition = localPosition;
        return made;
    }

    static BoxCollider Box(GameObject owner, Vector3 size)
    {
        var box = owner.AddComponent<BoxCollider>();
        box.size = size;
        return box;
    }

    static Renderer Blank(GameObject owner, string role)
    {
        var renderer = owner.AddComponent<Renderer>();
        renderer.sharedMaterial = new Material { name = role };
        return renderer;
    }

    static AudioClip Clip(string name, float length) => new AudioClip { name = name, length = length };

    static SoundSet Sounds(string name)
    {
        var sounds = ScriptableObject.CreateInstance<SoundSet>();
        sounds.clips = new[] { Clip(name + " 1", 0.2f), Clip(name + " 2", 0.2f) };
        return sounds;
    }

    static UISlide Banner(string name, float height)
    {
        var banner = Make(name, new Vector3(-1200, height, 0));
        var slide = banner.AddComponent<UISlide>();
        slide.image = banner.AddComponent<Image>();
        slide.initial = new Vector3(-1200, height, 0);
        slide.enter = new Vector3(-200, height, 0);
        slide.glide = new Vector3(200, height, 0);
        slide.exit = new Vector3(1200, height, 0);
        banner.SetActive(true);
        return slide;
    }
}

/// <summary>
/// Part of the removal feedback prefab: lists each bar made from it, so the host can find a leader's bar.
/// </summary>
public class FeedbackRegistry : MonoBehaviour
{
    public static readonly List<RemovalFeedback> bars = new List<RemovalFeedback>();

    public static RemovalFeedback Of(Leader leader) => bars.FindLast(b => b != null && b.leader == leader);

    void Awake()
    {
        bars.Add(GetComponent<RemovalFeedback>());
    }
}
