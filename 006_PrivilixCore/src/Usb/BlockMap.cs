namespace Privilix.Core.Usb;

/// <summary>
/// A fixed grid of cells covering a device, each holding the state and
/// latency of the reads that touched it.
/// </summary>
public sealed class BlockMap
{
    /// <summary>Most cells a map holds.</summary>
    public const int MaxCells = 4096;

    /// <summary>
    /// Changed only through Interlocked, so concurrent marks never lose a bump.
    /// </summary>
    private int _version;

    public BlockMap(long bytes, int cells = MaxCells)
    {
        // Sizes of zero or below become 1, so CellOf never divides by zero.
        Bytes = Math.Max(1, bytes);
        // With 1000 bytes and 4 cells each cell spans 250 bytes: offset 600 falls in cell 2.
        Cells = Math.Clamp(cells, 1, MaxCells);
        States = new CellState[Cells];
        LatencyMs = new float[Cells];
    }

    public long Bytes { get; }
    public int Cells { get; }
    public CellState[] States { get; }
    public float[] LatencyMs { get; }

    /// <summary>Bumped on every change, so readers can skip an unchanged redraw.</summary>
    public int Version => Volatile.Read(in _version);

    /// <summary>The cell covering an offset.</summary>
    public int CellOf(long offset) => (int)Math.Clamp(offset * Cells / Bytes, 0, Cells - 1);

    /// <summary>The first offset a cell covers.</summary>
    public long OffsetOf(int cell) => (long)cell * Bytes / Cells;

    /// <summary>
    /// Marks the cells a read covered. A Bad cell is only overwritten by Bad:
    /// a later read must not clear a cell an earlier one failed.
    /// </summary>
    public void Mark(long offset, long length, CellState state, float latencyMs = -1)
    {
        int first = CellOf(offset);
        // Zero or negative lengths mark only the start cell; the last covered byte is offset +
        // length - 1.
        int last = CellOf(Math.Max(offset, offset + length - 1));
        for (int i = first; i <= last; i++)
        {
            // Any state may replace a non-Bad cell; a Bad cell changes only to Bad.
            if (States[i] != CellState.Bad || state == CellState.Bad)
                States[i] = state;
            // A negative latency leaves the stored latency unchanged.
            if (latencyMs >= 0)
                LatencyMs[i] = latencyMs;
        }

        Interlocked.Increment(ref _version);
    }

    /// <summary>Paints every cell a state.</summary>
    public void Fill(CellState state)
    {
        // Fill ignores the Bad rule and overwrites failed cells as well.
        Array.Fill(States, state);
        Interlocked.Increment(ref _version);
    }

    /// <summary>How many cells carry a state.</summary>
    public int Count(CellState state) => States.Count(s => s == state);
}
