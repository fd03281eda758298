// Stand-in for the game's host part: loads every scripts\*.dll of the working folder and creates each
// Script subclass in it, then reads the player's typed commands, one a line, and after each runs one
// frame (the KeyDown of a pressed key, then every script's Tick). The end of input ends it.
using GTA.Math;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace GTA
{
    public static class Host
    {
        private const string Usage = "commands: money N | goto X Y Z | press KEY | enter | status | tick";
        private static readonly List<Script> scripts = new List<Script>();

        public static void Main()
        {
            Start();
            Run(Console.In);
        }

        /// <summary>
        /// A new world with the player at 0 0 0 and no cash, and the scripts loaded.
        /// </summary>
        public static void Start()
        {
            Game.Player = new Player();
            World.Entities.Clear();
            World.Blips.Clear();
            scripts.Clear();
            foreach (var file in Directory.GetFiles("scripts", "*.dll"))
            {
                foreach (var type in Assembly.LoadFrom(file).GetTypes().Where(t => t.IsSubclassOf(typeof(Script)) && !t.IsAbstract))
                {
                    scripts.Add((Script)Activator.CreateInstance(type));
                }
            }
        }

        public static void Run(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
            {
                Keys key = Keys.None;
                try
                {
                    key = Command(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine(Usage);
                }
                Frame(key);
            }
        }

        private static Keys Command(string[] words)
        {
            var player = Game.Player;
            var character = player.Character;
            switch (words.Length == 0 ? "tick" : words[0])
            {
                case "money":
                    player.Money = int.Parse(words[1]);
                    break;
                case "goto":
                    var floats = words.Skip(1).Select(w => float.Parse(w, CultureInfo.InvariantCulture)).ToArray();
                    character.Position = new Vector3(floats[0], floats[1], floats[2]);
                    if (character.CurrentVehicle != null)
                    {
                        character.CurrentVehicle.Position = character.Position;
                    }
                    break;
                case "press":
                    return (Keys)Enum.Parse(typeof(Keys), words[1], true);
                case "enter":
                    var vehicle = World.Entities.OfType<Vehicle>().OrderBy(v => v.Position.DistanceTo(character.Position)).FirstOrDefault();
                    if (vehicle == null || vehicle.Position.DistanceTo(character.Position) > 5f)
                    {
                        Console.WriteLine("no vehicle within 5 units");
                        break;
                    }
                    character.CurrentVehicle = vehicle;
                    character.Position = vehicle.Position;
                    break;
                case "status":
                    Console.WriteLine("cash " + player.Money + ", " + character + ", vehicle " + (character.CurrentVehicle?.Model ?? "none"));
                    foreach (var entity in World.Entities)
                    {
                        Console.WriteLine((entity is Ped ? "ped " : "vehicle ") + entity);
                    }
                    foreach (var blip in World.Blips)
                    {
                        Console.WriteLine("blip " + blip);
                    }
                    foreach (var marker in World.Markers)
                    {
                        Console.WriteLine("marker " + marker);
                    }
                    break;
                case "tick":
                    break;
                default:
                    Console.WriteLine(Usage);
                    break;
            }
            return Keys.None;
        }

        private static void Frame(Keys key)
        {
            Game.PressedKey = key;
            World.Markers.Clear();
            UI.NewFrame();
            if (key != Keys.None)
            {
                scripts.ForEach(script => script.RaiseKeyDown(key));
            }
            // Every script ticks once a frame whatever its Interval, unlike the script hook, which
            // waits Interval ms between ticks.
            scripts.ForEach(script => script.RaiseTick());
        }
    }
}
