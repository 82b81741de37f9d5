// Stand-in for the game's world (GTA.World): the peds, vehicles and blips that exist, each with a
// handle, and the world flags the host sets. Not the real game.
using System.Collections.Generic;
using System.Linq;
using GTA.Math;

namespace GTA
{
    public static class World
    {
        internal static readonly List<Entity> Entities = new List<Entity>();
        internal static readonly List<Blip> Blips = new List<Blip>();
        static readonly Dictionary<int, string> names = new Dictionary<int, string>();
        static int lastHandle;
        internal static int Interior;
        internal static bool Mission, Switching;

        internal static void Reset()
        {
            Entities.Clear();
            Blips.Clear();
            lastHandle = 0;
            Interior = 0;
            Mission = Switching = false;
        }

        internal static int NewHandle() => ++lastHandle;

        internal static Entity Find(int handle) => handle == 0 ? null : Entities.FirstOrDefault(e => e.Handle == handle);

        internal static Blip FindBlip(int handle) => handle == 0 ? null : Blips.FirstOrDefault(b => b.Handle == handle);

        /// <summary>The game's one-at-a-time hash of the lower-cased name.</summary>
        internal static uint HashOf(string name)
        {
            uint hash = 0;
            foreach (char c in name.ToLowerInvariant())
            {
                hash += c;
                hash += hash << 10;
                hash ^= hash >> 6;
            }
            hash += hash << 3;
            hash ^= hash >> 11;
            hash += hash << 15;
            names[unchecked((int)hash)] = name.ToLowerInvariant();
            return hash;
        }

        internal static string NameOf(int hash) => names.TryGetValue(hash, out string name) ? name : hash.ToString();

        internal static Ped CreatePed(Model model, Vector3 position)
        {
            var ped = new Ped(NewHandle(), model) { Position = position };
            Entities.Add(ped);
            return ped;
        }

        internal static void Delete(Entity entity)
        {
            Entities.Remove(entity);
            Blips.RemoveAll(b => b.Entity == entity);
            foreach (Ped ped in Entities.OfType<Ped>().Where(p => p.CurrentVehicle == entity)) ped.CurrentVehicle = null;
        }

        public static Vehicle[] GetAllVehicles() => Entities.OfType<Vehicle>().ToArray();

        public static Vehicle[] GetAllVehicles(Model model) => Entities.OfType<Vehicle>().Where(v => v.Model.Hash == model.Hash).ToArray();

        public static Vehicle[] GetNearbyVehicles(Vector3 position, float radius) =>
            Entities.OfType<Vehicle>().Where(v => v.Position.DistanceTo(position) <= radius).OrderBy(v => v.Position.DistanceTo(position)).ToArray();

        /// <summary>A new vehicle: health 1000, driveable, engine off, still, with a plate of its own.</summary>
        public static Vehicle CreateVehicle(Model model, Vector3 position)
        {
            var vehicle = new Vehicle(NewHandle(), model) { Position = position };
            vehicle.NumberPlate = "STB" + vehicle.Handle.ToString("D5");
            Entities.Add(vehicle);
            return vehicle;
        }

        /// <summary>The stand-in has no street map: the position given is the street.</summary>
        public static Vector3 GetNextPositionOnStreet(Vector3 position, bool unoccupied) => position;
    }
}
