/*
 * Decides which blocks to request from each peer and assembles them into whole pieces. Pick first
 * tops up pieces already in progress. It then starts new pieces chosen by priority and by either
 * index order or how many peers announce them. When every wanted block is already requested, it
 * switches to end game. BlockReceived hands a finished piece's bytes back for hash checking, and
 * the caller then reports PieceDone or PieceFailed. PeerHas and PeerGone keep per-piece peer
 * counts, Release returns a departing peer's blocks, and one lock guards all shared state.
 */
namespace Privilix.Torrent;

public sealed class PiecePicker
{
    private readonly Metainfo _meta;
    /// <summary>
    /// Number of peers announcing each piece. PeerHas raises it and PeerGone lowers it, never below
    /// zero.
    /// </summary>
    private readonly int[] _availability;
    /// <summary>
    /// Per-piece priority. It starts at 1, and 0 means not wanted; higher values are picked first
    /// because ChoosePiece keys on 2 minus priority.
    /// </summary>
    private readonly int[] _priority;
    private readonly object _gate = new();
    /// <summary>
    /// Pieces with at least one requested or received block, keyed by piece index. A piece leaves
    /// on completion, PieceDone, PieceFailed, or when Release leaves it idle.
    /// </summary>
    private readonly Dictionary<int, PieceProgress> _active = [];
    private readonly Random _random = new();

    public PiecePicker(Metainfo meta, Bitfield have)
    {
        ArgumentNullException.ThrowIfNull(meta);
        ArgumentNullException.ThrowIfNull(have);
        _meta = meta;
        Have = have;
        _availability = new int[meta.PieceCount];
        _priority = new int[meta.PieceCount];
        Array.Fill(_priority, 1);
    }

    public Bitfield Have { get; }
    public PickMode Mode { get; set; }
    public bool EndGame { get; private set; }

    /// <summary>
    /// Counts only pieces not yet held whose priority is above zero, so pieces whose files were all
    /// set to 0 do not keep IsComplete false.
    /// </summary>
    public int Wanted { get { lock (_gate) { var n = 0; for (var i = 0; i < _meta.PieceCount; i++) if (!Have[i] && _priority[i] > 0) n++; return n; } } }
    public bool IsComplete => Wanted == 0;
    public int[] ActivePieces { get { lock (_gate) return _active.Keys.ToArray(); } }

    public int Priority(int piece) => _priority[piece];

    public void SetFilePriority(TorrentFile file, int priority)
    {
        ArgumentNullException.ThrowIfNull(file);
        lock (_gate)
        {
            // A piece shared with another file keeps normal priority.
            var first = (int)(file.Offset / _meta.PieceLength);
            // Maps the file's byte range to piece indices. With 256 KiB pieces, a 100 KiB file at
            // offset 300 KiB gives first = 1 and last = 409599 / 262144 = 1. An empty file covers
            // only its starting piece.
            var last = file.Length == 0 ? first : (int)((file.Offset + file.Length - 1) / _meta.PieceLength);
            for (var p = first; p <= last && p < _meta.PieceCount; p++)
            {
                // Priority 0 drops a piece from 1 to 0 unless SharedPriority finds another real
                // file in it, and it leaves a raised priority untouched. A nonzero priority only
                // ever raises the current value.
                _priority[p] = priority == 0
                    ? Math.Max(_priority[p] == 1 ? 0 : _priority[p], SharedPriority(p, file))
                    : Math.Max(_priority[p], priority);
            }
        }
    }

    /// <summary>
    /// Returns 1 when any other non-padding, non-empty file overlaps the piece's byte span [start,
    /// end), otherwise 0.
    /// </summary>
    private int SharedPriority(int piece, TorrentFile except)
    {
        var start = piece * _meta.PieceLength;
        var end = start + _meta.PieceSize(piece);
        foreach (var f in _meta.Files)
            if (f != except && !f.Padding && f.Length > 0 && f.Offset < end && f.Offset + f.Length > start)
                return 1;
        return 0;
    }

    public void PeerHas(Bitfield theirs)
    {
        ArgumentNullException.ThrowIfNull(theirs);
        lock (_gate)
            for (var i = 0; i < theirs.Length; i++)
                if (theirs[i]) _availability[i]++;
    }

    public void PeerHas(int piece) { lock (_gate) _availability[piece]++; }

    public void PeerGone(Bitfield theirs)
    {
        ArgumentNullException.ThrowIfNull(theirs);
        lock (_gate)
            for (var i = 0; i < theirs.Length; i++)
                if (theirs[i] && _availability[i] > 0) _availability[i]--;
    }

    public int Availability(int piece) => _availability[piece];

    /// <summary>Picks up to <paramref name="count"/> requests for <paramref name="peer"/>.</summary>
    public List<BlockRequest> Pick(Bitfield theirs, object peer, int count, IReadOnlyCollection<int>? allowedFast = null)
    {
        ArgumentNullException.ThrowIfNull(theirs);
        var picked = new List<BlockRequest>(count);
        lock (_gate)
        {
            // Pieces with the fewest missing blocks are topped up first, so partly downloaded
            // pieces finish before new ones open.
            foreach (var (piece, progress) in _active.OrderBy(p => p.Value.Remaining))
            {
                if (picked.Count >= count) break;
                if (!theirs[piece] || _priority[piece] == 0) continue;
                // When an allowed-fast set is given, only pieces in that set may be requested.
                if (allowedFast is not null && !allowedFast.Contains(piece)) continue;
                progress.Take(peer, picked, count, allowDuplicates: false);
            }
            // Each round opens one new piece. ChoosePiece skips active pieces, so the loop ends
            // once count is reached or no eligible piece is left.
            while (picked.Count < count)
            {
                var chosen = ChoosePiece(theirs, allowedFast);
                if (chosen < 0) break;
                var progress = new PieceProgress(chosen, (int)_meta.PieceSize(chosen));
                _active[chosen] = progress;
                progress.Take(peer, picked, count, allowDuplicates: false);
            }

            // End game: every wanted piece is already being fetched by somebody.
            if (picked.Count == 0 && _active.Count > 0 && WantedUnstarted() == 0 &&
                _active.Values.All(p => p.AllRequested))
            {
                // End game lets this peer duplicate blocks others already requested, skipping
                // blocks it asked for itself. EndGame stays true until the active set empties.
                EndGame = true;
                foreach (var (piece, progress) in _active)
                {
                    if (picked.Count >= count) break;
                    if (!theirs[piece]) continue;
                    if (allowedFast is not null && !allowedFast.Contains(piece)) continue;
                    progress.Take(peer, picked, count, allowDuplicates: true);
                }
            }
        }
        return picked;
    }

    private int WantedUnstarted()
    {
        var n = 0;
        // Counts wanted pieces that are neither held nor active. Zero means the only work left is
        // inside _active.
        for (var i = 0; i < _meta.PieceCount; i++) if (!Have[i] && _priority[i] > 0 && !_active.ContainsKey(i)) n++;
        return n;
    }

    /// <summary>
    /// Returns the eligible piece with the smallest key, or -1. Priority sits in bits 40 and up, so
    /// priority 2 (key 0) beats priority 1 (key 1 &lt;&lt; 40). In Sequential mode the lower bits
    /// hold the index, so the lowest index wins; otherwise they hold availability, so the piece
    /// announced by fewest peers wins.
    /// </summary>
    private int ChoosePiece(Bitfield theirs, IReadOnlyCollection<int>? allowedFast)
    {
        var best = -1;
        var bestKey = long.MaxValue;
        var ties = 0;
        for (var i = 0; i < _meta.PieceCount; i++)
        {
            if (Have[i] || _priority[i] == 0 || !theirs[i] || _active.ContainsKey(i)) continue;
            if (allowedFast is not null && !allowedFast.Contains(i)) continue;
            var key = Mode == PickMode.Sequential
                ? ((long)(2 - _priority[i]) << 40) | (long)i << 8
                : ((long)(2 - _priority[i]) << 40) | ((long)_availability[i] << 20);
            if (key < bestKey)
            {
                bestKey = key; best = i; ties = 1;
            }
            else if (key == bestKey && Mode == default(PickMode) && _random.Next(++ties) == 0)
            {
                // Ties in the default mode use reservoir sampling: the k-th equal candidate
                // replaces best with chance 1/k, so every tied piece is equally likely.
                best = i;
            }
        }
        return best;
    }

    /// <returns>True when the piece is complete and awaits hash verification.</returns>
    public bool BlockReceived(BlockRequest block, ReadOnlySpan<byte> data, out byte[]? piece)
    {
        piece = null;
        lock (_gate)
        {
            // Blocks for pieces that are no longer active, such as completed or failed ones, are
            // ignored.
            if (!_active.TryGetValue(block.Piece, out var progress)) return false;
            progress.Received(block, data);
            if (progress.IsComplete)
            {
                // The piece leaves _active before hashing, so the caller must follow with
                // PieceDone or PieceFailed. After PieceFailed the piece is neither held nor
                // active, and ChoosePiece can start it again.
                piece = progress.Data;
                _active.Remove(block.Piece);
                if (_active.Count == 0) EndGame = false;
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Lists the other peers that requested the same block. Call this before BlockReceived, because
    /// receiving clears the block's requester list and a completed piece leaves _active, after
    /// which this returns an empty list.
    /// </summary>
    public List<object> OthersRequesting(BlockRequest block, object except)
    {
        lock (_gate)
            return _active.TryGetValue(block.Piece, out var progress)
                ? progress.Requesters(block).Where(o => !ReferenceEquals(o, except)).ToList()
                : [];
    }

    public void PieceDone(int piece)
    {
        lock (_gate)
        {
            // Have is set under the lock so Wanted and ChoosePiece see the piece as held.
            Have[piece] = true;
            _active.Remove(piece);
            if (_active.Count == 0) EndGame = false;
        }
    }

    public void PieceFailed(int piece)
    {
        lock (_gate) _active.Remove(piece);
    }

    /// <summary>Frees a departed peer's outstanding blocks.</summary>
    public List<BlockRequest> Release(object peer)
    {
        lock (_gate)
        {
            var freed = new List<BlockRequest>();
            // Iterates a copy because idle pieces are removed inside the loop. AddRange runs the
            // lazy Release iterator immediately, still under the lock.
            foreach (var (piece, progress) in _active.ToList())
            {
                freed.AddRange(progress.Release(peer));
                // A piece with no received blocks and no requests left is dropped, so ChoosePiece
                // may start it fresh later.
                if (progress.IsIdle) _active.Remove(piece);
            }
            if (_active.Count == 0) EndGame = false;
            return freed;
        }
    }

    public int InFlight(object peer)
    {
        lock (_gate) return _active.Values.Sum(p => p.InFlight(peer));
    }

    /// <summary>
    /// Tracks one piece split into 16 KiB blocks: which blocks have arrived, which peers requested
    /// each, and the assembled bytes.
    /// </summary>
    private sealed class PieceProgress
    {
        private const int BlockSize = 16384;

        private readonly int _blocks;
        private readonly bool[] _have;
        /// <summary>
        /// Holds the requesting peers for each block. A block gains more than one requester only
        /// through Take with duplicates allowed.
        /// </summary>
        private readonly List<object>[] _requested;

        public PieceProgress(int index, int size)
        {
            Index = index;
            // Rounds up, so a 40000-byte piece gives 3 blocks, the last one 40000 - 32768 = 7232
            // bytes long.
            _blocks = (size + BlockSize - 1) / BlockSize;
            _have = new bool[_blocks];
            _requested = Enumerable.Range(0, _blocks).Select(_ => new List<object>(1)).ToArray();
            Data = new byte[size];
        }

        public byte[] Data { get; }
        public int Index { get; }
        public bool IsComplete => _have.All(h => h);
        public bool IsIdle => !_have.Any(h => h) && _requested.All(r => r.Count == 0);
        public int Remaining => _have.Count(h => !h);
        /// <summary>
        /// True when every block still missing has at least one requester.
        /// </summary>
        public bool AllRequested => _requested.Where((_, i) => !_have[i]).All(r => r.Count > 0);

        public void Take(object peer, List<BlockRequest> into, int total, bool allowDuplicates)
        {
            for (var b = 0; b < _blocks && into.Count < total; b++)
            {
                // A peer never gets the same block twice. Without duplicates, any block someone
                // else already requested is skipped too.
                if (_have[b] || _requested[b].Contains(peer)) continue;
                if (_requested[b].Count > 0 && !allowDuplicates) continue;
                _requested[b].Add(peer);
                var offset = b * BlockSize;
                into.Add(new BlockRequest(Index, offset, Math.Min(BlockSize, Data.Length - offset)));
            }
        }

        public void Received(BlockRequest block, ReadOnlySpan<byte> data)
        {
            var b = block.Offset / BlockSize;
            // Out-of-range offsets, data running past the piece end, and blocks already received
            // are dropped silently.
            if (b < 0 || b >= _blocks || block.Offset + data.Length > Data.Length || _have[b]) return;
            data.CopyTo(Data.AsSpan(block.Offset));
            _have[b] = true;
            _requested[b].Clear();
        }

        public List<object> Requesters(BlockRequest block) => _requested[block.Offset / BlockSize];

        /// <summary>
        /// Removes the peer from every block's list but hands back only blocks not yet received.
        /// </summary>
        public IEnumerable<BlockRequest> Release(object peer)
        {
            for (var b = 0; b < _blocks; b++)
                if (_requested[b].Remove(peer) && !_have[b])
                    yield return new BlockRequest(Index, b * BlockSize, Math.Min(BlockSize, Data.Length - b * BlockSize));
        }

        public int InFlight(object peer) => _requested.Count(r => r.Contains(peer));
    }
}
