/// <summary>
/// The limits of an int stat; default is the range 0..0.
/// </summary>
public readonly struct IntRange
{
    public int Min { get; }
    public int Max { get; }
    public IntRange(int min, int max)
    {
        Min = min;
        Max = max;
    }
}
