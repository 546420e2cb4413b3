/*
 * Checks 3D model ad placements against served placement JSON and a served OBJ model. Scene serves
 * an object3d placement for each id, all pointing at the same car.obj, then loads a scene and
 * builds the main camera. Placement builds a placement with a "Default" child that is shown until
 * a model loads. The tests cover several paths: fitting, alignment and revolving of loaded models;
 * failed loads; the view, gaze and impression events a tracker sends as the camera turns; the
 * Rotator and frustum helper; and a gaze-filled revolve button.
 */
using System.Linq;
using Quarafen.Interface;
using Quarafen.Internal;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class Object3dTests : AdWorld
    {
        GameObject cam;
        /// <summary>
        /// Two vertices make a box 2 wide and 1 high and deep. A fitted scale of 0.5 gives the
        /// 1-unit-wide bounds asserted below.
        /// </summary>
        const string Model = "o Body\nv -1 -0.5 -0.5\nv 1 0.5 0.5\n";

        void Scene(params string[] ids)
        {
            // Every id gets its own placement JSON, but all of them name the same car.obj. This is
            // what lets a test expect a single model download.
            foreach (string id in ids)
                Serve("placements/" + id + ".json", "{\"id\":\"" + id + "\",\"type\":\"object3d\",\"url\":\"http://cdn.quarafen.example/car.obj\",\"adType\":\"image3d\",\"adId\":\"m1\"}");
            Serve("car.obj", Model);
            Engine.RegisterScene("Game", () => { });
            Engine.LoadFirstScene("Game");
            cam = Build("Camera", c => { c.tag = "MainCamera"; c.AddComponent<Camera>(); });
        }

        /// <summary>
        /// PartAd is added and its misspelled deaultGraphic field is set. The code then expects an
        /// Object3dPlacement component to already be on the object before it sets the id and
        /// alignment.
        /// </summary>
        Object3dPlacement Placement(string id, Vector3 at, Object3dAlignment align = Object3dAlignment.Middle) => Build(id, p =>
        {
            p.transform.position = at;
            var graphic = new GameObject("Default");
            graphic.transform.SetParent(p.transform, false);
            p.AddComponent<PartAd>().deaultGraphic = graphic;
            var placement = p.GetComponent<Object3dPlacement>();
            placement.placementId = id;
            placement.modelAlignment = align;
        }).GetComponent<Object3dPlacement>();

        /// <summary>
        /// The loaded model is looked up as "car(Clone)" under the placement. The lookup is null
        /// until loading finishes and after the model is destroyed.
        /// </summary>
        static Transform ModelOf(Object3dPlacement p) => p.transform.Find("car(Clone)");
        /// <summary>
        /// The camera stays at the origin, so yaw 0 faces +z where most placements sit. Yaw -90
        /// faces -x and yaw 90 faces +x.
        /// </summary>
        void Look(float yaw) => cam.transform.rotation = Quaternion.Euler(0, yaw, 0);

        [Fact]
        public void Placements_load_their_model_once_fitted_aligned_and_revolving()
        {
            Scene("middle", "bottom");
            var middle = Placement("middle", new Vector3(0, 0, 4));
            // This placement is 0.5 units from the first one, so it is expected to deactivate
            // itself and log that it is too close.
            var tooClose = Placement("middle", new Vector3(0.5f, 0, 4));
            var bottom = Placement("bottom", new Vector3(6, 0, 4), Object3dAlignment.Bottom);
            Assert.True(Until(() => ModelOf(middle) != null && ModelOf(bottom) != null));
            Assert.False(tooClose.gameObject.activeSelf);
            Assert.True(Logged("positioned too close to another placement"));
            Assert.NotNull(middle.GetComponent<Object3dPlacementTracker>());
            Assert.False(middle.transform.Find("Default").gameObject.activeSelf);

            Renderer shown = ModelOf(middle).GetComponentInChildren<Renderer>();
            // The model is 2 units wide, so a scale of 0.5 yields the 1-unit bounds. The middle
            // alignment centres it on the placement at y 0 and z 4, while the bottom alignment is
            // expected to put its lowest point at y -0.5.
            Assert.Equal(0.5f, ModelOf(middle).localScale.x, 3);
            Assert.Equal(1f, shown.bounds.size.x, 3);
            Assert.Equal(4f, shown.bounds.center.z, 3);
            Assert.Equal(0f, shown.bounds.center.y, 3);
            Assert.True(shown.GetComponent<BoxCollider>().isTrigger);
            Assert.Equal(-0.5f, ModelOf(bottom).GetComponentInChildren<Renderer>().bounds.min.y, 3);
            Assert.Single(Requests("/car.obj"));

            // Two placement requests were already made, so prefetching adds a third. The shown
            // model stays the same until RevolveAd, which destroys it (Unity then compares it
            // equal to null) and shows a new one. car.obj is still downloaded only once.
            Transform first = ModelOf(middle);
            middle.PrefetchNextAd();
            Assert.True(Until(() => Requests("/placement").Count == 3));
            Engine.Run(0.5f);
            Assert.Same(first, ModelOf(middle));
            middle.RevolveAd();
            Engine.Frame();
            Assert.True(first == null);
            Assert.NotNull(ModelOf(middle));
            Assert.Single(Requests("/car.obj"));
        }

        [Theory]
        [InlineData("o Empty\n")]
        [InlineData(null)]
        public void A_bundle_without_a_model_or_a_failed_download_shows_nothing(string bundle)
        {
            Scene("middle");
            // A null case deletes the served file so the download fails. The other case serves an
            // OBJ with no vertices. Both are expected to log a null asset and keep the default
            // graphic visible.
            if (bundle == null) System.IO.File.Delete(System.IO.Path.Combine(adData, "car.obj"));
            else Serve("car.obj", bundle);
            var middle = Placement("middle", new Vector3(0, 0, 4));
            Assert.True(Until(() => Logged("Acquired asset came back null")));
            Assert.Null(ModelOf(middle));
            Assert.True(middle.transform.Find("Default").gameObject.activeSelf);

            // Once the placement JSON is gone, the next prefetch logs an invalid id. The queue for
            // "middle" still holds exactly one unit, and its info is set.
            System.IO.File.Delete(System.IO.Path.Combine(adData, "placements", "middle.json"));
            middle.PrefetchNextAd();
            Assert.True(Until(() => Logged("Invalid placement ID: [middle]")));
            var queues = GetField<System.Collections.Generic.Dictionary<string, System.Collections.Generic.List<Object3dAdUnit>>>(AdManager.Instance, "object3dAdUnitQueuesByPlacementId");
            Assert.NotNull(Assert.Single(queues["middle"]).info);
        }

        [Fact]
        public void The_tracker_reports_view_and_gaze_spans_with_one_request_and_impression()
        {
            Scene("middle");
            Serve("placements/empty.json", "{\"id\":\"empty\",\"message\":\"no fill\"}");
            // The camera first faces the "no fill" placement at -x. That placement sends exactly
            // one Request event, and no EnterView is sent while the loaded model is out of view.
            Look(-90);
            var empty = Placement("empty", new Vector3(-4, 0, 0));
            var middle = Placement("middle", new Vector3(0, 0, 4));
            Assert.True(Until(() => ModelOf(middle) != null && Sent("Request")));
            Engine.Run(0.5f);
            Assert.Equal(1, Count("/request {\"eventType\":\"Request\",\"placementId\":\"empty\""));
            Assert.False(Sent("EnterView"));

            // Facing the model sends StartGaze, EnterView, Impression and its own Request. After
            // another 0.2 s, each has still been sent only once.
            Look(0);
            float start = Time.time;
            Engine.Run(1f);
            Assert.True(Until(() => Sent("StartGaze") && Sent("EnterView") && Sent("\"eventType\":\"Impression\"") && Sent("\"Request\",\"placementId\":\"middle\"")));
            Engine.Run(0.2f);
            Assert.Equal(1, Count("EnterView"));
            Assert.Equal(1, Count("\"eventType\":\"Impression\""));
            Assert.Equal(1, Count("\"Request\",\"placementId\":\"middle\""));
            Look(90);
            float span = Time.time - start;
            Engine.Frame();
            Assert.True(Until(() => Sent("LeaveView") && Sent("EndGaze")));
            string leave = Events.First(e => e.Contains("LeaveView"));
            // The number after the 14-character `timeMeasured":` key, up to the closing brace,
            // must match the time since the camera turned to the model, within 0.05 s.
            Assert.InRange(float.Parse(leave.Substring(leave.IndexOf("timeMeasured\":") + 14).TrimEnd('}'), System.Globalization.CultureInfo.InvariantCulture), span - 0.05f, span + 0.05f);

            Look(-90);
            Engine.Run(0.3f);
            Look(0);
            // The wall at z 2 lies between the camera and the model, so returning the view counts
            // a second EnterView while StartGaze stays at one.
            Build("Wall", w => { w.transform.position = new Vector3(0, 0, 2); w.AddComponent<BoxCollider>(); });
            Engine.Run(0.3f);
            Assert.True(Until(() => Count("EnterView") == 2));
            Assert.Equal(1, Count("StartGaze"));
            // Quitting closes the open view with a second LeaveView. The short sleep checks that
            // no third LeaveView and no extra Impression arrive later.
            Application.Quit();
            Engine.Frame();
            Assert.True(System.Threading.SpinWait.SpinUntil(() => Count("LeaveView") == 2, 5000));
            System.Threading.Thread.Sleep(200);
            Assert.Equal(2, Count("LeaveView"));
            Assert.Equal(1, Count("\"eventType\":\"Impression\""));
        }

        [Fact]
        public void Rotator_eases_toward_the_camera_yaw_and_visibility_follows_the_frustum()
        {
            // The scene has no placements. The first frame snaps the ad to the camera's yaw of 90,
            // and x becomes 4. Later frames ease it toward yaw 0, so it is partway after one frame
            // and within a degree after 3 s.
            Scene();
            Look(90);
            var ad = Build("Ad", a => { a.transform.position = new Vector3(0, 0, 4); a.AddComponent<Rotator>(); });
            Engine.Frame();
            Assert.Equal(4f, ad.transform.position.x, 3);
            Assert.Equal(90f, ad.transform.eulerAngles.y, 1);
            Look(0);
            Engine.Frame();
            float eased = ad.transform.eulerAngles.y;
            Assert.InRange(eased, 1f, 89f);
            Engine.Run(3f);
            Assert.InRange(ad.transform.eulerAngles.y, 0f, 1f);

            // The mesh spans -1 to 1 around z 5, inside the frustum at yaw 0 and outside it at
            // 180. A null camera counts as not visible.
            var box = Build("Box", b => { b.transform.position = new Vector3(0, 0, 5); b.AddComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { -Vector3.one, Vector3.one } }; b.AddComponent<MeshRenderer>(); }).GetComponent<Renderer>();
            Camera camera = cam.GetComponent<Camera>();
            Assert.True(box.IsVisibleFrom(camera));
            Look(180);
            Assert.False(box.IsVisibleFrom(camera));
            Assert.False(box.IsVisibleFrom(null));
        }

        [Fact]
        public void Gazing_at_a_sample_button_fills_then_presses_it_and_looking_away_resets_it()
        {
            Scene("middle");
            var middle = Placement("middle", new Vector3(0, 0, 6));
            Image fill = null;
            // The camera is inactive while SampleGazeSelection is added, so fillImage is set
            // before the component's Awake and OnEnable run on reactivation.
            cam.SetActive(false);
            fill = cam.AddComponent<Image>();
            cam.AddComponent<SampleGazeSelection>().fillImage = fill;
            cam.SetActive(true);
            AdRevolveSampleTrigger Trigger(float x) => Build("Revolve", t =>
            {
                t.transform.position = new Vector3(x, 0, 2);
                t.transform.localScale = new Vector3(1, 1, 0.1f);
                t.AddComponent<BoxCollider>();
                var added = t.AddComponent<AdRevolveSampleTrigger>();
                added.buttonText = t.AddComponent<Text>();
                added.object3dControl = middle;
            }).GetComponent<AdRevolveSampleTrigger>();
            // The triggers sit at x 0 and x 1.5, 2 units ahead. Yaw 36.87 is atan(1.5 / 2), which
            // aims at the second trigger.
            AdRevolveSampleTrigger trigger = Trigger(0);
            Trigger(1.5f);
            Assert.Equal("Look Here To\nRevolve Ad", trigger.buttonText.text);
            Assert.NotNull(trigger.GetComponent<Button>());
            Look(90);
            Assert.True(Until(() => ModelOf(middle) != null));
            Transform first = ModelOf(middle);
            Look(0);
            // After 0.76 s of gaze the fill is about half, so a full fill takes about 1.52 s, the
            // span used later to press the button.
            Engine.Run(0.76f);
            Assert.InRange(fill.fillAmount, 0.48f, 0.53f);
            // Moving to the other button restarts the fill near 0. Looking away from both sets it
            // to 0 and ends the model's view.
            Look(36.87f);
            Engine.Frame();
            Assert.InRange(fill.fillAmount, 0f, 0.05f);
            Look(90);
            Engine.Frame();
            Assert.Equal(0f, fill.fillAmount);
            Assert.True(Until(() => Count("LeaveView") == 1));
            Look(0);
            // A full gaze presses the button, which revolves the ad. The old model is destroyed, a
            // new one loads, and a second LeaveView is sent.
            Engine.Run(1.52f);
            Engine.Frame();
            Assert.True(first == null);
            Assert.True(Until(() => ModelOf(middle) != null));
            Assert.True(Until(() => Count("LeaveView") == 2));
        }
    }
}
