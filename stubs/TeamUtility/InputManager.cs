// Working replacement of the TeamUtility.IO input manager asset: named axes and buttons of player
// one, each bound to keys and to a gamepad axis or button read through the engine's Input, with
// the bindings saved to and loaded from XML.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

namespace TeamUtility.IO
{
    public enum PlayerID { One, Two, Three, Four }

    /// <summary>One named input: negative and positive keys, and a raw joystick axis. As a gamepad's raw
    /// vertical axis, Vertical is positive toward the player (down), so its up keys are negative.</summary>
    public class AxisConfiguration
    {
        public string name;
        public KeyCode positive, negative, altPositive, altNegative;
        public string joystickAxis;
        public float deadZone = 0.1f;

        public float Value()
        {
            if (Input.GetKey(positive) || Input.GetKey(altPositive)) return 1f;
            if (Input.GetKey(negative) || Input.GetKey(altNegative)) return -1f;
            float raw = joystickAxis == null ? 0f : Input.GetAxisRaw(joystickAxis);
            return Math.Abs(raw) < deadZone ? 0f : raw;
        }

        public bool ButtonDown() => Input.GetKeyDown(positive) || Input.GetKeyDown(altPositive);
    }

    public class InputManager : MonoBehaviour
    {
        static List<AxisConfiguration> bindings = Defaults();

        static List<AxisConfiguration> Defaults() => new List<AxisConfiguration>
        {
            new AxisConfiguration { name = "Horizontal", positive = KeyCode.D, negative = KeyCode.A, altPositive = KeyCode.RightArrow, altNegative = KeyCode.LeftArrow, joystickAxis = "joystick 1 axis 0" },
            new AxisConfiguration { name = "Vertical", positive = KeyCode.S, negative = KeyCode.W, altPositive = KeyCode.DownArrow, altNegative = KeyCode.UpArrow, joystickAxis = "joystick 1 axis 1" },
            new AxisConfiguration { name = "Interact", positive = KeyCode.E, altPositive = KeyCode.JoystickButton0 },
        };

        static AxisConfiguration Find(string name) =>
            bindings.FirstOrDefault(b => b.name == name) ?? throw new ArgumentException("Input axis " + name + " is not set up");

        /// <summary>
        /// In this stub players other than One always read 0. Keys jump straight to 1 or -1, with
        /// none of the sensitivity and gravity smoothing the asset applies to key-driven axes.
        /// </summary>
        public static float GetAxis(string name, PlayerID playerID = PlayerID.One) => playerID == PlayerID.One ? Find(name).Value() : 0f;
        public static bool GetButtonDown(string name, PlayerID playerID = PlayerID.One) => playerID == PlayerID.One && Find(name).ButtonDown();
        /// <summary>
        /// playerID is ignored here and player one's binding is returned; the asset looks a binding
        /// up in that player's own control scheme.
        /// </summary>
        public static AxisConfiguration GetAxisConfiguration(PlayerID playerID, string name) => Find(name);

        public static void Save(InputSaverXML saver) => saver.Save(bindings);
        public static void Load(InputLoaderXML loader) => bindings = loader.Load();

        /// <summary>Back to the bindings the asset ships with.</summary>
        public static void RestoreDefaults() => bindings = Defaults();
    }

    public class InputSaverXML
    {
        readonly StringBuilder output;
        public InputSaverXML(StringBuilder output) { this.output = output; }

        internal void Save(List<AxisConfiguration> axes)
        {
            var doc = new XElement("Input", new XElement("ControlScheme", new XAttribute("name", "Default"),
                axes.Select(a => new XElement("AxisConfiguration", new XAttribute("name", a.name),
                    new XElement("positive", a.positive), new XElement("negative", a.negative),
                    new XElement("altPositive", a.altPositive), new XElement("altNegative", a.altNegative),
                    new XElement("joystickAxis", a.joystickAxis ?? string.Empty), new XElement("deadZone", a.deadZone)))));
            output.Append(doc.ToString());
        }
    }

    public class InputLoaderXML
    {
        readonly TextReader input;
        public InputLoaderXML(TextReader input) { this.input = input; }

        internal List<AxisConfiguration> Load()
        {
            KeyCode Key(XElement e, string n) => (KeyCode)Enum.Parse(typeof(KeyCode), (string)e.Element(n));
            return XElement.Load(input).Element("ControlScheme").Elements("AxisConfiguration").Select(e => new AxisConfiguration
            {
                name = (string)e.Attribute("name"),
                positive = Key(e, "positive"), negative = Key(e, "negative"),
                altPositive = Key(e, "altPositive"), altNegative = Key(e, "altNegative"),
                joystickAxis = string.IsNullOrEmpty((string)e.Element("joystickAxis")) ? null : (string)e.Element("joystickAxis"),
                deadZone = (float)e.Element("deadZone"),
            }).ToList();
        }
    }
}
