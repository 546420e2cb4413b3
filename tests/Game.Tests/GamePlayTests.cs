/*
 * Checks the game's player rig and scene scripts by building them in code and stepping the engine
 * frame by frame. BuildPlayer assembles one player: a head camera 1.6 units up with hold and text
 * anchors under it, a body with an Animator, and the walking, interaction, holding and
 * progress-text components wired to those objects. Part adds a small pickable cube on layer 8, the
 * one layer the interaction mask accepts. Each test then turns the head, moves the player, taps,
 * presses keys or fires events, and asserts on transforms, component fields, logs and the active
 * scene.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class GamePlayTests : World
    {
        GameObject player, head, body;
        Camera cam;
        CardboardController walker;
        PlayerHoldObj holder;
        PlayerProgressText progress;
        Animator anim;
        GameObject canvas;

        /// <summary>
        /// The Settings object is built before the player, with devMode on; controller and showBody
        /// pass straight into it.
        /// </summary>
        void BuildPlayer(bool controller = false, bool showBody = true)
        {
            Build("Settings", go => { var s = go.AddComponent<Settings>(); s.devMode = true; s.controller = controller; s.showBody = showBody; });
            // The progress canvas starts fully transparent, so the fade test measures alpha up
            // from 0.
            canvas = Build("Canvas", go => { go.AddComponent<CanvasGroup>().alpha = 0; go.AddComponent<Text>(); });
            player = Build("Player", p =>
            {
                p.tag = "Player";
                p.AddComponent<BoxCollider>().size = new Vector3(0.5f, 2f, 0.5f);
                p.AddComponent<Rigidbody>().isKinematic = true;
                p.AddComponent<AudioSource>();
                head = new GameObject("Head") { tag = "MainCamera" };
                cam = head.AddComponent<Camera>();
                head.transform.SetParent(p.transform, false);
                // Head height 1.6 puts parts placed at y 1.6 on the level gaze line, so with pitch
                // 0 yaw alone decides which part the view points at.
                head.transform.localPosition = new Vector3(0, 1.6f, 0);
                var holdPos = new GameObject("HoldPos").transform;
                holdPos.SetParent(head.transform, false);
                holdPos.localPosition = new Vector3(0, -0.3f, 0.6f);
                var textPos = new GameObject("TextPos").transform;
                textPos.SetParent(head.transform, false);
                textPos.localPosition = new Vector3(0, 0, 2);
                body = new GameObject("Body");
                body.transform.SetParent(p.transform, false);
                anim = body.AddComponent<Animator>();

                walker = p.AddComponent<CardboardController>();
                walker.head = head;
                walker.body = body.transform;
                walker.speed = 2;
                walker.walkWhenTriggered = true;
                walker.thresholdAngle = 30;
                SetField(walker, "anim", anim);
                var interact = p.AddComponent<PlayerInteract>();
                interact.CameraFacing = cam;
                // 1 << 8 selects only layer 8, Part's default layer, so a part built on layer 0
                // falls outside the mask.
                interact.mask = 1 << 8;
                holder = p.AddComponent<PlayerHoldObj>();
                holder.holdPos = holdPos;
                progress = p.AddComponent<PlayerProgressText>();
                progress.canvas = canvas;
                progress.progress = canvas.GetComponent<Text>();
                progress.head = head.transform;
                progress.textPos = textPos;
                progress.timeToShow = 1;
            });
        }

        /// <summary>
        /// A 0.4-unit cube, so its near face is 0.2 in front of its centre. It is tagged
        /// Interactable on layer 8 unless a test overrides either, and its MainItem points back at
        /// the player.
        /// </summary>
        GameObject Part(Vector3 at, string tag = "Interactable", int layer = 8) => Build("Part", g =>
        {
            g.tag = tag;
            g.layer = layer;
            g.transform.position = at;
            g.transform.localScale = new Vector3(0.4f, 0.4f, 0.4f);
            g.AddComponent<BoxCollider>();
            g.AddComponent<Rigidbody>();
            g.AddComponent<MainItem>().player = player;
        });

        /// <summary>
        /// Sets the head's rotation relative to the player: positive pitch tilts the view down, and
        /// yaw 90 faces +x.
        /// </summary>
        void Look(float pitch, float yaw) => head.transform.localRotation = Quaternion.Euler(pitch, yaw, 0);

        [Fact]
        public void Tap_toggles_walking_along_the_flattened_head_forward()
        {
            BuildPlayer();
            Engine.Frame();
            // Pitch 20 tilts the view down, yet height must stay 0, so walking follows the head's
            // forward flattened onto the ground; at speed 2 for one second x comes to about 2.
            Look(20, 90);
            Engine.Tap();
            Engine.Run(1f);
            Assert.True(walker.isWalking);
            Assert.Equal(1f, anim.GetFloat("Speed"));
            Assert.InRange(player.transform.position.x, 1.9f, 2.1f);
            Assert.InRange(player.transform.position.y, -0.01f, 0.01f);
            // The body turns to the walking yaw of 90 degrees.
            Assert.Equal(90f, body.transform.rotation.eulerAngles.y, 1);
            Engine.Tap();
            // One frame lets the second tap take effect before x is sampled, so the half second
            // after it must add no movement.
            Engine.Frame();
            float x = player.transform.position.x;
            Engine.Run(0.5f);
            Assert.False(walker.isWalking);
            Assert.Equal(0f, anim.GetFloat("Speed"));
            Assert.Equal(x, player.transform.position.x);
        }

        [Fact]
        public void Looking_down_walks_between_threshold_and_ninety_degrees_and_the_height_can_be_pinned()
        {
            BuildPlayer();
            walker.walkWhenTriggered = false;
            walker.walkWhenLookDown = true;
            walker.freezeYPosition = true;
            walker.yOffset = 0.5f;
            Engine.Frame();
            // Pitch -20 looks up, outside the band between the 30 degree threshold and 90 degrees
            // that starts walking.
            Look(-20, 0);
            Engine.Run(0.2f);
            Assert.False(walker.isWalking);
            Look(45, 0);
            Engine.Run(0.5f);
            Assert.True(walker.isWalking);
            // Half a second at speed 2 along +z gives about 1, while freezeYPosition holds y at
            // yOffset 0.5.
            Assert.InRange(player.transform.position.z, 0.9f, 1.1f);
            Assert.Equal(0.5f, player.transform.position.y);
            // 10 degrees is below the 30 degree threshold, so walking stops within one frame.
            Look(10, 0);
            Engine.Frame();
            Assert.False(walker.isWalking);

            // With both modes on, looking down starts walking, a tap while still looking down does
            // not stop it, and looking level does.
            walker.walkWhenTriggered = true;
            Look(45, 0);
            Engine.Frame();
            Assert.True(walker.isWalking);
            Engine.Tap();
            Engine.Frame();
            Assert.True(walker.isWalking);
            Look(0, 0);
            Engine.Frame();
            Assert.False(walker.isWalking);
        }

        [Fact]
        public void Controller_axes_move_relative_to_the_head_with_alternating_footsteps_and_Escape_ends_the_game()
        {
            BuildPlayer(controller: true, showBody: false);
            walker.hasSound = true;
            // Steps every 0.1 s over a 0.5 s run leave room for about five PlayOneShot log lines;
            // at least four are required, alternating left, right, left.
            walker.footstepSpeed = 0.1f;
            walker.lFoot = new[] { new AudioClip("left") };
            walker.rFoot = new[] { new AudioClip("right") };
            bool over = false;
            EventManager.StartListening("GameOver", () => over = true);
            Engine.Frame();
            Assert.False(body.activeSelf);

            // D and W together move diagonally. Half a second at speed 2 covers 1 unit, so each
            // axis ending near 0.71 shows the diagonal is normalized rather than summed to about
            // 1.41.
            Engine.HoldKey(KeyCode.D, true);
            Engine.HoldKey(KeyCode.W, true);
            Engine.Run(0.5f);
            Assert.Equal(1f, anim.GetFloat("Speed"));
            Assert.InRange(player.transform.position.x, 0.6f, 0.8f);
            Assert.InRange(player.transform.position.z, 0.6f, 0.8f);
            string[] steps = logs.Where(l => l.Contains("PlayOneShot")).ToArray();
            Assert.True(steps.Length >= 4);
            Assert.EndsWith("left", steps[0]);
            Assert.EndsWith("right", steps[1]);
            Assert.EndsWith("left", steps[2]);

            Engine.HoldKey(KeyCode.D, false);
            Engine.HoldKey(KeyCode.W, false);
            Engine.Frame();
            Assert.Equal(0f, anim.GetFloat("Speed"));
            Assert.False(over);
            // Escape must raise the GameOver event caught by the listener registered above.
            Engine.PressKey(KeyCode.Escape);
            Engine.Frame();
            Assert.True(over);
        }

        [Fact]
        public void A_tap_takes_only_a_tagged_part_on_the_mask_within_three_units()
        {
            BuildPlayer();
            walker.walkWhenTriggered = false;
            // The head is at (0,1.6,0). far is 3.5 ahead, beyond the 3-unit reach; otherLayer and
            // untagged are about 2.24 away at yaw ±26.5 (atan of 1/2 is about 26.57), within reach
            // but rejected by layer and tag.
            GameObject far = Part(new Vector3(0, 1.6f, 3.5f));
            GameObject otherLayer = Part(new Vector3(1, 1.6f, 2f), layer: 0);
            GameObject untagged = Part(new Vector3(-1, 1.6f, 2f), tag: "Untagged");
            Engine.Frame();
            foreach (float yaw in new[] { 0f, 26.5f, -26.5f })
            {
                Look(0, yaw);
                Engine.Tap();
                Engine.Frame();
            }
            Assert.Null(holder.heldItem);

            // second sits at (0.6,1.6,1.2), also at about 26.57 degrees and 1.34 away, and is
            // aimed at only after near is held.
            GameObject near = Part(new Vector3(0, 1.6f, 2f));
            GameObject second = Part(new Vector3(0.6f, 1.6f, 1.2f));
            Look(0, 0);
            Engine.Tap();
            Engine.Frame();
            Assert.Same(near, holder.heldItem);
            // Taking a part untags it, makes its body kinematic and parents it to the hold point.
            Assert.Equal("Untagged", near.tag);
            Assert.True(near.GetComponent<Rigidbody>().isKinematic);
            Assert.Same(holder.holdPos, near.transform.parent);
            Assert.Equal("Take this part back to the tent", progress.progress.text);

            // While an item is held, tapping at second must not swap items, so second keeps its
            // Interactable tag.
            Look(0, 26.5f);
            Engine.Tap();
            Engine.Frame();
            Assert.Same(near, holder.heldItem);
            Assert.Equal("Interactable", second.tag);
        }

        [Fact]
        public void Controller_Interact_button_takes_a_part_and_parts_spin_at_rotSpeed()
        {
            BuildPlayer(controller: true);
            GameObject part = Part(new Vector3(0, 1.6f, 2f));
            part.GetComponent<MainItem>().rotSpeed = 90;
            // At 90 degrees per second, one second of frames turns the part to yaw 90.
            Engine.Run(1f);
            Assert.Equal(90f, part.transform.eulerAngles.y, 0);
            // In controller mode a tap must take nothing, while the E key takes the part.
            Engine.Tap();
            Engine.Frame();
            Assert.Null(holder.heldItem);
            Engine.PressKey(KeyCode.E);
            Engine.Frame();
            Assert.Same(part, holder.heldItem);
        }

        [Fact]
        public void Reticle_shows_on_near_interactable_or_UI_objects_and_sits_at_the_hit()
        {
            BuildPlayer();
            walker.walkWhenTriggered = false;
            Reticle reticle = null;
            Build("Reticle", r =>
            {
                r.AddComponent<MeshRenderer>();
                reticle = r.AddComponent<Reticle>();
                reticle.CameraFacing = cam;
                reticle.growSize = 0.01f;
                reticle.growSpeed = 1;
                r.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
            });
            // The near part's front face is 1.7 - 0.2 = 1.5 from the head. The UI-tagged part is
            // hit at yaw 45, about 1.41 away; the far part at yaw -18.4 is about 3.16 away and out
            // of reach; the untagged wall lies behind at yaw 180.
            Part(new Vector3(0, 1.6f, 1.7f));
            Part(new Vector3(1, 1.6f, 1f), tag: "UI");
            Part(new Vector3(-1, 1.6f, 3f));
            Build("Wall", w => { w.transform.position = new Vector3(0, 1.6f, -1.5f); w.AddComponent<BoxCollider>(); });

            Engine.Frame();
            Assert.False(reticle.notRendered);
            // The reticle sits on the hit 1.5 away; its scale bounds are 0.01 times 1.5 = 0.015,
            // plus at most growSize times 1.5 and a small tolerance.
            Assert.Equal(1.5f, Vector3.Distance(reticle.transform.position, head.transform.position), 2);
            Assert.InRange(reticle.transform.localScale.x, 0.015f, 0.015f + 0.01f * 1.5f + 0.001f);
            // Its rotation equals looking from the head toward it, so it faces away from the
            // camera.
            Assert.Equal(0f, Quaternion.Angle(reticle.transform.rotation, Quaternion.LookRotation(reticle.transform.position - head.transform.position)), 1);
            Look(0, 45);
            Engine.Frame();
            Assert.False(reticle.notRendered);
            Look(0, -18.4f);
            Engine.Frame();
            Assert.True(reticle.notRendered);
            Look(0, 180);
            Engine.Frame();
            Assert.True(reticle.notRendered);
            Look(0, 0);
            Engine.Frame();
            // Looking 80 degrees up hits nothing; the reticle is then hidden and placed 950 units
            // out.
            Look(-80, 0);
            Engine.Frame();
            Assert.True(reticle.notRendered);
            Assert.Equal(950f, Vector3.Distance(reticle.transform.position, head.transform.position), 0);
        }

        [Fact]
        public void Parts_carried_into_the_tent_are_counted_and_the_fourth_ends_the_game()
        {
            // Both scenes are registered empty so the menu load that ends the game can resolve.
            Engine.RegisterScene("Menu", () => { });
            Engine.RegisterScene("Game", () => { });
            BuildPlayer();
            walker.walkWhenTriggered = false;
            Build("GameManager", g => g.AddComponent<GameManager>());
            Build("Tent", t =>
            {
                // The trigger spans x -1.5 to 1.5, y 0 to 2 and z -6.5 to -3.5. With the player at
                // (0,0,-5) the held part sits near (0,1.3,-4.4), inside it.
                t.transform.position = new Vector3(0, 1, -5);
                t.transform.localScale = new Vector3(3, 2, 3);
                t.AddComponent<BoxCollider>().isTrigger = true;
                t.AddComponent<TentDropZone>();
            });
            for (int i = 0; i < 4; i++)
            {
                player.transform.position = Vector3.zero;
                Engine.Frame();
                GameObject part = Part(new Vector3(0, 1.6f, 1.5f));
                Look(0, 0);
                Engine.Tap();
                Engine.Frame();
                Assert.Same(part, holder.heldItem);
                // The first round also drops the part, which must turn Interactable and
                // non-kinematic again, and takes it back through MainItem.Interact.
                if (i == 0)
                {
                    holder.DropItem(false);
                    Assert.Equal("Interactable", part.tag);
                    Assert.False(part.GetComponent<Rigidbody>().isKinematic);
                    part.GetComponent<MainItem>().Interact();
                }
                player.transform.position = new Vector3(0, 0, -5);
                Engine.Frame();
                Assert.Null(holder.heldItem);
                Assert.Equal("Untagged", part.tag);
                Assert.Null(part.transform.parent);
                // Only the first three counts are checked; the fourth part must end the game and
                // switch to Menu.
                if (i < 3) Assert.Equal(i + 1, GameManager.instance.partsCollected);
            }
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void GameManager_loads_the_game_on_Play_and_the_menu_on_GameOver_until_it_goes()
        {
            int built = 0;
            // Every Menu load builds and counts a new GameManager, so built reaches 2 after one
            // return to the menu.
            Engine.RegisterScene("Menu", () => { built++; Build("GameManager", g => g.AddComponent<GameManager>()); });
            Engine.RegisterScene("Game", () => { });
            Engine.LoadFirstScene("Menu");
            Engine.Frame();
            GameManager first = GameManager.instance;
            EventManager.TriggerEvent("Play");
            Engine.Frame();
            // Game is the second registered scene, hence build index 1.
            Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
            EventManager.TriggerEvent("GameOver");
            Engine.Frame();
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
            Assert.Equal(2, built);
            // One frame later the first manager is still the instance and the only one found, so
            // the copy built by the reloaded menu has gone.
            Engine.Frame();
            Assert.Same(first, GameManager.instance);
            Assert.Same(first, Object.FindObjectOfType(typeof(GameManager)));

            // With the manager destroyed, Play no longer leaves the menu.
            Object.Destroy(GameManager.instance.gameObject);
            Engine.Frame();
            EventManager.TriggerEvent("Play");
            Engine.Frame();
            Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        }

        [Fact]
        public void Progress_text_fades_in_holds_fades_out_and_eases_to_its_place_facing_away()
        {
            BuildPlayer();
            walker.walkWhenTriggered = false;
            var group = canvas.GetComponent<CanvasGroup>();
            Engine.Frame();
            Assert.Equal("Find four parts to fix your car.", progress.progress.text);
            // Expected fade: alpha about half after 0.5 s, full by 1.5 s, and below 0.9 again by
            // 2.3 s.
            Engine.Run(0.5f);
            Assert.InRange(group.alpha, 0.45f, 0.6f);
            Engine.Run(1f);
            Assert.Equal(1f, group.alpha);
            Engine.Run(0.8f);
            Assert.InRange(group.alpha, 0f, 0.9f);
            float fading = group.alpha;
            // New text during a fade-out continues from the current alpha, rising at most 0.05 in
            // one frame, rather than jumping.
            progress.ShowText("again");
            Engine.Frame();
            Assert.InRange(group.alpha, fading, fading + 0.05f);
            Engine.Run(2f);
            Vector3 place = progress.textPos.position;
            Assert.True(Vector3.Distance(canvas.transform.position, place) < 1f);
            // After two seconds the canvas is within 1 unit of textPos, and its forward lies along
            // the line out from the head, with a dot product above 0.99.
            Assert.True(Vector3.Dot(canvas.transform.forward, (canvas.transform.position - head.transform.position).normalized) > 0.99f);
        }

        [Fact]
        public void Sound_zone_moves_the_mixer_for_the_player_only_and_the_head_looks_at_its_target()
        {
            BuildPlayer();
            walker.walkWhenTriggered = false;
            var mixer = new AudioMixer();
            var indoor = new AudioMixerSnapshot(mixer, "Indoor");
            Build("Zone", z =>
            {
                z.transform.position = new Vector3(10, 1, 0);
                z.transform.localScale = new Vector3(2, 2, 2);
                z.AddComponent<BoxCollider>().isTrigger = true;
                z.AddComponent<SnapshotTransition>().snapshot = indoor;
            });
            // The ball is a non-player body inside the zone and must leave the mixer untouched.
            GameObject ball = Build("Ball", b => { b.AddComponent<BoxCollider>(); b.AddComponent<Rigidbody>(); });
            ball.transform.position = new Vector3(10, 1, 0);
            Engine.Frame();
            Assert.Null(mixer.snapshotInForce);
            // Moving the player into the 2-unit zone at (10,1,0) puts the Indoor snapshot in
            // force.
            player.transform.position = new Vector3(10, 0, 0);
            Engine.Frame();
            Assert.Same(indoor, mixer.snapshotInForce);

            var target = new GameObject("Target").transform;
            target.position = new Vector3(1, 2, 3);
            var follow = body.AddComponent<VRHeadFollow>();
            Engine.Frame();
            // With no view target the look-at weight is 0; with one it is 1, and the look-at
            // position follows the target to z 3.
            Assert.Equal(0f, anim.lookAtWeight);
            follow.viewTarget = target;
            Engine.Frame();
            Assert.Equal(1f, anim.lookAtWeight);
            Assert.Equal(3f, anim.lookAtPosition.z);
        }
    }
}
