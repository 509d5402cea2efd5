/// <summary>
/// The limits of a float stat; default is the range 0..0.
/// </summary>
public readonly struct FloatRange
{
    public float Min { get; }
    public float Max { get; }
    public FloatRange(float min, float max)
    {
        Min = min;
        Max = max;
    }
}
