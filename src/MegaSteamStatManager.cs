/*
 * Describes a Steam user stat by name together with an int or float range, and wraps
 * SteamUserStats calls that return Steam's success flags unchanged. Stat values are read from
 * Steam on every access and clamped to the range on every write. Values set through SetStat stay
 * local until StoreStats uploads them.
 */
using System;
using Steamworks;
using UnityEngine;

/// <summary>
/// Type records which kind of range a constructor was given, and the other range is left at its
/// default.
/// </summary>
public class MegaSteamStat
{
    public string Name { get; }
    public Type Type { get; }
    readonly IntRange intRange;
    public IntRange IntRange { get => intRange; }
    readonly FloatRange floatRange;
    public FloatRange FloatRange { get => floatRange; }
    public int IntValue
    {
        get
        {
            // A failed read yields 0, so it cannot be told apart from a stored 0.
            return SteamUserStats.GetStat(Name, out int value) ? value : 0;
        }
        set
        {
            // The value is clamped before writing, so with a range of 0 to 100 a value of 150
            // writes 100. SetStat's result is discarded.
            SteamUserStats.SetStat(Name, Mathf.Clamp(value, IntRange.Min, IntRange.Max));
        }
    }
    public float FloatValue
    {
        get
        {
            return SteamUserStats.GetStat(Name, out float value) ? value : 0f;
        }
        set
        {
            SteamUserStats.SetStat(Name, Mathf.Clamp(value, FloatRange.Min, FloatRange.Max));
        }
    }
    public MegaSteamStat(string name, IntRange intRange)
    {
        // A null name throws ArgumentNullException. The same check appears in every constructor.
        this.Name = name ?? throw new ArgumentNullException(nameof(name));
        this.intRange = intRange;
        floatRange = default;
        this.Type = typeof(int);
    }
    public MegaSteamStat(string name, FloatRange floatRange)
    {
        this.Name = name ?? throw new ArgumentNullException(nameof(name));
        intRange = default;
        this.floatRange = floatRange;
        this.Type = typeof(float);
    }
    /// <summary>
    /// Builds the range from min and max, and is otherwise the same as passing an IntRange.
    /// </summary>
    public MegaSteamStat(string name, int min, int max)
    {
        this.Name = name ?? throw new ArgumentNullException(nameof(name));
        intRange = new IntRange(min, max);
        floatRange = default;
        this.Type = typeof(int);
    }
    public MegaSteamStat(string name, float min, float max)
    {
        this.Name = name ?? throw new ArgumentNullException(nameof(name));
        intRange = default;
        floatRange = new FloatRange(min, max);
        this.Type = typeof(float);
    }
}

public static class MegaSteamStatManager
{
    public static bool RequestCurrentStats()
    {
        return SteamUserStats.RequestCurrentStats();
    }
    public static bool ResetAllStats(bool achievementsToo)
    {
        return SteamUserStats.ResetAllStats(achievementsToo);
    }
    public static bool StoreStats()
    {
        return SteamUserStats.StoreStats();
    }
    public static bool GetStat(string key, out int value)
    {
        return SteamUserStats.GetStat(key, out value);
    }
    public static bool GetStat(string key, out float value)
    {
        return SteamUserStats.GetStat(key, out value);
    }
    public static bool SetStat(string key, int value)
    {
        return SteamUserStats.SetStat(key, value);
    }
    public static bool SetStat(string key, float value)
    {
        return SteamUserStats.SetStat(key, value);
    }
}
