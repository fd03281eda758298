// Stand-in for the game and its .NET script hook (namespaces GTA, GTA.Math, GTA.Native): only the
// members that the mod calls. Nothing is drawn; the world is a few lists, and what the player would
// see or hear is printed as one line on standard output.
using GTA.Math;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script
    {
        /// <summary>
        /// Stored but never read by this stub: the host runs every Tick once per typed command,
        /// whereas in the script hook Interval sets the milliseconds between a script's ticks.
        /// </summary>
        public int Interval { get; set; }
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;

        /// <summary>
        /// Lets time pass: the key pressed in this frame is let go by then.
        /// </summary>
        public static void Wait(int ms)
        {
            // Returns at once, unlike the script hook's Wait, which pauses the script for the
            // given milliseconds while the game runs on; here the only effect is that IsKeyPressed
            // reports no key for the rest of the frame.
            Game.PressedKey = Keys.None;
        }

        internal void RaiseKeyDown(Keys key)
        {
            KeyDown?.Invoke(this, new KeyEventArgs(key));
        }

        internal void RaiseTick()
        {
            Tick?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// An ini file: [section] lines, then name=value lines.
    /// </summary>
    public class ScriptSettings
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public static ScriptSettings Load(string filename)
        {
            var settings = new ScriptSettings();
            string[] lines;
            try
            {
                // File.Exists would not see through MONO_IOMAP; opening the file does.
                lines = File.ReadAllLines(filename);
            }
            catch (IOException)
            {
                return settings;
            }
            string section = "";
            foreach (var raw in lines)
            {
                var line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                }
                else if (equals > 0)
                {
                    settings.values[section + "]" + line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
                }
            }
            return settings;
        }

        public T GetValue<T>(string section, string name, T defaultValue)
        {
            string text;
            if (!values.TryGetValue(section + "]" + name, out text))
            {
                return defaultValue;
            }
            try
            {
                return (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return defaultValue;
            }
        }
    }

    public static class Game
    {
        /// <summary>
        /// The key that the player presses in this frame; Keys.None when none.
        /// </summary>
        internal static Keys PressedKey;

        public static Player Player { get; internal set; } = new Player();

        public static bool IsKeyPressed(Keys key)
        {
            // At most one key counts as pressed in a frame here, the one from the last press
            // command, while the script hook reports each key that is held down.
            return key == PressedKey;
        }

        public static void FadeScreenOut(int time)
        {
            Console.WriteLine("[screen] fade out, " + time + " ms");
        }

        public static void FadeScreenIn(int time)
        {
            Console.WriteLine("[screen] fade in, " + time + " ms");
        }
    }

    public class Player
    {
        public int Money { get; set; }
        public Ped Character { get; } = new Ped("player");
        public bool CanControlCharacter { get; set; } = true;
    }

    public abstract class Entity
    {
        protected Entity(string model)
        {
            Model = model;
        }

        public string Model { get; }
        public Vector3 Position { get; set; }
        public float Heading { get; set; }

        public void Delete()
        {
            World.Entities.Remove(this);
        }

        public override string ToString()
        {
            return Model + " at " + Position + " heading " + Heading.ToString(CultureInfo.InvariantCulture);
        }
    }

    public class Ped : Entity
    {
        internal Ped(string model) : base(model)
        {
            Task = new Tasks(this);
            Weapons = new WeaponCollection();
        }

        public Vehicle CurrentVehicle { get; internal set; }
        public Tasks Task { get; }
        public WeaponCollection Weapons { get; }
        internal string Scenario;

        public override string ToString()
        {
            return base.ToString() + (Scenario == null ? "" : ", " + Scenario) + (Weapons.Weapon == null ? "" : ", " + Weapons.Weapon);
        }
    }

    public class Tasks
    {
        private readonly Ped ped;

        internal Tasks(Ped ped)
        {
            this.ped = ped;
        }

        public void StartScenario(string name)
        {
            ped.Scenario = name;
        }

        public void LeaveVehicle(Vehicle vehicle, LeaveVehicleFlags flags)
        {
            if (ped.CurrentVehicle == vehicle)
            {
                ped.CurrentVehicle = null;
            }
        }

        public void ClearAll()
        {
            ped.Scenario = null;
        }
    }

    public class WeaponCollection
    {
        internal string Weapon;

        public void Give(WeaponHash weapon, int ammo, bool equipNow, bool isAmmoLoaded)
        {
            // Keeps only a text of the last weapon given and ignores equipNow and isAmmoLoaded,
            // whereas the script hook adds the weapon to the ped's inventory alongside those it
            // already has.
            Weapon = weapon + " x" + ammo;
        }
    }

    public class Vehicle : Entity
    {
        internal Vehicle(string model) : base(model)
        {
        }

        public bool IsDriveable { get; set; } = true;
    }

    public class Blip
    {
        internal Blip(Vector3 position)
        {
            Position = position;
        }

        public Vector3 Position { get; }
        public float Scale { get; set; }
        public BlipSprite Sprite { get; set; }
        public bool IsFlashing { get; set; }
        public bool IsShortRange { get; set; }
        public string Name { get; set; }
        public BlipColor Color { get; set; }
        public bool ShowRoute { get; set; }

        public void Remove()
        {
            World.Blips.Remove(this);
        }

        public override string ToString()
        {
            return "\"" + Name + "\" at " + Position + (ShowRoute ? ", route shown" : "");
        }
    }

    public struct Model
    {
        public Model(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static implicit operator Model(string name)
        {
            return new Model(name);
        }

        public static implicit operator Model(VehicleHash hash)
        {
            return new Model(hash.ToString());
        }
    }

    /// <summary>
    /// What exists: the peds and vehicles, the blips, and the markers drawn in the last frame.
    /// </summary>
    public static class World
    {
        internal static readonly List<Entity> Entities = new List<Entity>();
        internal static readonly List<Blip> Blips = new List<Blip>();
        internal static readonly List<string> Markers = new List<string>();

        public static Blip CreateBlip(Vector3 position)
        {
            var blip = new Blip(position);
            Blips.Add(blip);
            return blip;
        }

        public static Ped CreatePed(Model model, Vector3 position, float heading = 0f)
        {
            return Add(new Ped(model.Name), position, heading);
        }

        public static Vehicle CreateVehicle(Model model, Vector3 position, float heading = 0f)
        {
            return Add(new Vehicle(model.Name), position, heading);
        }

        private static T Add<T>(T entity, Vector3 position, float heading) where T : Entity
        {
            entity.Position = position;
            entity.Heading = heading;
            Entities.Add(entity);
            return entity;
        }

        public static void DrawMarker(MarkerType type, Vector3 pos, Vector3 dir, Vector3 rot, Vector3 scale, Color color)
        {
            Markers.Add(type + " " + color.Name + " at " + pos);
        }
    }

    public static class UI
    {
        private static string lastFrameHelp;
        private static string help;

        public static void Notify(string message)
        {
            Console.WriteLine("[notify] " + message);
        }

        /// <summary>
        /// Printed only when its text differs from the last frame's.
        /// </summary>
        public static void ShowHelpMessage(string message, int duration, bool sound)
        {
            if (message != lastFrameHelp && message != help)
            {
                Console.WriteLine("[help] " + message);
            }
            help = message;
        }

        internal static void NewFrame()
        {
            lastFrameHelp = help;
            help = null;
        }
    }

    public enum BlipSprite { Drugs }
    public enum BlipColor { Yellow }
    public enum MarkerType { HorizontalCircleFat, UpsideDownCone }
    public enum VehicleHash { Speedo }
    public enum WeaponHash { AssaultRifle }
    public enum LeaveVehicleFlags { None }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public float DistanceTo(Vector3 position)
        {
            float dx = X - position.X, dy = Y - position.Y, dz = Z - position.Z;
            return (float)System.Math.Sqrt(dx * dx + dy * dy + dz * dz);
        }

        public override string ToString()
        {
            return string.Join(" ", new[] { X, Y, Z }.Select(v => v.ToString(CultureInfo.InvariantCulture)));
        }
    }
}

namespace GTA.Native
{
    public static class Function
    {
        public static void Call(Hash hash, params object[] arguments)
        {
            Console.WriteLine("[native] " + hash + "(" + string.Join(", ", arguments.Select(Show)) + ")");
        }

        public static T Call<T>(Hash hash, params object[] arguments)
        {
            Call(hash, arguments);
            // Always gives the default of T (0, false or null), where the script hook returns what
            // the native function returns.
            return default(T);
        }

        private static string Show(object argument)
        {
            return argument is string ? "\"" + argument + "\"" : Convert.ToString(argument, CultureInfo.InvariantCulture);
        }
    }

    public enum Hash
    {
        ADD_TO_CLOCK_TIME,
        _ENABLE_INTERIOR_PROP,
        REFRESH_INTERIOR,
        PLAY_SOUND_FRONTEND,
        _SET_NOTIFICATION_TEXT_ENTRY,
        _ADD_TEXT_COMPONENT_SUBSTRING_PLAYER_NAME,
        _SET_NOTIFICATION_MESSAGE_CLAN_TAG_2,
        _DRAW_NOTIFICATION
    }
}
