/*
 * Holds one character's trunk weapons in a list that starts empty.
 */
using System.Collections.Generic;

public class TrunkInventory
{
    public List<CustomWeapon> Inventory { get; set; } = new List<CustomWeapon>();
}
