/*
 * Immutable records carry a job's timestamped log lines, throughput samples per phase, and the
 * start and end bounds of each phase.
 */
using System;
using Privilix.Core.Jobs;
namespace Privilix.App.ViewModels;
public sealed record JobLogLine(DateTimeOffset Time, string Text, LogKind Kind);
public sealed record ThroughputSample(double Seconds, double Gbps, JobPhase Phase, bool Retry);
public sealed record PhaseSpan(JobPhase Phase, double Start, double End);
