/*
 * Positional record describing an organization; MaxSeats and PendingInviteCount default to zero
 * when the caller leaves them out.
 */
namespace Peltetra.Auth;

public record OrgSummary(int Id, string Name, string Plan, string Role, int MemberCount, int MaxSeats = 0, int PendingInviteCount = 0);
