// The start: does the host's part. It builds scenes 0 and 1 as the scripts' fields and comments
// imply, loads scene 0, runs frames and reads typed commands as the player's keys, mouse and the
// scene's buttons (see README.md).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Cinemachine;
using StarterAssets;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class Game
{
    static void Main()
    {
        Start();
        string line;
        while (!Engine.quit && (line = Console.ReadLine()) != null) Command(line);
    }

    public static void Start()
    {
        Engine.scenes[0] = Scene0;
        Engine.scenes[1] = Scene1;
        Engine.Load(0);
    }

    // Scene 0: the intro with its skip prompt.
    static void Scene0()
    {
        // Nothing in the builder is awake yet: while Engine is building, AddComponent does not
        // call Awake, so every field below is set before the scene's scripts first run at the end
        // of Load.
        var prompt = new GameObject("SkipPrompt");
        var filler = new GameObject("SkipFiller").AddComponent<Image>();
        filler.transform.SetParent(prompt.transform);
        var cut = new GameObject("CutScene").AddComponent<ChangeCutScene>();
        cut.ButtonAnimator = prompt.AddComponent<Animator>();
        cut.Filler = filler;
        // This is the same ButtonControl that the "press space" command sets, so typed commands
        // drive this action; the stub's action reads false until something calls Enable on it.
        cut.spaceAction = new InputActionReference { action = new InputAction(Keyboard.current.spaceKey) };
    }

    // Scene 1: the menu, the dragon fight and the snowball phase.
    static void Scene1()
    {
        // One text object is shared by the dragon, the beam, the catcher and the manager, so each
        // overwrites what the last one wrote. Like Scene0, nothing here wakes until the builder
        // returns.
        var hints = Add<TMP_Text>("Hints");
        var player = Add<StarterAssetsInputs>("Player", new Vector3(0, 2, 0));
        var tpc = player.gameObject.AddComponent<ThirdPersonController>();
        var animator = player.gameObject.AddComponent<Animator>();
        player.gameObject.AddComponent<Collider>();
        // Child takes a local offset, so the hand stays at this offset from the player when the
        // player moves or turns.
        Transform hand = Child("Hand", player.transform, new Vector3(0.4f, 1.2f, 0.4f));
        GameObject beamCone = Child("BeamCone", player.transform, Vector3.zero).gameObject;
        GameObject pickCone = Child("PickCone", player.transform, Vector3.zero).gameObject;
        // Hidden from the start; "show" lists only objects that are active in the hierarchy.
        beamCone.SetActive(false);
        pickCone.SetActive(false);

        var rig = Add<PlayerFollow>("CameraRig");
        rig.player = player.transform;
        Transform cam = Child("Main Camera", rig.transform, new Vector3(0, 1.6f, -3));
        // Unity's Camera.main looks for this tag, and the "look" command turns the camera it
        // returns.
        cam.gameObject.tag = "MainCamera";
        cam.gameObject.AddComponent<Camera>();

        // The dragon flies around its root, far enough ahead that one look keeps it in the beam.
        var dragon = Add<DragonFlightController>("Dragon", new Vector3(0, 10, 40));
        // The head sits on the dragon root itself, at (0, 10, 40).
        dragon.head = Part("Head", dragon.transform, new Vector3(0, 10, 40));
        // With i = 0..3, the parts sit at z = 38, 36, 34 and 32, a line trailing behind the head
        // along -z.
        dragon.bodySegments = new[] { "Segment1", "Segment2", "Segment3", "Tail" }
            .Select((n, i) => Part(n, dragon.transform, new Vector3(0, 10, 38 - 2 * i))).ToList();
        dragon.segmentsToDefeatCount = 3;
        dragon.yLow = 6; dragon.yMed = 10; dragon.yHigh = 14;
        dragon.speed = 6; dragon.forwardDistance = 10; dragon.lateralWander = 6; dragon.maxRadius = 15;
        dragon.awayPoint = new GameObject("AwayPoint").transform;
        dragon.awayPoint.position = new Vector3(0, 60, 300);
        dragon.warning = new GameObject("Warning");
        dragon.warning.SetActive(false);
        dragon.playerTransform = player.transform;
        dragon.hints = hints;
        // Prefab removes the object from Engine.objects, so it never updates and "show" leaves it
        // out. Components added afterwards are not woken, because the object is marked as a
        // prefab.
        var splash = Engine.Prefab(new GameObject("Splash"));
        splash.AddComponent<ParticleSystem>();
        var fireball = Engine.Prefab(new GameObject("Fireball") { tag = "destroyable" });
        fireball.AddComponent<Collider>().radius = 0.3f;
        // Instantiate remaps only references that lie inside the cloned hierarchy, so each spawned
        // fireball still points at this splash prefab.
        fireball.AddComponent<DragonProjectile>().VFXSplash = splash;
        dragon.projectilePrefab = fireball;

        var cone = player.gameObject.AddComponent<ConeDestroyer>();
        // Disabled before the scene wakes: at load its Awake runs but OnEnable does not, and the
        // frame loop skips it until something enables it.
        cone.enabled = false;
        // The dragon's head at (0, 10, 40) is about 41 units from the player's start at (0, 2, 0),
        // inside this radius.
        cone.destroyRadius = 60;
        cone.dragonController = dragon;
        cone.visualCone = beamCone;
        // Range(1, 4) yields 1, 2, 3 and 4, giving bars SegmentBar1 to SegmentBar4.
        cone.hpSegments = Enumerable.Range(1, 4).Select(i => Add<Slider>("SegmentBar" + i)).ToArray();
        // A stub Slider starts at 0, so each bar is filled by hand.
        foreach (Slider bar in cone.hpSegments) bar.value = 1;
        cone.animatorP = animator;
        cone.hints = hints;

        var picker = player.gameObject.AddComponent<SnowBallPicker>();
        // Starts disabled for the same reason as the cone above.
        picker.enabled = false;
        picker.pickUpRadius = 8;
        picker.visualCone = pickCone;
        picker.animatorP = animator;
        picker.ballParent = hand;

        var sword = Add<Renderer>("Sword", new Vector3(0, 0, 8));
        // The manager gets this same Material object as swordMat, so any colour it sets shows up
        // on the sword under "show".
        sword.sharedMaterial = new Material();
        // Placed one unit above the sword because Child works in local space.
        Transform prompt = Child("InteractPrompt", sword.transform, Vector3.up);

        // The snowball dragon: it catches thrown balls, then comes down for the finishing minigame.
        var catcher = Add<SnowBallCatcher>("SnowballDragon", new Vector3(0, 1, 14));
        var dragonCollider = catcher.gameObject.AddComponent<Collider>();
        dragonCollider.radius = 2;
        // As with the fireball, the tag is set in the initializer. That runs after the constructor
        // has already listed the object, and Prefab then removes it again.
        var ball = Engine.Prefab(new GameObject("SnowBall") { tag = "SnowBall" });
        // Off already in the prefab: a ball spawned touching the catcher and moved by gravity
        // before its Start would count as a hit.
        ball.AddComponent<Rigidbody>().useGravity = false;
        ball.AddComponent<Collider>();
        var chaos = ball.AddComponent<ChaosBall>();
        chaos.speed = 1;
        // These ChaosBall fields are private, so they are set through reflection, the way the
        // inspector would set them.
        Set(chaos, "minStartSpeed", 0.5f);
        Set(chaos, "maxStartSpeed", 1f);
        catcher.snowBallPrefab = ball;
        // Twelve balls spread within radius 3 of the catcher, of which three must be caught.
        catcher.spawnCount = 12;
        catcher.spawnRadius = 3;
        catcher.requiredToUnlock = 3;
        catcher.playerTransform = player.transform;
        // Walking and picking are the scripts the catcher is given to turn off for the finisher.
        catcher.playerScriptsToDisable = new MonoBehaviour[] { tpc, picker };
        catcher.minigameCamera = new GameObject("MinigameCamera");
        catcher.minigameCamera.AddComponent<Camera>();
        catcher.minigameCamera.AddComponent<CinemachineVirtualCamera>();
        catcher.minigameAnimationState = "Finisher";
        catcher.hints = hints;
        catcher.groundPos = new Vector3(0, 0, 10);
        // The wings sit two units either side of the catcher at (0, 1, 14). The manager receives
        // the same array as dragonParts.
        Rigidbody[] parts = new[] { Part("DragonWingL", catcher.transform, new Vector3(-2, 1, 14)), Part("DragonWingR", catcher.transform, new Vector3(2, 1, 14)) }
            .Select(p => p.gameObject.AddComponent<Rigidbody>()).ToArray();
        foreach (Rigidbody part in parts) part.isKinematic = true;

        var fall = Add<AudioSource>("FallSound");
        // AudioPlay sits on the same object as the source it plays. That source is also in
        // audioSources below, so the volume slider covers it.
        fall.gameObject.AddComponent<AudioPlay>().fallSound = fall;
        var manager = Add<MinigameManager>("MinigameManager");
        manager.dragonMinigameRoot = dragon.gameObject;
        manager.snowballMinigameRoot = catcher.gameObject;
        manager.dragonMiniGameTool = cone;
        manager.snowballMiniGameTool = picker;
        manager.interactableObject = sword.gameObject;
        manager.playerTransform = player.transform;
        manager.visualInteract = prompt.gameObject;
        manager.hints = hints;
        manager.robot = Add<Animator>("Robot");
        manager.fog = Add<ParticleSystem>("Fog");
        manager.snow = Add<ParticleSystem>("Snow");
        manager.assetsInputs = player;
        manager.swordMat = sword.sharedMaterial;
        manager.dragonParts = parts;
        manager.colliderDragon = dragonCollider;
        manager.sliderVolume = Add<Slider>("VolumeSlider");
        // Starts at full, since a stub Slider starts at 0.
        manager.sliderVolume.value = 1;
        manager.audioSources = new[] { Add<AudioSource>("Music"), fall };

        Add<Slider>("HPBar").gameObject.AddComponent<HP_controller>();
        Add<Animation>("DeathScreen").gameObject.AddComponent<ReloadScene>();
        Add<SelfRotation>("Crystal", new Vector3(3, 1, 3)).Speed = 45;
    }

    /// <summary>
    /// The GameObject constructor lists the new object in Engine.objects; without a position
    /// argument it sits at the origin.
    /// </summary>
    static T Add<T>(string name, Vector3 position = default) where T : Component, new()
    {
        var go = new GameObject(name);
        go.transform.position = position;
        return go.AddComponent<T>();
    }

    static Transform Child(string name, Transform parent, Vector3 localPosition)
    {
        Transform t = new GameObject(name).transform;
        // SetParent keeps the world position, so the offset is applied afterwards as a local one.
        t.SetParent(parent);
        t.localPosition = localPosition;
        return t;
    }

    // A dragon part: a collider to aim at and a material with the colour the target tint replaces.
    static Transform Part(string name, Transform parent, Vector3 position)
    {
        // Unlike Child, Part places the object by world position. The head under a root at (0, 10,
        // 40) therefore ends up at local zero.
        Transform t = Child(name, parent, Vector3.zero);
        t.position = position;
        t.gameObject.AddComponent<Collider>().radius = 1;
        t.gameObject.AddComponent<Renderer>().sharedMaterial = new Material();
        t.GetComponent<Renderer>().sharedMaterial.SetColor("_BaseColor", new Color(0.2f, 0.6f, 0.3f));
        return t;
    }

    // Sets a private serialized field, as the inspector does.
    static void Set(object target, string field, object value) =>
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);

    /// <summary>
    /// Searches objects in creation order, including inactive ones and disabled components, and
    /// returns null when none matches. A null result then ends the command in the
    /// NullReferenceException handler in Command.
    /// </summary>
    public static T Find<T>() => Engine.objects.Select(g => g.GetComponent<T>()).FirstOrDefault(c => c != null);

    public static void Command(string line)
    {
        // Removing empty entries lets extra spaces through. A blank line gives an empty array,
        // whose FirstOrDefault is null, so it falls to case null.
        string[] w = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // InvariantCulture makes "0.5" parse the same under any locale. A missing argument throws
        // IndexOutOfRangeException, and bad text throws FormatException.
        float F(int i) => float.Parse(w[i], CultureInfo.InvariantCulture);
        // Only the listed exception types print the "cannot do" line; any other exception leaves
        // Command and ends Main. Exceptions thrown inside script messages never reach here,
        // because Engine.Send catches and logs them.
        try
        {
            switch (w.FirstOrDefault())
            {
                case null: break;
                // Run rounds seconds / 0.02 to a frame count: "wait 1" runs 50 frames, while "wait
                // 0.01" rounds 0.5 to even and runs none.
                case "wait": Engine.Run(F(1)); break;
                case "press":
                case "release":
                    ButtonControl key = w[1] switch
                    {
                        "space" => Keyboard.current.spaceKey,
                        "e" => Keyboard.current.eKey,
                        "escape" => Keyboard.current.escapeKey,
                        "mouse" => Mouse.current.leftButton,
                        _ => throw new ArgumentException("keys: space, e, escape, mouse"),
                    };
                    // A press counts as "pressed this frame" only until the next Frame runs. A key
                    // pressed and released with no wait in between is never seen as held.
                    key.Set(w[0] == "press");
                    break;
                case "mouse": Mouse.current.position.value = new Vector2(F(1), F(2)); break;
                // In the stub controller, "move 0 1" followed by "wait 1" walks the player 2 units
                // along +z (MoveSpeed 2 × 1 s).
                case "move": Find<StarterAssetsInputs>().move = new Vector2(F(1), F(2)); break;
                case "look":
                    Transform cam = Camera.main.transform;
                    // Aims the camera at a world point. LookRotation keeps world up, and the
                    // rotation setter accounts for the camera rig it is parented to.
                    cam.rotation = Quaternion.LookRotation(new Vector3(F(1), F(2), F(3)) - cam.position);
                    break;
                // With "click" alone, w[1] throws IndexOutOfRangeException, which is caught. Any
                // other button name falls through to the unknown-command message.
                case "click" when w[1] == "start": Find<MinigameManager>().StartSequence(); break;
                case "click" when w[1] == "exit": Find<MinigameManager>().ExitGame(); break;
                case "click" when w[1] == "reload": Find<ReloadScene>().Reload(); break;
                case "volume":
                    var manager = Find<MinigameManager>();
                    // The slider clamps to 0..1, so "volume 2" stores 1 before VolumeChange runs.
                    manager.sliderVolume.value = F(1);
                    manager.VolumeChange();
                    break;
                case "fall": Find<AudioPlay>().PlayFallSound(); break;
                case "show": Show(); break;
                default: Console.WriteLine($"unknown command: {line}"); break;
            }
        }
        catch (Exception e) when (e is NullReferenceException or IndexOutOfRangeException or FormatException or ArgumentException)
        {
            Console.WriteLine($"cannot do '{line}' in scene {Engine.scene}");
        }
    }

    // The screen in text: each active object with its position and what it shows.
    static void Show()
    {
        Console.WriteLine($"scene {Engine.scene}");
        foreach (GameObject go in Engine.objects.Where(g => g.activeInHierarchy))
        {
            var parts = new List<string> { go.name, go.transform.position.ToString() };
            // The comparison has a tolerance of 1e-5, so only objects that have been turned print
            // a facing.
            if (go.transform.forward != Vector3.forward) parts.Add($"facing {go.transform.forward}");
            if (go.GetComponent<TMP_Text>() is TMP_Text text) parts.Add($"text \"{text.text}\"");
            if (go.GetComponent<Slider>() is Slider slider) parts.Add($"slider {slider.value:0.00}");
            if (go.GetComponent<Image>() is Image image) parts.Add($"fill {image.fillAmount:0.00}");
            // The null-conditional skips objects that have no Renderer.
            if (go.GetComponent<Renderer>()?.sharedMaterial is Material m)
                parts.AddRange(m.colors.Select(c => $"{c.Key} ({c.Value.r:0.##}, {c.Value.g:0.##}, {c.Value.b:0.##})"));
            if (go.GetComponent<AudioSource>() is AudioSource audio) parts.Add($"volume {audio.volume:0.00}{(audio.isPlaying ? " playing" : "")}");
            Console.WriteLine(string.Join("  ", parts));
        }
    }
}
