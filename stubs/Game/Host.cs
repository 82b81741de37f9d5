// Stand-in for the script hook's loader and the game's frame loop: Game.exe loads every Script subclass
// from the .dll files beside it, then runs one frame after each command typed on standard input.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GTA.Math;
using GTA.Native;

namespace GTA
{
    public static class Host
    {
        static readonly List<Script> scripts = new List<Script>();

        /// <summary>Raised after every script's Tick: what is drawn this frame is shown then.</summary>
        public static event Action FrameEnd;

        static void Main()
        {
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            Environment.CurrentDirectory = Path.GetDirectoryName(folder.TrimEnd(Path.DirectorySeparatorChar));
            var assemblies = new List<Assembly>();
            foreach (string dll in Directory.GetFiles(folder, "*.dll"))
            {
                try { assemblies.Add(Assembly.LoadFrom(dll)); }
                catch (BadImageFormatException) { }
            }
            Start(assemblies);
            string line;
            while ((line = Console.ReadLine()) != null) Run(line);
        }

        /// <summary>A new world with the player (player_zero, on foot, at the origin), then every Script subclass created.</summary>
        public static void Start(IEnumerable<Assembly> assemblies)
        {
            World.Reset();
            Game.Reset();
            FrameEnd = null;
            scripts.Clear();
            Game.Player = new Player(World.CreatePed(new Model("player_zero"), Vector3.Zero));
            foreach (Assembly assembly in assemblies)
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (Type type in types.Where(t => t.IsSubclassOf(typeof(Script)) && !t.IsAbstract))
                {
                    try { scripts.Add((Script)Activator.CreateInstance(type)); }
                    catch (TargetInvocationException e) { Console.WriteLine("Script " + type.Name + " failed to start: " + e.InnerException); }
                }
            }
        }

        public static void Frame()
        {
            Game.Disabled.Clear();
            foreach (Script script in scripts) Raise(script, () => script.RaiseTick());
            FrameEnd?.Invoke();
            // Controls given by `press` are cleared after one frame, so they read as pressed for
            // that frame only. They do not follow live input as in the game.
            Game.Pressed.Clear();
        }

        static void Raise(Script script, Action action)
        {
            // A script that throws is only logged here and keeps getting Tick on the next frames.
            // The hook aborts a script that throws an unhandled exception.
            try { action(); }
            catch (Exception e) { Console.WriteLine("Script " + script.GetType().Name + " threw: " + e); }
        }

        /// <summary>Runs one typed command, then one frame (`wait n`: n frames).</summary>
        public static void Run(string line)
        {
            string[] words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            int frames = 1;
            try
            {
                if (words.Length > 0) frames = Command(words[0], words.Skip(1).ToArray());
            }
            catch (Exception e) when (e is ArgumentException || e is FormatException || e is IndexOutOfRangeException || e is InvalidOperationException || e is OverflowException)
            {
                Console.WriteLine("Cannot do '" + line + "': " + e.Message);
            }
            for (int i = 0; i < frames; i++) Frame();
        }

        static Ped Player => Game.Player.Character;

        static Vehicle Nearest => World.GetAllVehicles().OrderBy(v => v.Position.DistanceTo(Player.Position)).FirstOrDefault()
            ?? throw new InvalidOperationException("there is no vehicle");

        static T Parse<T>(string text) => (T)Enum.Parse(typeof(T), text, true);

        static int Command(string name, string[] args)
        {
            switch (name)
            {
                case "key":
                    var key = new KeyEventArgs(Parse<Keys>(args[0]));
                    foreach (Script script in scripts) Raise(script, () => script.RaiseKeyUp(key));
                    break;
                case "press":
                    foreach (string control in args) Game.Pressed.Add(Parse<Control>(control));
                    break;
                case "input":
                    Game.CurrentInputMode = Parse<InputMode>(args[0]);
                    break;
                case "as":
                    Player.Model = new Model(args[0]);
                    break;
                case "spawn":
                    var vehicle = World.CreateVehicle(new Model(args[0]), Player.Position + Player.ForwardVector * 5f);
                    vehicle.Rotation = Player.Rotation;
                    if (args.Length > 1) vehicle.NumberPlate = args[1];
                    break;
                case "enter":
                    Player.SetIntoVehicle(Nearest, VehicleSeat.Driver);
                    break;
                case "exit":
                    Vehicle from = Player.CurrentVehicle ?? throw new InvalidOperationException("the player is on foot");
                    Vector3 forward = from.ForwardVector;
                    Player.CurrentVehicle = null;
                    Player.Position = from.Position + new Vector3(forward.Y, -forward.X, 0f) * 2f;
                    break;
                case "walk":
                    Player.CurrentVehicle = null;
                    Player.Position = new Vector3(float.Parse(args[0]), float.Parse(args[1]), float.Parse(args[2]));
                    break;
                case "give":
                    var hash = Parse<WeaponHash>(args[0]);
                    Player.Weapons.Give(hash, int.Parse(args[1]), true, true);
                    var state = Player.Weapons.Find(hash);
                    if (args.Length > 2) state.Tint = int.Parse(args[2]);
                    foreach (string component in args.Skip(3))
                        state.Components.Add(uint.TryParse(component, out uint number) ? number : (uint)Parse<WeaponComponent>(component));
                    break;
                case "tune":
                    Tune(Player.CurrentVehicle ?? throw new InvalidOperationException("the player is in no vehicle"), args[0], args[1]);
                    break;
                case "set":
                    Set(args[0], args[1]);
                    break;
                case "wait":
                    return int.Parse(args[0]);
                case "show":
                    Show();
                    break;
                default:
                    Console.WriteLine("Unknown command: " + name);
                    break;
            }
            return 1;
        }

        static void Tune(Vehicle vehicle, string name, string value)
        {
            PropertyInfo property = typeof(Vehicle).GetProperty(name);
            if (property != null && property.CanWrite)
            {
                Type type = property.PropertyType;
                object converted = type.IsEnum ? Enum.Parse(type, value, true)
                    : type == typeof(Color) ? (object)(int.TryParse(value, out int argb) ? Color.FromArgb(argb) : Color.FromName(value))
                    : Convert.ChangeType(value, type);
                property.SetValue(vehicle, converted);
            }
            else if (Enum.TryParse(name, true, out VehicleMod mod))
            {
                vehicle.InstallModKit();
                vehicle.SetMod(mod, int.Parse(value), false);
            }
            else if (Enum.TryParse(name, true, out VehicleToggleMod toggle)) vehicle.ToggleMod(toggle, bool.Parse(value));
            else if (Enum.TryParse(name, true, out VehicleNeonLight neon)) vehicle.SetNeonLightsOn(neon, bool.Parse(value));
            else throw new ArgumentException("no vehicle property or mod " + name);
        }

        static void Set(string name, string value)
        {
            switch (name)
            {
                case "loading": Game.IsLoading = bool.Parse(value); break;
                case "mission": World.Mission = bool.Parse(value); break;
                case "switching": World.Switching = bool.Parse(value); break;
                case "interior": World.Interior = int.Parse(value); break;
                case "health": Nearest.Health = int.Parse(value); break;
                default: throw new ArgumentException("nothing to set called " + name);
            }
        }

        static void Show()
        {
            Console.WriteLine($"Player {Player.Handle}: {Player.Model} at {Player.Position} heading {Player.Rotation.Z}, " +
                (Player.CurrentVehicle == null ? "on foot" : "in vehicle " + Player.CurrentVehicle.Handle) + "; weapons: " + Player.Weapons);
            foreach (Vehicle v in World.GetAllVehicles())
            {
                string properties = string.Join(" ", typeof(Vehicle).GetProperties()
                    .Where(p => p.DeclaringType == typeof(Vehicle))
                    .Select(p => p.Name + "=" + p.GetValue(v)));
                Console.WriteLine($"Vehicle {v.Handle}: {v.Model} at {v.Position} heading {v.Rotation.Z} health {v.Health} " +
                    $"{(v.IsMissionEntity ? "mission entity" : "not a mission entity")}, {v.CurrentBlip}; {properties} {v}");
            }
            Console.WriteLine($"Interior {World.Interior}, loading {Game.IsLoading}, mission {World.Mission}, switching {World.Switching}, " +
                $"input {Game.CurrentInputMode}; controls disabled last frame: [{string.Join(" ", Game.Disabled)}]");
        }
    }
}
