/*
 * Holds one user's leaderboard row as an immutable positional record of rank, identity, role and
 * focus statistics.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Peltetra.Auth;

/// <summary>
/// Being a record, two entries are equal only when all eight values match.
/// </summary>
public record LeaderboardEntry(int Rank, string UserSub, string Email, string Role, int TotalFocusMinutes, int AvgFocusScore, int ActiveDays, string Medal);
