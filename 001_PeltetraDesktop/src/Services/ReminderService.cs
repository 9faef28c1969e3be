/*
 * Keeps reminders in the database and fires them once they are due. Start creates a one-second
 * timer that calls Tick. Tick loads every row whose FireAt has passed, deletes those rows, then
 * raises ReminderFired once per message and RemindersChanged once per non-empty batch. The
 * minute-based Add and Update turn minutes into an absolute time and pass it to AddAt and
 * UpdateAt, which reject past times. Every method opens and disposes its own AppDbContext, so the
 * timer thread and UI callers share no context.
 */
using Microsoft.EntityFrameworkCore;
using Peltetra.Domain.Entities;
using Peltetra.Infrastructure.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Peltetra.Desktop.Services;

public class ReminderService
{
    /// <summary>
    /// Created on the first Start only; repeated Start calls reuse it, so only one timer drives
    /// Tick.
    /// </summary>
    private Timer? _timer;

    public event Action<string>? ReminderFired;

    public event Action? RemindersChanged;

    public ReminderService()
    {
    }

    public void Start()
    {
        // System.Threading.Timer callbacks run on thread-pool threads, so ReminderFired and
        // RemindersChanged handlers raised from Tick run off the caller's thread.
        if (_timer is null)
            _timer = new Timer(_ =>
            {
                // A failed read or delete leaves the due rows in place for the next tick.
                try { Tick(); } catch { }
            }, null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Counts every stored row; due rows remain only until the next Tick deletes them.
    /// </summary>
    public int PendingCount
    {
        get
        {
            using var db = new AppDbContext();
            return db.ReminderItems.Count();
        }
    }

    public IReadOnlyList<Reminder> GetPending()
    {
        using var db = new AppDbContext();
        return db.ReminderItems
            .OrderBy(r => r.FireAt)
            .Select(r => new Reminder(r.PublicId, r.FireAt, r.Message))
            .ToList()
            .AsReadOnly();
    }

    public Reminder? GetById(Guid id)
    {
        using var db = new AppDbContext();
        var item = db.ReminderItems.FirstOrDefault(x => x.PublicId == id);
        return item is null ? null : new Reminder(item.PublicId, item.FireAt, item.Message);
    }

    /// <summary>
    /// Example: Add("Stretch", 5) at 10:00 stores FireAt 10:05, and the first Tick at or after
    /// 10:05 fires it. Zero or negative minutes and blank messages are ignored.
    /// </summary>
    public void Add(string message, int minutes)
    {
        if (minutes <= 0 || string.IsNullOrWhiteSpace(message))
            return;

        AddAt(message, DateTime.Now.AddMinutes(minutes));
    }

    /// <summary>
    /// A time that is not in the future is ignored rather than fired at once.
    /// </summary>
    public void AddAt(string message, DateTime fireAt)
    {
        if (fireAt <= DateTime.Now || string.IsNullOrWhiteSpace(message))
            return;

        using var db = new AppDbContext();
        db.ReminderItems.Add(new ReminderItem
        {
            PublicId = Guid.NewGuid(),
            Message = message.Trim(),
            FireAt = fireAt
        });
        db.SaveChanges();
        RemindersChanged?.Invoke();
    }

    public bool Cancel(Guid id)
    {
        using var db = new AppDbContext();
        var item = db.ReminderItems.FirstOrDefault(x => x.PublicId == id);
        if (item is null)
            return false;

        db.ReminderItems.Remove(item);
        db.SaveChanges();
        RemindersChanged?.Invoke();
        return true;
    }

    /// <summary>
    /// Resets the delay from the current time, not from the old FireAt.
    /// </summary>
    public bool Update(Guid id, string message, int minutes)
    {
        if (minutes <= 0 || string.IsNullOrWhiteSpace(message))
            return false;

        return UpdateAt(id, message, DateTime.Now.AddMinutes(minutes));
    }

    public bool UpdateAt(Guid id, string message, DateTime fireAt)
    {
        if (fireAt <= DateTime.Now || string.IsNullOrWhiteSpace(message))
            return false;

        using var db = new AppDbContext();
        var item = db.ReminderItems.FirstOrDefault(x => x.PublicId == id);
        if (item is null)
            return false;

        item.Message = message.Trim();
        item.FireAt = fireAt;
        db.SaveChanges();
        RemindersChanged?.Invoke();
        return true;
    }

    public void Tick()
    {
        // Taken once so the query and the later handling use the same cutoff.
        var now = DateTime.Now;
        List<Reminder> due;

        using (var db = new AppDbContext())
        {
            var dueItems = db.ReminderItems
                .Where(r => r.FireAt <= now)
                .OrderBy(r => r.FireAt)
                .ToList();

            // Records are built before the rows are removed, so the messages outlive the deleted
            // entities.
            due = dueItems.Select(r => new Reminder(r.PublicId, r.FireAt, r.Message)).ToList();

            if (dueItems.Count > 0)
            {
                db.ReminderItems.RemoveRange(dueItems);
                db.SaveChanges();
            }
        }

        // Handlers get only the message text; the reminder is already removed, so GetById on its
        // id returns null. A throwing handler does not keep the rest of the batch from firing.
        foreach (var r in due)
        {
            try { ReminderFired?.Invoke(r.Message); } catch { }
        }

        // One change event per batch, and none when nothing was due.
        if (due.Count > 0)
            RemindersChanged?.Invoke();
    }

    public record Reminder(Guid Id, DateTime FireAt, string Message);
}
