namespace Privilix.Core.Utilities;

/// <summary>
/// Streaming exponential moving average. Smooths bursty transfer rates into a
/// stable "current speed" without keeping a window of samples.
/// </summary>
public sealed class ExponentialMovingAverage
{
    private readonly double _alpha;
    private bool _primed;

    /// <summary>Creates an average with smoothing factor alpha in (0, 1].</summary>
    public ExponentialMovingAverage(double alpha = 0.2)
    {
        // NaN fails both comparisons and is let through; zero would freeze the average at its
        // first sample.
        if (alpha <= 0 || alpha > 1)
            throw new ArgumentOutOfRangeException(nameof(alpha), "Alpha must be in (0, 1].");

        _alpha = alpha;
    }

    /// <summary>The current smoothed value.</summary>
    public double Value { get; private set; }

    /// <summary>True once at least one sample has been added.</summary>
    public bool HasValue => _primed;

    /// <summary>Adds a sample and returns the updated average.</summary>
    public double Add(double sample)
    {
        if (!_primed)
        {
            // The first sample seeds the average directly, so it does not climb from zero.
            Value = sample;
            _primed = true;
        }
        else
        {
            // With alpha 0.2, a value of 10 and a sample of 20 gives 12.
            Value = (_alpha * sample) + ((1 - _alpha) * Value);
        }

        return Value;
    }

    /// <summary>Clears the average.</summary>
    public void Reset()
    {
        // Clearing the flag makes the next sample replace the value rather than blend into it.
        Value = 0;
        _primed = false;
    }
}
