using System;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Interactivity;
using static Peltetra.Desktop.Services.LocalizationService;

namespace Peltetra.Desktop;

/// <summary>
/// Reminders and notes on the dashboard. The item buttons carry the entry's id in Tag as text.
/// </summary>
public partial class MainWindow : Window
{
    public sealed record ReminderRow(string IdString, string Message, string FireAtText);
    public sealed record NoteRow(string IdString, string Content, string UpdatedText);

    /// <summary>
    /// The note that NoteInput is editing. While it is null, AddNoteButton adds a new note.
    /// </summary>
    private Guid? _editingNoteId;

    private void LoadRemindersAndNotes()
    {
        RemindersList.ItemsSource = _reminderService.GetPending()
            .Select(r =>
            {
                // Whole minutes left, rounded up: 90 seconds shows 2, and 30 seconds shows 1. A
                // reminder that is already due shows 0 rather than a negative count.
                var minutes = Math.Max(0, (int)Math.Ceiling((r.FireAt - DateTime.Now).TotalMinutes));
                return new ReminderRow(r.Id.ToString(), r.Message,
                    string.Format(T("reminder.fire_at"), r.FireAt.ToString("HH:mm"), minutes, T("time.min")));
            })
            .ToList();
        NotesList.ItemsSource = _noteService.GetAll()
            .Select(n => new NoteRow(n.Id.ToString(), n.Content, string.Format(T("notes.updated_at"), n.UpdatedAt.ToString("g"))))
            .ToList();
    }

    /// <summary>
    /// The reminder is added only when the dialog is confirmed. The list refreshes through
    /// RemindersChanged.
    /// </summary>
    private async void AddReminder_Click(object? sender, RoutedEventArgs e)
    {
        var dialog = new QuickReminderWindow(true);
        await dialog.ShowDialog(this);
        if (dialog.Confirmed)
            _reminderService.AddAt(dialog.Message, dialog.FireAt);
    }

    private async void OnEditReminder(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string tag } || !Guid.TryParse(tag, out var id)) return;
        var reminder = _reminderService.GetById(id);
        if (reminder == null) return;
        var dialog = new QuickReminderWindow(reminder.Message, reminder.FireAt);
        await dialog.ShowDialog(this);
        if (dialog.Confirmed)
            _reminderService.UpdateAt(id, dialog.Message, dialog.FireAt);
    }

    private void OnCancelReminder(object? sender, RoutedEventArgs e)
    {
        if (sender is Button { Tag: string tag } && Guid.TryParse(tag, out var id))
            _reminderService.Cancel(id);
    }

    private void AddNote_Click(object? sender, RoutedEventArgs e)
    {
        var content = NoteInput.Text ?? string.Empty;
        // An edit is passed on even when the text is blank. If Update returns false, edit mode and
        // the typed text are kept.
        if (_editingNoteId is Guid id)
        {
            if (!_noteService.Update(id, content)) return;
        }
        else
        {
            if (string.IsNullOrWhiteSpace(content)) return;
            _noteService.Add(content);
        }
        _editingNoteId = null;
        NoteInput.Text = string.Empty;
        AddNoteButton.Content = T("notes.add");
    }

    private void OnEditNote(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string tag } || !Guid.TryParse(tag, out var id)) return;
        var note = _noteService.GetById(id);
        if (note == null) return;
        _editingNoteId = id;
        NoteInput.Text = note.Content;
        AddNoteButton.Content = T("common.save");
    }

    private void OnDeleteNote(object? sender, RoutedEventArgs e)
    {
        if (sender is not Button { Tag: string tag } || !Guid.TryParse(tag, out var id)) return;
        // Deleting the note under edit also leaves edit mode, so a later Save cannot target the
        // removed id.
        if (_noteService.Delete(id) && _editingNoteId == id)
        {
            _editingNoteId = null;
            NoteInput.Text = string.Empty;
            AddNoteButton.Content = T("notes.add");
        }
    }
}
