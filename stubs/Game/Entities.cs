// Stand-in for the script hook's entity classes (GTA namespace): peds, vehicles, blips, models and
// weapons that hold real state in the stand-in World. Not the real hook.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using GTA.Math;
using GTA.Native;

namespace GTA
{
    public enum WeaponComponent : uint
    {
        Suppressor1 = 2205435306u, Suppressor2 = 2805810788u, Suppressor3 = 3271853210u, Suppressor4 = 1709866683u,
        Suppressor5 = 3859329886u,
        Scope1 = 3527687644u, Scope2 = 471997210u, Scope3 = 2637152041u, Scope4 = 1019656791u, Scope5 = 3159677559u,
        Scope6 = 2698550338u, Scope7 = 2855028148u, Scope8 = 1006677997u,
        Grip = 202788691u,
        Flashlight1 = 3719772431u, Flashlight2 = 3315797997u, Flashlight3 = 2076495324u, Flashlight4 = 899381934u,
    }

    public enum BlipSprite { PersonalVehicleCar = 225 }
    public enum VehicleClass { SUVs = 2, Motorcycles = 8, Industrial = 10, Boats = 14, Helicopters = 15, Planes = 16, Service = 17, Military = 19, Trains = 21 }
    public enum VehicleColor { }
    public enum VehicleWheelType { }
    public enum VehicleWindowTint { }
    /// <summary>Values are the game's vehicle mod slots.</summary>
    public enum VehicleMod
    {
        Spoilers = 0, FrontBumper = 1, RearBumper = 2, SideSkirt = 3, Exhaust = 4, Frame = 5, Grille = 6, Hood = 7, Fender = 8,
        Roof = 10, Engine = 11, Brakes = 12, Transmission = 13, Horns = 14, Suspension = 15, Armor = 16,
        FrontWheels = 23, BackWheels = 24, PlateHolder = 25, Windows = 46,
    }
    public enum VehicleToggleMod { Turbo = 18, TireSmoke = 20, XenonHeadlights = 22 }
    public enum VehicleNeonLight { Left, Right, Front, Back }
    public enum VehicleDoor { Trunk = 5 }
    public enum VehicleSeat { Driver = -1 }

    public struct Model
    {
        internal Model(int hash) { Hash = hash; IsLoaded = false; }
        public Model(VehicleHash hash) : this(unchecked((int)hash)) { }
        internal Model(string name) : this(unchecked((int)World.HashOf(name))) { }

        public int Hash { get; }
        public bool IsLoaded { get; private set; }
        /// <summary>
        /// Request marks the model loaded at once in this stub. In the hook, Request only starts
        /// loading the model, and IsLoaded turns true later, once the game has streamed it in.
        /// </summary>
        public void Request() { IsLoaded = true; }

        public static explicit operator Model(VehicleHash hash) => new Model(hash);
        public override int GetHashCode() => Hash;
        public override string ToString() => World.NameOf(Hash);
    }

    public class Blip
    {
        public Blip(int handle) { Handle = handle; }

        public int Handle { get; }
        public BlipSprite Sprite { get; set; }
        public string Name { get; set; }
        internal int Colour;
        internal Entity Entity;

        public bool Exists() => World.FindBlip(Handle) != null;
        public void Remove() => World.Blips.RemoveAll(b => b.Handle == Handle);
        public override string ToString() => Exists() ? $"blip {Sprite} colour {Colour} \"{Name}\"" : "no blip";
    }

    public abstract class Entity
    {
        protected Entity(int handle, Model model) { Handle = handle; Model = model; }

        public int Handle { get; }
        public Model Model { get; internal set; }
        public Vector3 Position { get; set; }
        /// <summary>Z is the heading in degrees.</summary>
        public Vector3 Rotation { get; set; }
        public int Health { get; set; } = 1000;
        internal bool IsMissionEntity;

        public Vector3 ForwardVector
        {
            get
            {
                // Only the heading is used here, so the result always has a Z of 0. For example, a
                // heading of 90 gives (-1, 0, 0). The hook's forward vector also tilts with the
                // entity's pitch.
                double heading = Rotation.Z * System.Math.PI / 180.0;
                return new Vector3((float)-System.Math.Sin(heading), (float)System.Math.Cos(heading), 0f);
            }
        }

        /// <summary>Never null: with no blip it is one whose Exists() is false.</summary>
        public Blip CurrentBlip => World.Blips.FirstOrDefault(b => b.Entity == this) ?? new Blip(0);

        public Blip AddBlip()
        {
            var blip = new Blip(World.NewHandle()) { Entity = this };
            World.Blips.Add(blip);
            return blip;
        }

        public void MarkAsNoLongerNeeded() { IsMissionEntity = false; }
    }

    public sealed class Ped : Entity
    {
        internal Ped(int handle, Model model) : base(handle, model) { Weapons = new WeaponCollection(); }

        public Vehicle CurrentVehicle { get; internal set; }
        public WeaponCollection Weapons { get; }
        public bool IsInVehicle() => CurrentVehicle != null;

        /// <summary>
        /// The seat argument is ignored in this stub: the ped just takes the vehicle as
        /// CurrentVehicle and moves to its position. The hook puts the ped into the given seat.
        /// </summary>
        public void SetIntoVehicle(Vehicle vehicle, VehicleSeat seat)
        {
            CurrentVehicle = vehicle;
            Position = vehicle.Position;
        }
    }

    public sealed class Vehicle : Entity
    {
        internal const float HalfLength = 2.3f;
        readonly Dictionary<VehicleMod, int> mods = new Dictionary<VehicleMod, int>();
        readonly HashSet<VehicleMod> variations = new HashSet<VehicleMod>();
        readonly HashSet<VehicleToggleMod> toggles = new HashSet<VehicleToggleMod>();
        readonly HashSet<VehicleNeonLight> neons = new HashSet<VehicleNeonLight>();
        bool modKit;

        internal Vehicle(int handle, Model model) : base(handle, model) { }

        public bool IsDriveable => Health > 0;
        public bool EngineRunning { get; set; }
        public int PassengerCount { get; set; }
        public float Speed { get; set; }
        public VehicleClass ClassType { get; set; }
        public VehicleColor PrimaryColor { get; set; }
        public VehicleColor SecondaryColor { get; set; }
        public VehicleColor PearlescentColor { get; set; }
        public VehicleColor TrimColor { get; set; }
        public VehicleColor RimColor { get; set; }
        public string NumberPlate { get; set; }
        public Color NeonLightsColor { get; set; }
        public VehicleWheelType WheelType { get; set; }
        public bool CanTiresBurst { get; set; } = true;
        public Color TireSmokeColor { get; set; }
        public VehicleWindowTint WindowTint { get; set; }
        public int Livery { get; set; } = -1;
        public bool TrunkOpen { get; private set; }

        public void InstallModKit() { modKit = true; }

        public int GetMod(VehicleMod mod) => mods.TryGetValue(mod, out int index) ? index : -1;

        /// <summary>Applies only after InstallModKit, as in the game.</summary>
        public void SetMod(VehicleMod mod, int index, bool variation)
        {
            if (!modKit) return;
            mods[mod] = index;
            if (variation) variations.Add(mod); else variations.Remove(mod);
        }

        internal bool GetModVariation(VehicleMod mod) => variations.Contains(mod);

        public bool IsToggleModOn(VehicleToggleMod mod) => toggles.Contains(mod);
        public void ToggleMod(VehicleToggleMod mod, bool on) { if (on) toggles.Add(mod); else toggles.Remove(mod); }
        public bool IsNeonLightsOn(VehicleNeonLight light) => neons.Contains(light);
        public void SetNeonLightsOn(VehicleNeonLight light, bool on) { if (on) neons.Add(light); else neons.Remove(light); }

        /// <summary>
        /// Only the trunk is tracked here; any other door does nothing, and the loose and instantly
        /// flags are ignored. The hook opens whichever door is given.
        /// </summary>
        public void OpenDoor(VehicleDoor door, bool loose, bool instantly) { if (door == VehicleDoor.Trunk) TrunkOpen = true; }
        public void CloseDoor(VehicleDoor door, bool instantly) { if (door == VehicleDoor.Trunk) TrunkOpen = false; }

        public override string ToString() =>
            $"mods [{string.Join(" ", mods.Select(m => m.Key + "=" + m.Value + (variations.Contains(m.Key) ? "(variation)" : "")))}] " +
            $"toggles [{string.Join(" ", toggles)}] neon [{string.Join(" ", neons)}]";
    }

    public class Weapon
    {
        readonly WeaponCollection owner;
        internal Weapon(WeaponCollection owner, WeaponHash hash) { this.owner = owner; Hash = hash; }

        public WeaponHash Hash { get; }
        public int Ammo => owner.Find(Hash)?.Ammo ?? 0;

        /// <summary>The label of a component: "WCT_" and its name, or its number where it has no name here.</summary>
        public static string GetComponentDisplayNameFromHash(WeaponHash hash, WeaponComponent component) =>
            "WCT_" + component.ToString().ToUpperInvariant();
    }

    public class WeaponCollection
    {
        internal class State
        {
            public int Ammo, Tint;
            public readonly HashSet<uint> Components = new HashSet<uint>();
            public override string ToString() => $"ammo {Ammo} tint {Tint}" + (Components.Count > 0 ? " components " + string.Join(",", Components.Select(c => (WeaponComponent)c)) : "");
        }

        internal readonly Dictionary<WeaponHash, State> Carried = new Dictionary<WeaponHash, State> { { WeaponHash.Unarmed, new State() } };
        WeaponHash current = WeaponHash.Unarmed;

        internal State Find(WeaponHash hash) => Carried.TryGetValue(hash, out State state) ? state : null;

        public Weapon Current => new Weapon(this, current);
        public bool HasWeapon(WeaponHash hash) => Carried.ContainsKey(hash);

        public Weapon Give(WeaponHash hash, int ammo, bool equipNow, bool isAmmoLoaded)
        {
            if (!Carried.TryGetValue(hash, out State state)) Carried[hash] = state = new State();
            state.Ammo += ammo;
            if (equipNow) current = hash;
            return new Weapon(this, hash);
        }

        public void Remove(WeaponHash hash)
        {
            if (hash == WeaponHash.Unarmed) return;
            Carried.Remove(hash);
            if (current == hash) current = WeaponHash.Unarmed;
        }

        public override string ToString() =>
            $"in hand {current}; " + string.Join("; ", Carried.Select(w => w.Key + " (" + w.Value + ")"));
    }
}
