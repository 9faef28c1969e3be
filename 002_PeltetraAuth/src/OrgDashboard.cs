/*
 * Record carrying member statuses; the record's property is read-only, but the list it holds can
 * still be changed.
 */
using System.Collections.Generic;

namespace Peltetra.Auth;

public record OrgDashboard(List<OrgMemberStatus> Members);
