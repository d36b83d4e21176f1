/*
 * Enums for outbox item state and alert severity, written to JSON as names, not numbers.
 */
using System.Text.Json.Serialization;

namespace Privilix.Alerts;

[JsonConverter(typeof(JsonStringEnumConverter<OutboxStatus>))]
public enum OutboxStatus { Pending, Sent, Failed, Expired }

[JsonConverter(typeof(JsonStringEnumConverter<AlertSeverity>))]
public enum AlertSeverity { Info, Success, Warning, Critical, Ok = Success, Error = Critical }
