/*
 * Game event recording a generated quota with its list of days and a timestamp.
 */
using System;

namespace Diomedes.API;

public sealed record KOQuotaGenerated(
    DateTime Timestamp,
    QuotaInfo Quota) : IGameEvent;
