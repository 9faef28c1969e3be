/*
 * Declares immutable record types that carry organization data: each member's status with nullable
 * focus figures, a focus snapshot, a list of department reports, and a wrapper whose sprint may be
 * null.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;

namespace Peltetra.Auth;

public record OrgMemberStatus(
    string UserSub,
    string Email,
    string Role,
    int? DepartmentId,
    int? TodayFocusMinutes,
    int? TodayFocusScore,
    string? CurrentGoal,
    string? CurrentApp,
    DateTime? LastUpdated
);

public record FocusSnapshotDto(
    int FocusMinutes,
    int FocusScore,
    string? CurrentGoal,
    string? CurrentApp
);

public record OrgReports(List<DepartmentReport> Departments);

public record DepartmentReport(
    int Id,
    string Name,
    int MemberCount,
    int AvgFocusScore7d,
    int TotalFocusMinutes7d
);

public record SprintWrapper(SprintStatus? Sprint);
