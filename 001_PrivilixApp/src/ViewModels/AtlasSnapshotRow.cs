using Privilix.Core.SystemAtlas;

namespace Privilix.App.ViewModels;

/// <summary>A snapshot row in the Atlas view.</summary>
public sealed record AtlasSnapshotRow(string Path, string Title, string Subtitle, AtlasSnapshot Snapshot);

/// <summary>One rendered line of an Atlas diff.</summary>
public sealed record AtlasChangeRow(string Section, string Text, string Kind, string Glyph);
