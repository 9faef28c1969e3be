/*
 * Stores notes in the database and hands callers detached NoteItem records instead of tracked Note
 * entities. Each method opens its own short-lived AppDbContext and disposes it before returning,
 * so no context or tracked state is shared between calls. Successful writes raise NotesChanged
 * after SaveChanges, so subscribers can re-query and see the committed data.
 */
using Microsoft.EntityFrameworkCore;
using Peltetra.Domain.Entities;
using Peltetra.Infrastructure.Data;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Peltetra.Desktop.Services;

public sealed class NoteService
{
    public event Action? NotesChanged;

    public NoteService()
    {
    }

    /// <summary>
    /// Newest first by UpdatedAt, so an edited note moves to the top of the list.
    /// </summary>
    public IReadOnlyList<NoteItem> GetAll()
    {
        using var db = new AppDbContext();
        return db.Notes
            .OrderByDescending(n => n.UpdatedAt)
            .Select(n => new NoteItem(n.PublicId, n.Content, n.UpdatedAt))
            .ToList()
            .AsReadOnly();
    }

    public NoteItem? GetById(Guid id)
    {
        using var db = new AppDbContext();
        var note = db.Notes.FirstOrDefault(n => n.PublicId == id);
        return note is null ? null : new NoteItem(note.PublicId, note.Content, note.UpdatedAt);
    }

    /// <summary>
    /// Blank or whitespace-only content is dropped silently, with no event and no row.
    /// </summary>
    public void Add(string content)
    {
        if (string.IsNullOrWhiteSpace(content))
            return;

        using (var db = new AppDbContext())
        {
            db.Notes.Add(new Note
            {
                PublicId = Guid.NewGuid(),
                Content = content.Trim(),
                CreatedAt = DateTime.Now,
                UpdatedAt = DateTime.Now
            });
            db.SaveChanges();
        }
        NotesChanged?.Invoke();
    }

    /// <summary>
    /// Returns false, with no write and no event, for blank content or an unknown id.
    /// </summary>
    public bool Update(Guid id, string content)
    {
        if (string.IsNullOrWhiteSpace(content))
            return false;

        using var db = new AppDbContext();
        var note = db.Notes.FirstOrDefault(n => n.PublicId == id);
        if (note is null)
            return false;

        note.Content = content.Trim();
        note.UpdatedAt = DateTime.Now;
        db.SaveChanges();
        NotesChanged?.Invoke();
        return true;
    }

    public bool Delete(Guid id)
    {
        using var db = new AppDbContext();
        var note = db.Notes.FirstOrDefault(n => n.PublicId == id);
        if (note is null)
            return false;

        db.Notes.Remove(note);
        db.SaveChanges();
        NotesChanged?.Invoke();
        return true;
    }

    public sealed record NoteItem(Guid Id, string Content, DateTime UpdatedAt);
}
