using GTA;
using GTA.Native;
using System.Collections.Generic;

/// <summary>
/// Weapons stored in one vehicle's trunk. The list starts empty and is never null unless a caller
/// assigns null through the setter.
/// </summary>
public class TrunkInventory
{
    public List<CustomWeapon> Inventory
    {
        get { return _inventory; }
        set { _inventory = value; }
    }

    private List<CustomWeapon> _inventory = new List<CustomWeapon>();
}
