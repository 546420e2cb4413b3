/*
 * Checks that killing a player and syncing its head rotation and position act differently on the
 * local player and on its remote copy. Spawn builds two identical players and registers them as a
 * pair through NetworkRelay.AddPlayer, with the local one flagged true. Each test then changes
 * only the local player's transform, or calls KillMe on one player, and checks both. Private
 * fields of the sync components are read and written by name through GetField and SetField, so
 * renaming those fields breaks these tests.
 */
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

namespace Game.Tests
{
    public class MultiplayerTests : World
    {
        /// <summary>
        /// The Head child holds the Camera that PlayerInteract faces with, and it is also the
        /// rotation sync's camTransform. The root transform is the one that position sync moves.
        /// The "Player" tag set here is what the kill test expects to see cleared.
        /// </summary>
        GameObject Player(string name) => Build(name, p =>
        {
            p.tag = "Player";
            var head = new GameObject("Head");
            head.transform.SetParent(p.transform, false);
            var body = new GameObject("Body");
            body.transform.SetParent(p.transform, false);
            var die = p.AddComponent<PlayerDie>();
            die.head = head;
            die.body = body;
            SetField(p.AddComponent<PlayerSyncPosition>(), "myTransform", p.transform);
            SetField(p.AddComponent<PlayerSyncRotation>(), "camTransform", head.transform);
            p.AddComponent<PlayerInteract>().CameraFacing = head.AddComponent<Camera>();
        });

        GameObject local, copy;

        /// <summary>
        /// A dev-mode Settings and a Reticle are built before the players, because the kill test
        /// later reads Reticle.instance. One frame runs before any test step.
        /// </summary>
        void Spawn()
        {
            Build("Settings", go => go.AddComponent<Settings>().devMode = true);
            Build("Reticle", r => { r.AddComponent<MeshRenderer>(); r.AddComponent<Reticle>(); });
            local = Player("Local");
            copy = Player("Copy");
            NetworkRelay.AddPlayer(local, true, copy);
            Engine.Frame();
        }

        static Transform Head(GameObject p) => p.transform.Find("Head");

        [Fact]
        public void Killing_the_local_player_strips_it_while_other_clients_hide_their_copy()
        {
            Spawn();
            // The local player stays active, but its body is hidden, its sync and interaction are
            // off, its tag is cleared and the reticle is hidden. A copy is deactivated as a whole.
            local.GetComponent<PlayerDie>().KillMe();
            Assert.True(local.activeSelf);
            Assert.False(local.transform.Find("Body").gameObject.activeSelf);
            Assert.False(local.GetComponent<PlayerSyncPosition>().enabled);
            Assert.False(local.GetComponent<PlayerSyncRotation>().enabled);
            Assert.False(local.GetComponent<PlayerInteract>().enabled);
            Assert.Equal("Untagged", local.tag);
            Assert.False(Reticle.instance.gameObject.activeSelf);

            copy.GetComponent<PlayerDie>().KillMe();
            Assert.False(copy.activeSelf);
        }

        [Fact]
        public void Head_rotation_is_sent_past_the_threshold_and_eased_toward_on_the_copies()
        {
            Spawn();
            var sync = copy.GetComponent<PlayerSyncRotation>();
            // A turn of 0.2 degrees stays below the send threshold, so after 0.2 s the copy's
            // received yaw is still 0.
            Head(local).localRotation = Quaternion.Euler(0.2f, 0.2f, 0);
            Engine.Run(0.2f);
            Assert.Equal(0f, GetField<Vector2>(sync, "syncCamRotation").y);

            // A turn to yaw 30 is received within one frame. The copy's head then eases toward it,
            // lying between 1 and 29 after the next frame and reaching 30 after a second.
            Head(local).localRotation = Quaternion.Euler(10, 30, 0);
            Engine.Frame();
            Assert.Equal(30f, GetField<Vector2>(sync, "syncCamRotation").y, 1);
            Engine.Frame();
            float partWay = Head(copy).localEulerAngles.y;
            Assert.InRange(partWay, 1f, 29f);
            Engine.Run(1f);
            Assert.Equal(30f, Head(copy).localEulerAngles.y, 0);
            Assert.Equal(10f, Head(copy).localEulerAngles.x, 0);
            // The local head keeps yaw 30, so easing on the copy never writes back to the sender.
            Assert.Equal(0f, Head(local).localEulerAngles.y - 30f, 0);

            // With historical interpolation, received rotations queue in syncCamRotList. After 2 s
            // the queue is drained and the head sits near the last sent yaw of 90.
            SetField(sync, "useHistoricalInterpolation", true);
            Head(local).localRotation = Quaternion.Euler(20, 60, 0);
            Engine.Frame();
            Head(local).localRotation = Quaternion.Euler(30, 90, 0);
            Engine.Frame();
            Assert.NotEmpty(GetField<System.Collections.Generic.List<Vector2>>(sync, "syncCamRotList"));
            Engine.Run(2f);
            Assert.Empty(GetField<System.Collections.Generic.List<Vector2>>(sync, "syncCamRotList"));
            Assert.InRange(Head(copy).localEulerAngles.y, 88f, 90.5f);
        }

        [Fact]
        public void Position_is_sent_past_a_small_threshold_and_eased_toward_on_the_copies()
        {
            Spawn();
            // An offset of 0.05 stays below the position threshold, so the copy stays at the
            // origin. The later jump to (4, 0, 2) is eased toward over several frames.
            local.transform.position = new Vector3(0.05f, 0, 0);
            Engine.Run(0.2f);
            Assert.Equal(Vector3.zero, copy.transform.position);
            local.transform.position = new Vector3(4, 0, 2);
            Engine.Frame();
            Engine.Frame();
            Assert.InRange(copy.transform.position.x, 0.1f, 3.9f);
            Engine.Run(1f);
            Assert.Equal(4f, copy.transform.position.x, 1);
            Assert.Equal(2f, copy.transform.position.z, 1);
            Assert.Equal(4f, local.transform.position.x);
        }
    }
}
