using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Peltetra.Domain.Entities;
using Peltetra.Domain.Enums;

namespace Peltetra.Infrastructure.Data;

/// <summary>
/// Filters for IQueryable.Where, so they run in SQL rather than in memory.
/// </summary>
public class FilterUtility
{
    /// <summary>
    /// Groups of that type that are not hidden.
    /// </summary>
    public Expression<Func<Group, bool>> ShowGroups(GroupType type) =>
        g => g.Type == type && !g.IsHidden;

    /// <summary>
    /// Usage records that belong to one of the given app groups.
    /// </summary>
    public Expression<Func<AppUsageRecord, bool>> ShowUsageByGroup(HashSet<int> groupIds) =>
        u => groupIds.Contains(u.GroupId);
}
