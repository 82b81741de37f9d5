using GTA;
using GTA.Native;
using System;

public enum CamoType
{
    GreenCamo   = 0,
    GoldCamo    = 1,
    PinkCamo    = 2,
    ArmyCamo    = 3,
    LSPDCamo    = 4,
    OrangeCamo  = 5,
    PlatinumCamo = 6,
}

/// <summary>
/// One stored weapon: its type, ammo, camo and attachment component codes. Attachment fields start
/// at 0, which the Has* checks treat as none.
/// </summary>
public class CustomWeapon
{
    private WeaponHash _hash;
    private int        _ammo;
    /// <summary>
    /// Stored as int so any integer cast to CamoType round-trips, including values outside the
    /// declared 0 to 6 range.
    /// </summary>
    private int        _camo;
    private uint       _finish;
    private uint       _suppressor;
    private uint       _scope;
    private uint       _clip;
    private uint       _grip;
    private uint       _flashlight;

    public CustomWeapon(WeaponHash hash, int ammo)
    {
        _hash = hash;
        _ammo = ammo;
    }

    public WeaponHash Hash { get { return _hash; } }

    public int Ammo
    {
        get { return _ammo; }
        set { _ammo = value; }
    }

    public CamoType Camo
    {
        get { return (CamoType)_camo; }
        set { _camo = (int)value; }
    }

    public uint Finish
    {
        get { return _finish; }
        set { _finish = value; }
    }

    public uint Suppressor
    {
        get { return _suppressor; }
        set { _suppressor = value; }
    }

    public uint Scope
    {
        get { return _scope; }
        set { _scope = value; }
    }

    public uint Clip
    {
        get { return _clip; }
        set { _clip = value; }
    }

    public uint Grip
    {
        get { return _grip; }
        set { _grip = value; }
    }

    public uint Flashlight
    {
        get { return _flashlight; }
        set { _flashlight = value; }
    }

    /// <summary>
    /// Both 0 and uint.MaxValue mean no component fitted, so either can be written to clear a slot.
    /// </summary>
    public bool HasFinish      => Finish != 0u     && Finish     != uint.MaxValue;
    public bool HasSuppressor  => Suppressor != 0u && Suppressor != uint.MaxValue;
    public bool HasScope       => Scope != 0u      && Scope      != uint.MaxValue;
    public bool HasCustomClip  => Clip != 0u       && Clip       != uint.MaxValue;
    public bool HasGrip        => Grip != 0u       && Grip       != uint.MaxValue;
    public bool HasFlashlight  => Flashlight != 0u && Flashlight != uint.MaxValue;

    /// <summary>
    /// True only when Hash is a declared WeaponHash member and is not one of the listed melee,
    /// thrown or utility items. An undeclared hash value returns false.
    /// </summary>
    public bool IsArtillary()
    {
        bool match = false;

        // Scanning every declared value confirms Hash is a named member. If the enum declares two
        // names with the same value, the loop matches both and sets true each time, which gives
        // the same result.
        foreach (WeaponHash i in Enum.GetValues(typeof(WeaponHash)))
        {
            if (Hash == i)
            {
                if (Hash != WeaponHash.Ball &&
                    Hash != WeaponHash.Bat &&
                    Hash != WeaponHash.Bottle &&
                    Hash != WeaponHash.BZGas &&
                    Hash != WeaponHash.Crowbar &&
                    Hash != WeaponHash.Dagger &&
                    Hash != WeaponHash.Flare &&
                    Hash != WeaponHash.Flashlight &&
                    Hash != WeaponHash.GolfClub &&
                    Hash != WeaponHash.Grenade &&
                    Hash != WeaponHash.Hammer &&
                    Hash != WeaponHash.Hatchet &&
                    Hash != WeaponHash.Knife &&
                    Hash != WeaponHash.KnuckleDuster &&
                    Hash != WeaponHash.Machete &&
                    Hash != WeaponHash.Molotov &&
                    Hash != WeaponHash.Nightstick &&
                    Hash != WeaponHash.NightVision &&
                    Hash != WeaponHash.PetrolCan &&
                    Hash != WeaponHash.ProximityMine &&
                    Hash != WeaponHash.SmokeGrenade &&
                    Hash != WeaponHash.Snowball &&
                    Hash != WeaponHash.StickyBomb &&
                    Hash != WeaponHash.SwitchBlade &&
                    Hash != WeaponHash.FireExtinguisher)
                {
                    match = true;
                }
            }
        }

        return match;
    }
}
