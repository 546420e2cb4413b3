// The start: does Unity's part and no more. It registers the scenes in code, wired as the
// scenes wire the game's scripts, loads the first one and runs frames, reading one command a line
// from standard input and printing after each a line of what the player would see.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Quarafen.Interface;
using Quarafen.Internal;
using TeamUtility.IO;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

static class Host
{
    /// <summary>
    /// Menu fills these under the names the toggle and button commands take: vr, controller,
    /// distortion, body; play, ad, wipe, quit. Each Menu load clears them, so they hold that load's
    /// objects.
    /// </summary>
    static readonly Dictionary<string, Toggle> toggles = new Dictionary<string, Toggle>();
    static readonly Dictionary<string, Button> buttons = new Dictionary<string, Button>();
    /// <summary>
    /// This is the placement Status reports as adReady. Menu and SampleScene set it, and Game sets
    /// it to null, so the game's status leaves adReady out.
    /// </summary>
    static InterstitialPlacement menuAd;
    /// <summary>
    /// Game sets both: the local player and its copy as another client sees it. Menu, PlayerScene
    /// and SampleScene null player, and Status reads copy only while player is set.
    /// </summary>
    static GameObject player, copy;

    static void Main(string[] args)
    {
        Engine.Reset();
        Engine.RegisterScene("Menu", Menu);
        Engine.RegisterScene("Game", Game);
        Engine.RegisterScene("QuarafenPlayer", PlayerScene);
        Engine.RegisterScene("QuarafenSampleScene", SampleScene);
        // The first argument names the scene to start in, e.g. QuarafenSampleScene; with no
        // argument the menu loads.
        Engine.LoadFirstScene(args.Length > 0 ? args[0] : "Menu");
        // Half a second of frames runs before the first status line, so that line follows some
        // frames of the loaded scene rather than none.
        Run(0.5f);
        Console.WriteLine(Status());
        string line;
        // The loop stops at end of input or once the game has quit. Each non-blank line is
        // answered by one status line.
        while (!Engine.HasQuit && (line = Console.ReadLine()) != null)
        {
            // Runs of spaces count as one, so "  wait   2 " gives [wait, 2]. A blank line is
            // skipped with no status line.
            string[] w = line.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (w.Length == 0) continue;
            // An unknown command, a missing argument, a bad number or an unknown toggle name all
            // land here. Each prints "? " and its message, and the status line still follows.
            try { Command(w); }
            catch (Exception e) { Console.WriteLine("? " + e.Message); }
            Console.WriteLine(Status());
        }
        // End of input quits the way the quit command does, Application.Quit then one frame,
        // unless the game has already quit.
        if (!Engine.HasQuit) { Application.Quit(); Engine.Frame(); }
    }

    /// <summary>
    /// Parsing uses the invariant culture, so "0.5" reads as a half even where the machine's
    /// culture writes a decimal comma.
    /// </summary>
    static float F(string s) => float.Parse(s, CultureInfo.InvariantCulture);

    static void Command(string[] w)
    {
        switch (w[0])
        {
            // This returns before the frame at the end of Command, since Run already stepped the
            // frames; "wait 2" runs frames until Time.time has advanced two seconds.
            case "wait": Run(F(w[1])); return;
            // Key names ignore case, so "key space" presses KeyCode.Space; an unknown name makes
            // Enum.Parse throw.
            case "key": Engine.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), w[1], true)); break;
            case "tap": Engine.Tap(); break;
            // This sets the main camera's rotation outright, not by adding to it, with roll 0. In
            // Game the main camera is the player's Head, so "look 40 0" tilts the view 40 degrees
            // down.
            case "look": Camera.main.transform.localRotation = Quaternion.Euler(F(w[1]), F(w[2]), 0); break;
            // This sets the raw joystick axis behind a named binding. "axis Vertical -1" sets
            // "joystick 1 axis 1" to -1, which that binding reads as up, because Vertical is
            // positive toward the player.
            case "axis": Engine.SetAxis(InputManager.GetAxisConfiguration(PlayerID.One, w[1]).joystickAxis, F(w[2])); break;
            // Any word but "on" means off. Unity's Toggle fires onValueChanged, and with it the
            // menu handler wired in Menu, only when the value actually changes.
            case "toggle": toggles[w[1]].isOn = w[2] == "on"; break;
            // Invoking onClick runs the listeners as a click would, so "button play" runs
            // MainMenu.Play.
            case "button": buttons[w[1]].onClick.Invoke(); break;
            // Any word but "on" unpauses.
            case "pause": Engine.Pause(w[1] == "on"); break;
            case "quit": Application.Quit(); break;
            case "kill":
                // This works in Game only; elsewhere player is null, so this throws and prints a
                // "? " line. RpcDisablePlayer is non-public, which is why it is reached by
                // reflection on the copy.
                player.GetComponent<PlayerDie>().KillMe();
                // The ClientRpc reaches the other client's copy too.
                typeof(PlayerDie).GetMethod("RpcDisablePlayer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(copy.GetComponent<PlayerDie>(), null);
                break;
            // This usage text is what an unknown command prints after "? ".
            default: throw new ArgumentException("commands: wait S, key K, tap, look PITCH YAW, axis NAME V, toggle NAME on|off, button NAME, pause on|off, kill, quit");
        }
        // One frame runs after each command so that its effect shows in the status line printed
        // next.
        Engine.Frame();
    }

    /// <summary>Frames at about 60 a second of real time.</summary>
    static void Run(float seconds)
    {
        // The wait is measured on Time.time, the engine's clock, and it ends early if the game
        // quits meanwhile.
        float end = Time.time + seconds;
        while (Time.time < end && !Engine.HasQuit) { Engine.Frame(); Thread.Sleep(15); }
    }

    static string Status()
    {
        // After quitting no scene objects are read, and the line is just "quit".
        if (Engine.HasQuit) return "quit";
        string s = "scene=" + SceneManager.GetActiveScene().name;
        // Player details appear only in Game, the one scene that sets player. parts reads 0 when
        // there is no GameManager instance.
        if (player != null)
        {
            var hold = player.GetComponent<PlayerHoldObj>();
            var text = player.GetComponent<PlayerProgressText>();
            s += string.Format(" pos={0} walking={1} held={2} parts={3} text=\"{4}\" alpha={5:F1}", player.transform.position,
                player.GetComponent<CardboardController>().isWalking ? "yes" : "no", hold.heldItem != null ? hold.heldItem.name : "-",
                GameManager.instance != null ? GameManager.instance.partsCollected : 0, text.progress.text, text.canvas.GetComponent<CanvasGroup>().alpha);
            // The copy's Head is the transform given to its PlayerSyncRotation, and its angles
            // print rounded to whole degrees. otherShown is whether the copy is active in the
            // hierarchy.
            Vector3 otherHead = copy.transform.Find("Head").localEulerAngles;
            s += string.Format(" other={0} otherHead={1:F0},{2:F0} otherShown={3}", copy.transform.position, otherHead.x, otherHead.y, copy.activeInHierarchy ? "yes" : "no");
        }
        // The reticle counts as shown only when its object is active and notRendered is false.
        if (Reticle.instance != null) s += " reticle=" + (!Reticle.instance.gameObject.activeInHierarchy || Reticle.instance.notRendered ? "no" : "yes");
        if (menuAd != null) s += " adReady=" + (menuAd.VideoIsReady ? "yes" : "no");
        return s;
    }

    /// <summary>A scene object whose fields are set before its scripts wake, as a scene file loads.</summary>
    static GameObject Make(string name, Vector3 position, Action<GameObject> setup = null, Transform parent = null)
    {
        // The parent is set with worldPositionStays false, so position is local to the parent:
        // Head at (0, 1.6, 0) sits 1.6 above the player.
        var go = new GameObject(name);
        go.SetActive(false);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = position;
        setup?.Invoke(go);
        // Components added in setup wake here. Children made inside a setup stay inactive in the
        // hierarchy until this line activates their parent, so a whole tree wakes together with
        // its fields already set.
        go.SetActive(true);
        return go;
    }

    static Camera MainCamera(GameObject go)
    {
        // The tag is how Camera.main, and so the look command, finds this camera.
        go.tag = "MainCamera";
        return go.AddComponent<Camera>();
    }

    /// <summary>What the player prefab carries for the network: head, body and the three sync scripts.</summary>
    static void NetworkPlayer(GameObject p, GameObject head, GameObject body)
    {
        // The same helper builds both the local player and its copy, so both carry the same
        // network scripts.
        var die = p.AddComponent<PlayerDie>();
        die.head = head; die.body = body;
        // PlayerSyncPosition reads and moves myTransform, which here is the player root.
        SetPrivate(p.AddComponent<PlayerSyncPosition>(), "myTransform", p.transform);
        SetPrivate(p.AddComponent<PlayerSyncRotation>(), "camTransform", head.transform);
    }

    /// <summary>
    /// The field is looked up by name among private instance fields. A name that does not exist
    /// makes GetField return null, and then SetValue throws.
    /// </summary>
    static void SetPrivate(object target, string field, object value) =>
        target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(target, value);

    static GameObject Cube(string name, Vector3 position, float size, Action<GameObject> setup = null, Transform parent = null) => Make(name, position, g =>
    {
        // The mesh's two vertices at -0.5 and 0.5 span a unit cube, so the scale equals size: 0.5
        // gives a half-unit cube.
        g.transform.localScale = Vector3.one * size;
        g.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.one * -0.5f, Vector3.one * 0.5f } };
        g.AddComponent<MeshRenderer>();
        g.AddComponent<BoxCollider>();
        setup?.Invoke(g);
    }, parent);

    static void Menu()
    {
        // This clears what a previous Menu load registered. It also drops player, so Status stops
        // reading the game's objects.
        toggles.Clear();
        buttons.Clear();
        player = null;
        Make("Main Camera", Vector3.zero, g => MainCamera(g));
        Make("Settings", Vector3.zero, g => g.AddComponent<Settings>());
        Make("GameManager", Vector3.zero, g => g.AddComponent<GameManager>());
        // The placement is kept for Status's adReady and is also passed to MainMenu as its
        // placement.
        menuAd = Make("MenuAd", Vector3.zero, g => g.AddComponent<InterstitialPlacement>().placementId = "menu-video").GetComponent<InterstitialPlacement>();
        Make("MainMenu", Vector3.zero, g =>
        {
            var menu = g.AddComponent<MainMenu>();
            menu.placement = menuAd;
            // Each toggle is a child of MainMenu, wired to a menu handler and registered for the
            // toggle command. It is returned so the menu's matching field gets it.
            Toggle T(string name, UnityEngine.Events.UnityAction<bool> call)
            {
                Toggle t = Make(name, Vector3.zero, null, g.transform).AddComponent<Toggle>();
                t.onValueChanged.AddListener(call);
                return toggles[name] = t;
            }
            menu.vrToggle = T("vr", menu.VRMode);
            menu.conToggle = T("controller", menu.Controller);
            menu.disToggle = T("distortion", menu.Distortion);
            menu.bodyToggle = T("body", menu.ShowBody);
            // There is one button per menu action, under the name the button command takes;
            // "button wipe" calls WipeData.
            foreach (var b in new Dictionary<string, UnityEngine.Events.UnityAction> { { "play", menu.Play }, { "ad", menu.PlayAd }, { "wipe", menu.WipeData }, { "quit", menu.Quit } })
                (buttons[b.Key] = Make(b.Key, Vector3.zero, null, g.transform).AddComponent<Button>()).onClick.AddListener(b.Value);
        });
    }

    static void Game()
    {
        menuAd = null;
        // Alpha starts at 0, and Status prints it as alpha.
        GameObject canvas = Make("ProgressCanvas", new Vector3(0, 1.6f, 2), g => { g.AddComponent<CanvasGroup>().alpha = 0; g.AddComponent<Text>(); });
        player = Make("Player", Vector3.zero, p =>
        {
            p.tag = "Player";
            // Unity reports trigger contacts only when one side has a Rigidbody, so the collider
            // and kinematic body let the tent's OnTriggerEnter see the player. TentDropZone checks
            // the Player tag set above.
            p.AddComponent<BoxCollider>().size = new Vector3(0.6f, 2, 0.6f);
            p.AddComponent<Rigidbody>().isKinematic = true;
            p.AddComponent<AudioSource>();
            // Head sits at eye height and is tagged as the main camera, so the look command turns
            // it.
            GameObject head = Make("Head", new Vector3(0, 1.6f, 0), g => MainCamera(g), p.transform);
            Camera cam = head.GetComponent<Camera>();
            Make("Reticle", new Vector3(0, 0, 2), g => { g.AddComponent<MeshRenderer>(); var r = g.AddComponent<Reticle>(); r.CameraFacing = cam; r.growSize = 0.002f; r.growSpeed = 1; g.transform.localScale = Vector3.one * 0.01f; }, head.transform);
            Transform holdPos = Make("HoldPos", new Vector3(0, -0.4f, 0.7f), null, head.transform).transform;
            Transform textPos = Make("TextPos", new Vector3(0, 0, 2.5f), null, head.transform).transform;
            GameObject body = Make("Body", Vector3.zero, g => { g.AddComponent<Animator>(); g.AddComponent<VRHeadFollow>().viewTarget = textPos; }, p.transform);
            var walk = p.AddComponent<CardboardController>();
            walk.head = head; walk.body = body.transform; walk.speed = 2; walk.walkWhenLookDown = true; walk.thresholdAngle = 30;
            walk.hasSound = true; walk.lFoot = new[] { new AudioClip("footstep-left") }; walk.rFoot = new[] { new AudioClip("footstep-right") };
            SetPrivate(walk, "anim", body.GetComponent<Animator>());
            var interact = p.AddComponent<PlayerInteract>();
            // 1 << 8 is 256, the mask of layer 8 only, which is the layer each part is put on
            // below.
            interact.CameraFacing = cam; interact.mask = 1 << 8;
            p.AddComponent<PlayerHoldObj>().holdPos = holdPos;
            var text = p.AddComponent<PlayerProgressText>();
            text.canvas = canvas; text.progress = canvas.GetComponent<Text>(); text.head = head.transform; text.textPos = textPos;
            NetworkPlayer(p, head, body);
        });
        // The copy of this player that one other connected client sees.
        copy = Make("Player (other client)", Vector3.zero, p => NetworkPlayer(p, Make("Head", new Vector3(0, 1.6f, 0), null, p.transform), Make("Body", Vector3.zero, null, p.transform)));
        NetworkRelay.AddPlayer(player, true, copy);
        int n = 0;
        // There are four parts, named Part1 to Part4 because ++n counts before use; four matches
        // GameManager's default partsToCollect.
        foreach (Vector3 at in new[] { new Vector3(0, 1.2f, 4), new Vector3(6, 1.2f, 0), new Vector3(-6, 1.2f, 0), new Vector3(0, 1.2f, 10) })
            Cube("Part" + ++n, at, 0.5f, g => { g.tag = "Interactable"; g.layer = 8; g.AddComponent<Rigidbody>().isKinematic = true; g.AddComponent<MainItem>().player = player; g.GetComponent<MainItem>().rotSpeed = 30; });
        // The tent is a 4 x 2 x 4 trigger centred 6 units back along z, where TentDropZone hands
        // in a carried part.
        Make("Tent", new Vector3(0, 1, -6), g => { g.transform.localScale = new Vector3(4, 2, 4); g.AddComponent<BoxCollider>().isTrigger = true; g.AddComponent<TentDropZone>(); });
        var mixer = new AudioMixer();
        // It has the same centre as the tent but measures 6 x 2 x 6, so it encloses the drop zone.
        Make("TentSound", new Vector3(0, 1, -6), g => { g.transform.localScale = new Vector3(6, 2, 6); g.AddComponent<BoxCollider>().isTrigger = true; g.AddComponent<SnapshotTransition>().snapshot = new AudioMixerSnapshot(mixer, "InsideTent"); });
        // This is the game's 3D ad slot, past the farthest part at z 10, spun by a Rotator.
        Object3dSlot("game-part-ad", new Vector3(0, 1.5f, 14), g => g.AddComponent<Rotator>());
    }

    /// <summary>
    /// The placementId line needs GetComponent to find an Object3dPlacement once PartAd is on the
    /// object; otherwise it throws.
    /// </summary>
    static void Object3dSlot(string id, Vector3 at, Action<GameObject> more = null) => Make("Ad " + id, at, g =>
    {
        // A unit cube is made as the child graphic PartAd is given.
        GameObject graphic = Cube("DefaultGraphic", Vector3.zero, 1, null, g.transform);
        g.AddComponent<PartAd>().deaultGraphic = graphic;
        g.GetComponent<Object3dPlacement>().placementId = id;
        more?.Invoke(g);
    });

    static void PlayerScene()
    {
        // This scene has no player, so Status prints no player details.
        player = null;
        GameObject CtaButton(string name, Vector3 at) => Cube(name, at, 1, g => g.AddComponent<CtaButton>().fillRenderer = g.GetComponent<MeshRenderer>());
        GameObject Movie(string name)
        {
            GameObject prefab = GameObject.CreatePrefab(name);
            prefab.AddComponent<MeshRenderer>();
            prefab.AddComponent<MoviePlayer>();
            return prefab;
        }
        GameObject cta2d = CtaButton("Cta2d", new Vector3(0, -1, 3));
        GameObject cta360 = CtaButton("Cta360", new Vector3(0, -1.5f, 3));
        // The CTA buttons start inactive, and they exist before the camera so the launcher can be
        // given them.
        cta2d.SetActive(false);
        cta360.SetActive(false);
        Make("Main Camera", Vector3.zero, g =>
        {
            MainCamera(g);
            // GazeSelector starts disabled, as does the launcher's reticle below.
            g.AddComponent<GazeSelector>().enabled = false;
            var launcher = g.AddComponent<InterstitialLauncher>();
            launcher.reticle = Make("Reticle", new Vector3(0, 0, 2), null, g.transform);
            launcher.reticle.SetActive(false);
            launcher.cta2dButton = cta2d;
            launcher.cta360Button = cta360;
            launcher.player2d = Movie("FlatPlayer");
            launcher.player360 = Movie("SpherePlayer");
        });
    }

    static void SampleScene()
    {
        player = null;
        // The gaze fill image sits on the camera object itself.
        Make("Main Camera", Vector3.zero, g => { MainCamera(g); g.AddComponent<SampleGazeSelection>().fillImage = g.AddComponent<Image>(); });
        // The sample video reuses menuAd, so Status reports adReady in this scene too.
        menuAd = Make("SampleVideo", Vector3.zero, g => g.AddComponent<InterstitialPlacement>().placementId = "sample-video").GetComponent<InterstitialPlacement>();
        // The slot is made before RevolveAdButton, whose setup finds this slot's Object3dPlacement
        // with FindObjectOfType. Made later, that search would come back empty.
        Object3dSlot("sample-object", new Vector3(0, 0, 6));
        Cube("PlayVideoButton", new Vector3(-2, 0, 3), 1, g => { var t = g.AddComponent<InterstitialSampleTrigger>(); t.buttonText = g.AddComponent<Text>(); t.interstitialControl = menuAd; });
        Cube("RevolveAdButton", new Vector3(2, 0, 3), 1, g => { var t = g.AddComponent<AdRevolveSampleTrigger>(); t.buttonText = g.AddComponent<Text>(); t.object3dControl = (Object3dPlacement)UnityEngine.Object.FindObjectOfType(typeof(Object3dPlacement)); });
        Make("DebugUi", Vector3.zero, g =>
        {
            g.AddComponent<RectTransform>();
            // The Text child exists before DebugUi is added, and both wake when DebugUi's object
            // activates.
            Make("Text", Vector3.zero, t => t.AddComponent<Text>(), g.transform);
            g.AddComponent<DebugUi>();
        });
    }
}
