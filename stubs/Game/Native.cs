// Stand-in for the script hook's GTA.Native namespace: Function.Call answers the natives the mod calls
// from the stand-in world's state (World, Game). Not the real hook.
using System;
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA.Native
{
    public enum Hash : ulong
    {
        /// <summary>
        /// In this stub these members are numbered in order from 1. In the hook, each member's
        /// value is that native's own hash.
        /// </summary>
        BEGIN_TEXT_COMMAND_DISPLAY_HELP = 1, _ADD_TEXT_COMPONENT_SCALEFORM, END_TEXT_COMMAND_DISPLAY_HELP, CLEAR_ALL_HELP_MESSAGES,
        DELETE_VEHICLE, SET_ENTITY_AS_MISSION_ENTITY, IS_ENTITY_A_MISSION_ENTITY, SET_BLIP_COLOUR, DOES_BLIP_EXIST,
        GET_FIRST_BLIP_INFO_ID, GET_NEXT_BLIP_INFO_ID, GET_HASH_KEY, GET_INTERIOR_AT_COORDS, GET_VEHICLE_MOD_VARIATION,
        GET_ENTITY_BONE_INDEX_BY_NAME, GET_WORLD_POSITION_OF_ENTITY_BONE, HAS_PED_GOT_WEAPON, GET_AMMO_IN_PED_WEAPON,
        SET_PED_AMMO, HAS_PED_GOT_WEAPON_COMPONENT, GIVE_WEAPON_COMPONENT_TO_PED, DOES_WEAPON_TAKE_WEAPON_COMPONENT,
        GET_PED_WEAPON_TINT_INDEX, SET_PED_WEAPON_TINT_INDEX,
    }

    /// <summary>Values are the game's hash of "weapon_&lt;name&gt;".</summary>
    public enum WeaponHash : uint
    {
        Unarmed = 2725352035u,
        Dagger = 2460120199u,
        Bat = 2508868239u,
        Bottle = 4192643659u,
        Crowbar = 2227010557u,
        GolfClub = 1141786504u,
        Hammer = 1317494643u,
        Hatchet = 4191993645u,
        KnuckleDuster = 3638508604u,
        Knife = 2578778090u,
        Machete = 3713923289u,
        SwitchBlade = 3756226112u,
        Nightstick = 1737195953u,
        Wrench = 419712736u,
        BattleAxe = 3441901897u,
        PoolCue = 2484171525u,
        StoneHatchet = 940833800u,
        AdvancedRifle = 2937143193u,
        APPistol = 584646201u,
        AssaultRifle = 3220176749u,
        AssaultSMG = 4024951519u,
        AssaultShotgun = 3800352039u,
        BullpupRifle = 2132975508u,
        BullpupShotgun = 2640438543u,
        CarbineRifle = 2210333304u,
        CombatMG = 2144741730u,
        CombatPDW = 171789620u,
        CombatPistol = 1593441988u,
        CompactRifle = 1649403952u,
        DoubleBarrelShotgun = 4019527611u,
        Firework = 2138347493u,
        FlareGun = 1198879012u,
        GrenadeLauncher = 2726580491u,
        Gusenberg = 1627465347u,
        HeavyPistol = 3523564046u,
        HeavyShotgun = 984333226u,
        HeavySniper = 205991906u,
        HomingLauncher = 1672152130u,
        MG = 2634544996u,
        MachinePistol = 3675956304u,
        MarksmanPistol = 3696079510u,
        MarksmanRifle = 3342088282u,
        MicroSMG = 324215364u,
        Minigun = 1119849093u,
        Musket = 2828843422u,
        Pistol50 = 2578377531u,
        Pistol = 453432689u,
        PumpShotgun = 487013001u,
        RPG = 2982836145u,
        Railgun = 1834241177u,
        Revolver = 3249783761u,
        SMG = 736523883u,
        SNSPistol = 3218215474u,
        SawnOffShotgun = 2017895192u,
        SniperRifle = 100416529u,
        SpecialCarbine = 3231910285u,
        VintagePistol = 137902532u,
    }

    /// <summary>Values are the game's hash of the model name.</summary>
    public enum VehicleHash : uint
    {
        Tailgater = 3286105550u,
        Buffalo2 = 736902334u,
        Bodhi2 = 2859047862u,
        Adder = 3078201489u,
    }

    public class InputArgument
    {
        internal readonly object Value;
        InputArgument(object value) { Value = value; }
        public static implicit operator InputArgument(int value) => new InputArgument(value);
        public static implicit operator InputArgument(uint value) => new InputArgument(value);
        public static implicit operator InputArgument(bool value) => new InputArgument(value);
        public static implicit operator InputArgument(float value) => new InputArgument(value);
        public static implicit operator InputArgument(string value) => new InputArgument(value);
        public static implicit operator InputArgument(Entity value) => new InputArgument(value);
        public static implicit operator InputArgument(Blip value) => new InputArgument(value);
        public static unsafe implicit operator InputArgument(int* value) => new InputArgument((IntPtr)value);

        internal int Int => Value is Entity e ? e.Handle : Value is Blip b ? b.Handle : Value is uint u ? unchecked((int)u) : Convert.ToInt32(Value);
        internal uint UInt => unchecked((uint)Int);
        internal bool Bool => Convert.ToBoolean(Value);
    }

    public static class Function
    {
        const ulong MissionFlag = 0xA33CDCCDA663159E, PlayerSwitchInProgress = 0xD9D2CFFF49FAB35F;
        const int BootBone = 1;
        static string pendingHelp;
        static readonly Dictionary<int, int> blipIterators = new Dictionary<int, int>();

        public static void Call(Hash hash, params InputArgument[] arguments) => Invoke(hash, arguments);

        public static T Call<T>(Hash hash, params InputArgument[] arguments)
        {
            object result = Invoke(hash, arguments);
            return result is T value ? value : (T)Convert.ChangeType(result, typeof(T));
        }

        static Ped PedOf(InputArgument a) => World.Find(a.Int) as Ped;

        static WeaponCollection.State WeaponOf(InputArgument ped, InputArgument weapon) =>
            PedOf(ped)?.Weapons.Find((WeaponHash)weapon.UInt);

        static unsafe object Invoke(Hash hash, InputArgument[] a)
        {
            switch ((ulong)hash)
            {
                case MissionFlag: return World.Mission;
                case PlayerSwitchInProgress: return World.Switching;
            }
            switch (hash)
            {
                case Hash.GET_HASH_KEY: return unchecked((int)World.HashOf((string)a[0].Value));
                case Hash.HAS_PED_GOT_WEAPON: return WeaponOf(a[0], a[1]) != null;
                case Hash.GET_AMMO_IN_PED_WEAPON: return WeaponOf(a[0], a[1])?.Ammo ?? 0;
                case Hash.SET_PED_AMMO: { var w = WeaponOf(a[0], a[1]); if (w != null) w.Ammo = a[2].Int; return null; }
                case Hash.GET_PED_WEAPON_TINT_INDEX: return WeaponOf(a[0], a[1])?.Tint ?? 0;
                case Hash.SET_PED_WEAPON_TINT_INDEX: { var w = WeaponOf(a[0], a[1]); if (w != null) w.Tint = a[2].Int; return null; }
                case Hash.HAS_PED_GOT_WEAPON_COMPONENT: return WeaponOf(a[0], a[1])?.Components.Contains(a[2].UInt) ?? false;
                case Hash.GIVE_WEAPON_COMPONENT_TO_PED: WeaponOf(a[0], a[1])?.Components.Add(a[2].UInt); return null;
                // The weapon argument is ignored: any nonzero component answers true. The game
                // answers true only when that weapon accepts that component.
                case Hash.DOES_WEAPON_TAKE_WEAPON_COMPONENT: return a[1].UInt != 0u;
                case Hash.SET_ENTITY_AS_MISSION_ENTITY: { var e = World.Find(a[0].Int); if (e != null) e.IsMissionEntity = a[1].Bool; return null; }
                case Hash.IS_ENTITY_A_MISSION_ENTITY: return World.Find(a[0].Int)?.IsMissionEntity ?? false;
                case Hash.DELETE_VEHICLE:
                {
                    int* handle = (int*)(IntPtr)a[0].Value;
                    if (World.Find(*handle) is Vehicle v) World.Delete(v);
                    *handle = 0;
                    return null;
                }
                case Hash.SET_BLIP_COLOUR: { var b = World.FindBlip(a[0].Int); if (b != null) b.Colour = a[1].Int; return null; }
                case Hash.DOES_BLIP_EXIST: return World.FindBlip(a[0].Int) != null;
                case Hash.GET_FIRST_BLIP_INFO_ID: blipIterators[a[0].Int] = 0; return NextBlip(a[0].Int);
                case Hash.GET_NEXT_BLIP_INFO_ID: return NextBlip(a[0].Int);
                // The coordinates are ignored: the whole stub world has the single interior set by
                // `set interior`. The game looks up the interior at the given point.
                case Hash.GET_INTERIOR_AT_COORDS: return World.Interior;
                case Hash.GET_VEHICLE_MOD_VARIATION: return (World.Find(a[0].Int) as Vehicle)?.GetModVariation((VehicleMod)a[1].Int) ?? false;
                // Only the name "boot" on a vehicle resolves, to a fixed index of 1. Any other
                // name or entity gives -1, unlike the game's lookup of the model's real bones.
                case Hash.GET_ENTITY_BONE_INDEX_BY_NAME: return World.Find(a[0].Int) is Vehicle && (string)a[1].Value == "boot" ? BootBone : -1;
                case Hash.GET_WORLD_POSITION_OF_ENTITY_BONE:
                {
                    var e = World.Find(a[0].Int);
                    if (e == null) return Vector3.Zero;
                    // The boot lies HalfLength behind the centre along the forward vector. For
                    // example, a vehicle at the origin with heading 0 puts it at (0, -2.3, 0). Any
                    // other bone index gives the entity's own position.
                    return a[1].Int == BootBone ? e.Position - e.ForwardVector * Vehicle.HalfLength : e.Position;
                }
                case Hash.BEGIN_TEXT_COMMAND_DISPLAY_HELP: pendingHelp = ""; return null;
                case Hash._ADD_TEXT_COMPONENT_SCALEFORM: pendingHelp += (string)a[0].Value; return null;
                case Hash.END_TEXT_COMMAND_DISPLAY_HELP: Game.ShowHelp(pendingHelp); return null;
                case Hash.CLEAR_ALL_HELP_MESSAGES: Game.ShowHelp(null); return null;
            }
            // A native not handled above throws in this stub instead of running as it would in the
            // game.
            throw new NotSupportedException("The stand-in game does not answer native " + hash);
        }

        static int NextBlip(int sprite)
        {
            var blips = World.Blips.Where(b => (int)b.Sprite == sprite).ToList();
            int i = blipIterators.TryGetValue(sprite, out int at) ? at : 0;
            blipIterators[sprite] = i + 1;
            return i < blips.Count ? blips[i].Handle : 0;
        }
    }
}
