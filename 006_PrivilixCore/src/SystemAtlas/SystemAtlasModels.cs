/*
 * Enumerations for kinds of atlas change and readiness check outcomes.
 */
namespace Privilix.Core.SystemAtlas;

public enum AtlasChangeKind
{
    Added,
    Removed,
    Changed
}

public enum ReadinessStatus
{
    Pass,
    Warn,
    Fail,
    Info,
    Unknown
}
