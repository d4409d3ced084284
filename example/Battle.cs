// The host's part of the game: lays out a battle scene as the Unity scene would, and plays it in a terminal.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Battle
{
    /// <summary>
    /// The scenes Layout can build. A scene's index here becomes the manager's gamemode (Ensoku 0,
    /// Undokai 1, Taifu 2), and Main's scene loader treats any other name as the end of play.
    /// </summary>
    public static readonly string[] Scenes = { "Ensoku", "Undokai", "Taifu" };
    /// <summary>
    /// Set anew by each Layout. Status reads the current manager through it, so it always follows
    /// the scene laid out last.
    /// </summary>
    public static NewGameManager Manager;
    /// <summary>
    /// Keeps the wind chime's controller so other code can reach it without going through a manager
    /// field.
    /// </summary>
    public static huulinController Huulin;
    /// <summary>
    /// Every label made by Label for the current scene, in the order made. Main prints each one
    /// whose shown text changes, so Layout must replace this list before its first Label call.
    /// </summary>
    static List<Text> texts;

    // The battle scene of that name: its objects, each script's [SerializeField] fields set by name.
    public static void Layout(string scene)
    {
        // A fresh list, so the labels of a scene that was laid out earlier stop being printed.
        texts = new List<Text>();
        GameObject se = new GameObject("SEManeger");
        // Each property name of the anonymous object must match a field of the script, so
        // shorthand such as seManeger below sets the field seManeger. This one sound manager is
        // shared by every script that plays effects.
        SEManeger seManeger = Serialize(se.AddComponent<SEManeger>(), new
        {
            audioSource = se.AddComponent<AudioSource>(),
            shotP = Clip("shot"), damageE = Clip("damage"), dodon = Clip("dodon"),
            kumori = Clip("kumori"), ame = Clip("ame"), hare = Clip("hare"), himeiP = Clip("himeiP"), himeiE = Clip("himeiE"),
        });
        // Made before the dolls so that their newGameManager fields can point at it. Its own
        // fields are set last, once every object it refers to exists.
        Manager = new GameObject("GameManager").AddComponent<NewGameManager>();

        // The player stands at z -3 and the rain doll and wind chime at z 5. Unrotated, the
        // player's forward is +z, so its shots head toward them.
        PlayerController player = Body("Player", new Vector3(0, -6.8f, -3)).AddComponent<PlayerController>();
        Serialize(player, new { bullet = Bullet("PlayerBullet"), superBullet = Bullet("SuperBullet"), seManeger, newGameManager = Manager });
        EnemyController enemy = Body("Ame", new Vector3(0, -8, 5)).AddComponent<EnemyController>();
        Serialize(enemy, new { bullet = Bullet("EnemyBullet"), seManeger, newGameManager = Manager });
        Huulin = Serialize(Body("Huulin", new Vector3(0, -3, 5)).AddComponent<huulinController>(), new { seManeger, newGameManager = Manager, L = 3.0f });

        GameObject atama = new GameObject("Atama");
        atama.transform.position = new Vector3(0, -5.8f, -3);
        atama.AddComponent<AtamaScript>();
        SkinnedMeshRenderer skin = player.gameObject.AddComponent<SkinnedMeshRenderer>();
        // Four slots in this order. The face is slot 3, the slot that the tests expect the smile
        // material to take in the fine-weather ending.
        skin.materials = new[] { new Material { name = "body" }, new Material { name = "hair" }, new Material { name = "eyes" }, new Material { name = "face" } };
        Camera camera = new GameObject("Camera").AddComponent<Camera>();
        camera.transform.position = new Vector3(0, -5, -10);
        camera.gameObject.AddComponent<Skybox>().material = new Material { name = "sky" };
        AudioSource bgm = new GameObject("BGM").AddComponent<AudioSource>();
        bgm.clip = Clip("battleBGM");
        // Both labels start shown but empty, and the manager gets each one both as a Text and as
        // its GameObject.
        Text hukidashi = Label("Hukidashi", string.Empty, true), endText = Label("EndPanel", string.Empty, true);

        // The manager's fields, set by name. gamemode is the scene's index in Scenes, so a name
        // not in that list gives -1. The weather labels start hidden.
        Serialize(Manager, new
        {
            gamemode = Array.IndexOf(Scenes, scene), playerController = player, enemyController = enemy,
            kahanshinP = new GameObject("KahanshinP"), kahanshinE = new GameObject("KahanshinE"),
            sliderP = Slider("SliderP", 100), sliderE = Slider("SliderE", 100), sliderW = Slider("SliderW", 1),
            pintiImage = new GameObject("PintiImage").AddComponent<Image>(), pintiButton = new GameObject("PintiButton"),
            timeText = Label("TimeText", string.Empty, true), text = Label("Text", string.Empty, true), seManeger, camera,
            hukidashi = hukidashi.gameObject, hukidashiText = hukidashi,
            hareText = Label("HareText", "はれ", false).gameObject, ameText = Label("AmeText", "あめ", false).gameObject,
            kumoriText = Label("KumoriText", "くもり", false).gameObject, child = Label("Child", string.Empty, true).gameObject,
            hareMaterial = new Material { name = "hareSky" }, ameMaterial = new Material { name = "ameSky" }, kumoriMaterial = new Material { name = "kumoriSky" },
            endText, endPanel = endText.gameObject, panel = new GameObject("Panel"),
            bgm, hareBGM = Clip("hareBGM"), ameBGM = Clip("ameBGM"),
            atama, skinnedMeshRenderer = skin, smileMaterial = new Material { name = "smile" },
        });
    }

    /// <summary>
    /// Copies each property of fields into the script's field of the same name by reflection. A
    /// name the script lacks makes Member return null, so the SetValue call throws
    /// NullReferenceException. Returns the script so a layout can add and set it in one expression.
    /// </summary>
    static T Serialize<T>(T script, object fields)
    {
        foreach (PropertyInfo field in fields.GetType().GetProperties())
        {
            Member(script, field.Name).SetValue(script, field.GetValue(fields));
        }
        return script;
    }

    static AudioClip Clip(string name) => new AudioClip { name = name };

    /// <summary>
    /// A floating doll whose gravity stays off until code such as Drop turns it on. Its radius of
    /// 0.7 meets a bullet's 0.25 when, in the stub host, their centres come closer than 0.95.
    /// </summary>
    static GameObject Body(string name, Vector3 position)
    {
        GameObject body = new GameObject(name);
        body.transform.position = position;
        body.AddComponent<Rigidbody>().useGravity = false;
        body.AddComponent<CapsuleCollider>().radius = 0.7f;
        return body;
    }

    // A prefab: kept inactive, out of the scene.
    static GameObject Bullet(string tag)
    {
        // Name and tag are both the given tag. The tag is what trigger handlers test:
        // PlayerController, for one, takes damage only from "EnemyBullet".
        GameObject bullet = new GameObject(tag) { tag = tag };
        bullet.AddComponent<Rigidbody>();
        CapsuleCollider collider = bullet.AddComponent<CapsuleCollider>();
        collider.radius = 0.25f;
        // A trigger, so the host reports it meeting any collider, including the dolls, which are
        // not triggers.
        collider.isTrigger = true;
        // Inactive, so the host sends it no messages and leaves it out of physics and triggers.
        // Clones made by Instantiate start active.
        bullet.SetActive(false);
        return bullet;
    }

    /// <summary>
    /// sliderW gets maxValue 1 and the others get 100. The stub clamps every value into the range 0
    /// to maxValue.
    /// </summary>
    static Slider Slider(string name, float maxValue)
    {
        Slider slider = new GameObject(name).AddComponent<Slider>();
        slider.maxValue = maxValue;
        return slider;
    }

    /// <summary>
    /// A label made with shown false is inactive, so Main prints it as empty until something
    /// activates it.
    /// </summary>
    static Text Label(string name, string text, bool shown)
    {
        Text label = new GameObject(name).AddComponent<Text>();
        label.text = text;
        label.gameObject.SetActive(shown);
        texts.Add(label);
        return label;
    }

    /// <summary>
    /// Typed characters that become key presses. Characters are lowercased first, so X and x both
    /// press X; any other character is dropped.
    /// </summary>
    static readonly Dictionary<char, KeyCode> Keys = new Dictionary<char, KeyCode>
    {
        [' '] = KeyCode.Space, ['x'] = KeyCode.X, ['r'] = KeyCode.R, ['s'] = KeyCode.S, ['\u001b'] = KeyCode.Escape,
    };

    // Plays the scene named on the command line (Ensoku when none is) at about 60 frames a second.
    public static void Main(string[] args)
    {
        // Cleared by the scene loader when a name outside Scenes is loaded, which ends the frame
        // loop.
        bool running = true;
        Host.SceneLoader = name =>
        {
            if (Array.IndexOf(Scenes, name) >= 0)
            {
                Layout(name);
            }
            else
            {
                Console.WriteLine($"\"{name}\" has no scene in this project: the end.");
                running = false;
            }
        };
        // LoadScene only records the name, and this zero-length frame carries out the load, so the
        // scene is laid out before the clock starts. If the first name is outside Scenes, play
        // stops before any frame is timed.
        SceneManager.LoadScene(args.Length > 0 ? args[0] : "Ensoku");
        Host.Frame(0);

        ConcurrentQueue<char> typed = new ConcurrentQueue<char>();
        // Reads keys on its own thread so that the frame loop never waits for input; the queue is
        // the only state the two threads share. With redirected input, Console.Read returns -1 at
        // end of input and the thread ends. Being a background thread, it never keeps the process
        // alive.
        new Thread(() =>
        {
            for (int c; (c = Console.IsInputRedirected ? Console.Read() : Console.ReadKey(true).KeyChar) >= 0;)
            {
                typed.Enqueue(char.ToLower((char)c));
            }
        }) { IsBackground = true }.Start();

        Dictionary<Text, string> shown = new Dictionary<Text, string>();
        Stopwatch clock = Stopwatch.StartNew();
        double last = 0, lastLine = 0;
        while (running)
        {
            // Each frame's time comes from the stopwatch, not from this sleep, so any oversleep is
            // passed on to the game.
            Thread.Sleep(16);
            while (typed.TryDequeue(out char c))
            {
                if (Keys.TryGetValue(c, out KeyCode key))
                {
                    // Press comes before Frame, so the key counts as newly pressed in the frame
                    // that follows. The host keeps presses in a set, so repeats within one frame
                    // give one press.
                    Host.Press(key);
                }
            }
            double now = clock.Elapsed.TotalSeconds;
            Host.Frame((float)(now - last));
            last = now;
            foreach (Text text in texts)
            {
                // An inactive label reads as empty, and line breaks become " / " so that each
                // label fits on one line: "A\nB" prints as "[Name] A / B". A label is printed only
                // when this differs from what was printed for it last, starting from empty.
                string seen = text.gameObject.activeSelf ? text.text.Replace("\n", " / ") : string.Empty;
                if (shown.GetValueOrDefault(text, string.Empty) != seen)
                {
                    shown[text] = seen;
                    Console.WriteLine($"[{text.gameObject.name}] {seen}");
                }
            }
            // The status line comes at most once a second of real time, whatever the frame rate.
            if (now - lastLine >= 1.0)
            {
                lastLine = now;
                Console.WriteLine(Status());
            }
        }
    }

    /// <summary>
    /// Reads the manager's fields by name on each call. P and E are shown as whole numbers, W to
    /// two decimals.
    /// </summary>
    static string Status()
    {
        Slider Get(string field) => Field<Slider>(Manager, field);
        return $"P {Get("sliderP").value:F0}  E {Get("sliderE").value:F0}  W {Get("sliderW").value:F2}"
            + $"  pinch {Field<Image>(Manager, "pintiImage").color.a:F2}  camera {Field<Camera>(Manager, "camera").transform.position}"
            + $"  rain doll {Field<EnemyController>(Manager, "enemyController").transform.position}";
    }

    /// <summary>
    /// Reads a field by name. A missing name gives a NullReferenceException, and a value not of
    /// type T gives an InvalidCastException.
    /// </summary>
    public static T Field<T>(object script, string name) => (T)Member(script, name).GetValue(script);

    /// <summary>
    /// Finds an instance field, public or not, on the runtime type. A private field declared only
    /// in a base class is not found, so such a name gives null.
    /// </summary>
    static FieldInfo Member(object script, string name) =>
        script.GetType().GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
}
