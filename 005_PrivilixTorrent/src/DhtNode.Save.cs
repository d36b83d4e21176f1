using Microsoft.Extensions.Logging;

namespace Privilix.Torrent;

public sealed partial class DhtNode
{
    /// <summary>Writes the id and the answering nodes to the state file, for <see cref="Load"/> in the next run.</summary>
    private void Save()
    {
        _lastSave = DateTime.UtcNow;
        if (_stateFile is null) return;
        List<Node> nodes;
        lock (_gate)
            nodes = _nodes.Where(n => n.Failures == 0).ToList();
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_stateFile))!);
            File.WriteAllBytes(_stateFile, new BDict
            {
                ["id"] = new BString(NodeId),
                ["nodes"] = new BString(CompactNodes(nodes)),
            }.Encode());
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        { _log.LogDebug("DHT state not saved: {Message}", ex.Message); }
    }
}
