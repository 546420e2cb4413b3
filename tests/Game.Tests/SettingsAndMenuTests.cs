/*
 * Checks that Settings and MainMenu save toggles and input bindings to PlayerPrefs and restore
 * them after NewRun, that the menu's wipe, quit and Escape paths work, and how ExecuteHandler
 * counts frames and time. BuildMenu builds a Settings and a MainMenu with four toggles whose
 * onValueChanged events call the matching menu handlers, then runs a frame. A test must build
 * these again after each NewRun.
 */
using System.IO;
using System.Linq;
using System.Text;
using Fungus;
using TeamUtility.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    public class SettingsAndMenuTests : World
    {
        Settings settings;
        MainMenu menu;

        void BuildMenu()
        {
            // The settings and menu fields are reassigned on every build, so after NewRun they
            // refer to the new run's objects.
            settings = Build("Settings", go => go.AddComponent<Settings>()).GetComponent<Settings>();
            Build("MainMenu", go =>
            {
                menu = go.AddComponent<MainMenu>();
                menu.vrToggle = go.AddComponent<Toggle>();
                menu.conToggle = new GameObject("Controller").AddComponent<Toggle>();
                menu.disToggle = new GameObject("Distortion").AddComponent<Toggle>();
                menu.bodyToggle = new GameObject("Body").AddComponent<Toggle>();
                menu.vrToggle.onValueChanged.AddListener(menu.VRMode);
                menu.conToggle.onValueChanged.AddListener(menu.Controller);
                menu.disToggle.onValueChanged.AddListener(menu.Distortion);
                menu.bodyToggle.onValueChanged.AddListener(menu.ShowBody);
            });
            Engine.Frame();
        }

        [Fact]
        public void Settings_restore_saved_values_and_keep_toggled_ones_into_a_new_run()
        {
            BuildMenu();
            // A fresh run starts with VR mode on.
            Assert.True(settings.VRMode);
            menu.vrToggle.isOn = false;
            menu.conToggle.isOn = true;
            // A Toggle only raises onValueChanged when its value changes. Switching off and then
            // on makes sure Distortion(true) is actually called.
            menu.disToggle.isOn = false;
            menu.disToggle.isOn = true;
            menu.bodyToggle.isOn = false;
            // The controller choice is written to PlayerPrefs as soon as the toggle changes,
            // before any quit.
            Assert.Equal(1, PlayerPrefs.GetInt("controller"));
            Application.Quit();
            Engine.Frame();

            // The second run restores all four saved values into Settings. It also shows them on
            // the new menu's toggles.
            NewRun();
            BuildMenu();
            Assert.False(settings.VRMode);
            Assert.True(settings.controller && settings.distortion && !settings.showBody);
            Assert.True(menu.conToggle.isOn);
            Assert.False(menu.bodyToggle.isOn);

            NewRun();
            // A dev-mode Settings with VRMode set false during building is expected to report both
            // VRMode and controller as false.
            var dev = Build("Settings", go => { var s = go.AddComponent<Settings>(); s.devMode = true; s.VRMode = false; }).GetComponent<Settings>();
            Assert.False(dev.VRMode);
            Assert.False(dev.controller);
        }

        [Fact]
        public void Menu_saves_changed_bindings_when_disabled_and_restores_them_in_a_new_run()
        {
            BuildMenu();
            // The binding is changed only in memory. Disabling the menu writes the input
            // configuration XML to PlayerPrefs.
            InputManager.GetAxisConfiguration(PlayerID.One, "Interact").positive = KeyCode.Q;
            menu.gameObject.SetActive(false);
            Assert.Contains("<positive>Q</positive>", PlayerPrefs.GetString("MyGame.InputConfig"));
            Application.Quit();
            Engine.Frame();

            NewRun();
            // Defaults are restored before the menu is built again, so Q can only drive Interact
            // if the menu reloads the saved configuration.
            InputManager.RestoreDefaults();
            BuildMenu();
            Engine.HoldKey(KeyCode.Q, true);
            Assert.Equal(1f, InputManager.GetAxis("Interact", PlayerID.One));
        }

        [Fact]
        public void WipeData_clears_the_prefs_and_Quit_or_Escape_ends_the_application()
        {
            BuildMenu();
            // Controller(true) creates the "controller" key, which WipeData is then expected to
            // remove.
            settings.Controller(true);
            menu.WipeData();
            Assert.False(PlayerPrefs.HasKey("controller"));

            menu.Quit();
            Engine.Frame();
            Assert.True(Engine.HasQuit);

            NewRun();
            BuildMenu();
            // A frame without Escape must not quit, so the later quit comes only from the key
            // press.
            Engine.Frame();
            Assert.False(Engine.HasQuit);
            Engine.PressKey(KeyCode.Escape);
            Engine.Frame();
            Assert.True(Engine.HasQuit);
        }

        [Fact]
        public void ExecuteHandler_fires_on_its_start_frame_its_repeats_and_its_start_time()
        {
            var once = Build("Once", go => go.AddComponent<ExecuteHandler>().UpdateExecuteStartOnFrame = 3).GetComponent<ExecuteHandler>();
            var repeat = Build("Repeat", go => { var h = go.AddComponent<ExecuteHandler>(); h.UpdateExecuteStartOnFrame = 3; h.UpdateExecuteRepeat = true; }).GetComponent<ExecuteHandler>();
            var onceFired = new StringBuilder();
            var repeatFired = new StringBuilder();
            // The loop counts frames from 1 and runs a frame after each check. A handler starting
            // on frame 3 fires on 3 and is then destroyed, so the once check is guarded against
            // null. The repeating one fires every third frame: 3, 6 and 9.
            for (int frame = 1; frame <= 9; frame++)
            {
                if (once != null && once.HandleUpdateBasedEntry()) onceFired.Append(frame);
                if (repeat.HandleUpdateBasedEntry()) repeatFired.Append(frame);
                Engine.Frame();
            }
            Assert.Equal("3", onceFired.ToString());
            Assert.True(once == null);
            Assert.Equal("369", repeatFired.ToString());

            var timed = Build("Timed", go => { var h = go.AddComponent<ExecuteHandler>(); h.TimeExecuteStartAfter = 0.5f; h.TimeExecuteRepeatFrequency = 0; }).GetComponent<ExecuteHandler>();
            // Elapsed time adds up across calls: 0.3 s is below the 0.5 s start, and 0.6 s passes
            // it.
            Assert.False(timed.HandleTimeBasedEntry(0.3f));
            Assert.True(timed.HandleTimeBasedEntry(0.3f));
            Assert.True(timed.IsUpdateBasedExecution());
            Assert.Equal(1UL, timed.GetOperationId());

            var every = Build("Every", go => go.AddComponent<ExecuteHandler>().TimeExecuteRepeat = true).GetComponent<ExecuteHandler>();
            // 51 calls of 0.02 s, 1.02 s in all, fire exactly 10 times.
            Assert.Equal(10, Enumerable.Range(0, 51).Count(_ => every.HandleTimeBasedEntry(0.02f)));
            var delayed = Build("Delayed", go => go.AddComponent<ExecuteHandler>().TimeExecuteStartAfter = 2f).GetComponent<ExecuteHandler>();
            int firedOn = 0;
            // A 2 s start at 0.02 s per call is 100 calls, so it fires on the 100th or, with float
            // rounding, the 101st. The handler is then destroyed, which ends the loop.
            for (int frame = 1; frame <= 150 && delayed != null; frame++)
            {
                if (delayed.HandleTimeBasedEntry(0.02f)) firedOn = frame;
                Engine.Frame();
            }
            Assert.InRange(firedOn, 100, 101);
            Assert.True(delayed == null);
        }
    }
}
