// A stand-in for GTA V with ScriptHookVDotNet, not their API.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using GTA.Math;
using GTA.Native;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick, Aborted;
        public event KeyEventHandler KeyUp;

        protected Script() => Settings = new ScriptSettings(Path.ChangeExtension(GetType().Assembly.Location, "ini"));

        public readonly ScriptSettings Settings;

        public static void Yield() => Host.Frame();

        internal void RaiseTick() => Tick?.Invoke(this, EventArgs.Empty);

        internal void RaiseKeyUp(Keys key) => KeyUp?.Invoke(this, new KeyEventArgs(key));

        internal void RaiseAborted() => Aborted?.Invoke(this, EventArgs.Empty);
    }

    public class ScriptSettings
    {
        private readonly string _text;

        internal ScriptSettings(string path) => _text = File.Exists(path) ? File.ReadAllText(path) : "";

        public T GetValue<T>(string section, string name, T defaultValue)
        {
            string value = Regex.Match(_text, $@"^\[{section}][^[]*^{name} *= *(\S+)", RegexOptions.Multiline).Groups[1].Value;

            return value == "" ? defaultValue : (T)(typeof(T).IsEnum ? Enum.Parse(typeof(T), value) : Convert.ChangeType(value, typeof(T)));
        }
    }

    public static class Game
    {
        public static Player Player;

        /// <summary>
        /// Uses the .NET string hash, unlike ScriptHookVDotNet, which uses the game's own name
        /// hash.
        /// </summary>
        public static int GenerateHash(string name) => name.GetHashCode();

        public static bool IsKeyPressed(Keys key) => Host.Key == key;
    }

    public class Player
    {
        public Ped Character;

        public void ChangeModel(Model model) => Character.Model = model;
    }

    public class Ped
    {
        private bool _defaultClothes, _released;

        public bool IsDead;
        public Model Model;
        public Vector3 Position;
        public Blip CurrentBlip;

        public Blip AddBlip() => CurrentBlip = new Blip { Ped = this };

        public void SetDefaultClothes() => _defaultClothes = true;

        public void MarkAsNoLongerNeeded() => _released = true;

        public override string ToString() => $"{Model.Name} {Position} {(IsDead ? "dead" : "alive")}, released {_released}, default clothes {_defaultClothes}, blip {(CurrentBlip == null ? "none" : CurrentBlip.Color + " " + CurrentBlip.Name)}";
    }

    public class Model
    {
        public Model(string name) => Name = name;

        public readonly string Name;
        public int Hash => Game.GenerateHash(Name);
        /// <summary>
        /// Only checks for a non-blank name, unlike ScriptHookVDotNet, which asks the game whether
        /// the model exists.
        /// </summary>
        public bool IsValid => Name.Trim() != "";
        public bool IsLoaded => IsValid && Host.Loaded.Contains(Hash);

        public void Request() => Host.Requested.Add(Hash);

        public void MarkAsNoLongerNeeded() => Host.Loaded.Remove(Hash);
    }

    public class Blip
    {
        internal Ped Ped;

        public BlipColor Color;
        public string Name;

        public static bool Exists(Blip blip) => blip != null;

        public void Remove() => Ped.CurrentBlip = null;
    }

    public enum BlipColor
    {
        White, Blue
    }

    public static class World
    {
        /// <summary>
        /// Always 0 in this stub, unlike ScriptHookVDotNet, which asks the game for the ground
        /// height at the position.
        /// </summary>
        public static float GetGroundHeight(Vector3 position) => 0f;

        public static Ped CreatePed(Model model, Vector3 position)
        {
            Ped ped = new Ped { Model = model, Position = position };
            Host.Peds.Add(ped);
            return ped;
        }
    }

    public static class UI
    {
        /// <summary>
        /// Writes to the console here, unlike ScriptHookVDotNet, which shows an in-game
        /// notification.
        /// </summary>
        public static void Notify(string message) => Console.WriteLine(message);
    }

    public class Scaleform
    {
        private string _prompt;

        /// <summary>
        /// The id is ignored here, unlike ScriptHookVDotNet, which loads the named Scaleform movie.
        /// </summary>
        public Scaleform(string scaleformId)
        {
        }

        public void CallFunction(string function, params object[] args)
        {
            if (function == "SET_DATA_SLOT")
                _prompt = (string)args[2];
        }

        public void Render2D() => Console.WriteLine(_prompt);

        public void Dispose() => _prompt = null;
    }
}

namespace GTA.Math
{
    public struct Vector3
    {
        public float X, Y, Z;

        /// <summary>
        /// Shifts the point along X only, unlike ScriptHookVDotNet, which picks a random point at
        /// that distance around it.
        /// </summary>
        public Vector3 Around(float distance) => new Vector3 { X = X + distance, Y = Y, Z = Z };

        public override string ToString() => $"({X}, {Y}, {Z})";
    }
}

namespace GTA.Native
{
    // The game's side: a typed line is a frame.
    public static class Host
    {
        public static readonly List<Script> Scripts = new List<Script>();
        public static readonly List<Ped> Peds = new List<Ped>();
        public static readonly HashSet<int> Requested = new HashSet<int>(), Loaded = new HashSet<int>();
        public static Keys Key;

        public static void Main()
        {
            Start();

            for (string line; (line = Console.ReadLine()) != null;)
                Play(line);

            Abort();
        }

        public static void Start()
        {
            Scripts.Clear();
            Peds.Clear();
            Loaded.Clear();
            Game.Player = new Player { Character = new Ped { Model = new Model("PLAYER_ZERO"), Position = new Vector3 { Z = 1f } } };

            foreach (string file in Directory.GetFiles("scripts", "*.dll"))
                foreach (Type type in Assembly.LoadFrom(file).GetTypes())
                    if (type.IsSubclassOf(typeof(Script)))
                        Scripts.Add((Script)Activator.CreateInstance(type));
        }

        public static void Play(string line)
        {
            Game.Player.Character.IsDead = line == "die";

            if (line == "kill")
                Peds.ForEach(ped => ped.IsDead = true);

            if (line == "world")
                ListWorld();

            if (Enum.TryParse(line, out Key))
                Scripts.ForEach(script => script.RaiseKeyUp(Key));

            Scripts.ForEach(script => script.RaiseTick());
            Frame();
        }

        public static void Abort()
        {
            Scripts.ForEach(script => script.RaiseAborted());
            ListWorld();
        }

        // Requested models load, and the key is let go.
        internal static void Frame()
        {
            Loaded.UnionWith(Requested);
            Requested.Clear();
            Key = Keys.None;
        }

        private static void ListWorld()
        {
            Console.WriteLine("player " + Game.Player.Character);
            Peds.ForEach(Console.WriteLine);
        }
    }
}
