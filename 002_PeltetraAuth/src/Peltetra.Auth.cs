/*
 * Declares immutable positional record types that hold sprint progress with per-member
 * contributions, team presence snapshots and a leaderboard result, nesting lists of entry records
 * inside their parent results.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text.Json;

namespace Peltetra.Auth;

/// <summary>
/// Record equality compares the MemberContribution list by reference, so two statuses with
/// identical contents but separate list instances are not equal.
/// </summary>
public record SprintStatus(int Id, string Name, int GoalHours, DateTime StartDate, DateTime EndDate, int ActualMinutes, int ProgressPct, int DaysLeft, int ProjectedTotalMinutes, int ProjectedPct, bool OnTrack, List<SprintContributionEntry> MemberContribution);
public record SprintContributionEntry(string UserSub, string? Email, int FocusMinutes);
public record PresenceResult(List<PresenceMember> Members);
/// <summary>
/// The nullable today and activity fields let a member appear without those figures, so readers
/// must check for null before using them.
/// </summary>
public record PresenceMember(string UserSub, string? Email, string Role, bool IsActive, string? CurrentGoal, string? CurrentApp, int? TodayFocusMinutes, int? TodayFocusScore, int? ActiveSinceMinutes, DateTime? LastSeen);
public record LeaderboardResult(List<LeaderboardEntry> Leaderboard, string Period, DateTime From);
