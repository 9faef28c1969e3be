/*
 * Builds the subject line and an inline-styled HTML body for a weekly focus report from the local
 * database. Build loads the week's sessions and app-usage records once, then works out totals,
 * per-day focus, top apps and category sums in memory. It writes the markup section by section
 * into a single StringBuilder. Cell, FormatMin and FormatDuration are called only from Build, to
 * emit a summary tile and to turn minutes or seconds into Turkish or English text. The language is
 * picked once from the culture argument and passed on to the formatters as a flag.
 */
using System.Globalization;
using System.Net;
using System.Text;
using Microsoft.EntityFrameworkCore;
using Peltetra.Domain.Entities;
using Peltetra.Infrastructure.Data;

namespace Peltetra.Desktop.Services;

/// <summary>
/// Haftalık rapor e-postasının konusu ve HTML gövdesi (yerel veritabanındaki oturum ve uygulama kayıtlarından).
/// </summary>
public static class WeeklyReportHtmlBuilder
{
    /// <summary>
    /// Returns the subject and the full HTML document for the seven days starting at weekStart; a
    /// blank displayName leaves out the greeting line.
    /// </summary>
    public static (string Subject, string Html) Build(
        DateTime weekStart,
        System.Globalization.CultureInfo culture,
        string? displayName = null)
    {
        // Truncating to midnight makes the window run from weekStart to weekEnd over whole days;
        // weekEnd is exclusive, so a session starting exactly at weekEnd belongs to the next
        // window.
        weekStart = weekStart.Date;
        var weekEnd = weekStart.AddDays(7);
        // Any culture whose two-letter language code is Turkish selects Turkish text; every other
        // culture gets English.
        var tr = string.Equals(culture.TwoLetterISOLanguageName, "tr", StringComparison.OrdinalIgnoreCase);

        using var db = new AppDbContext();
        // Both queries are turned into lists at once, so everything after this runs in memory; the
        // start-time ordering is what the session log below relies on.
        var sessions = db.Sessions.AsNoTracking()
            .Where(s => s.StartTime >= weekStart && s.StartTime < weekEnd)
            .OrderBy(s => s.StartTime)
            .ToList();
        var apps = db.AppUsageRecords.AsNoTracking()
            .Where(a => a.StartTime >= weekStart && a.StartTime < weekEnd)
            .ToList();

        string L(string trText, string enText) => tr ? trText : enText;

        var focus = sessions.Where(s => s.Type == "Focus").Sum(s => s.Duration);
        var breakMin = sessions.Where(s => s.Type == "Break").Sum(s => s.Duration);
        var sessionCount = sessions.Count;
        // days counts distinct dates with any session, break-only days included, so avgDaily is
        // focus minutes divided by active days rather than by seven, using integer division: 250
        // focus minutes over 3 days gives 83.
        var days = sessions.Select(s => s.StartTime.Date).Distinct().Count();
        var avgDaily = days > 0 ? focus / days : 0;

        // Sums seconds per app name and keeps the twelve largest; apps outside the top twelve are
        // not named anywhere in the report.
        var paid = (from a in apps
                    group a by a.AppName into g
                    select (Name: g.Key, Seconds: g.Sum(x => x.DurationSeconds)))
            .OrderByDescending(x => x.Seconds)
            .Take(12)
            .ToList();

        // Records with a null or empty category are grouped under the localized "Other" label, so
        // they merge with any category stored with that exact text; this list is not truncated.
        var byCat = (from a in apps
                     group a by string.IsNullOrEmpty(a.AppCategory) ? L("Diğer", "Other") : a.AppCategory into g
                     select (Category: g.Key, Seconds: g.Sum(x => x.DurationSeconds)))
            .OrderByDescending(x => x.Seconds)
            .ToList();

        // Per-day focus minutes for the seven days, used only to find the busiest day, which
        // scales every bar below.
        var daySeries = Enumerable.Range(0, 7)
            .Select(i => weekStart.AddDays(i))
            .Select(day => new
            {
                Day = day,
                FocusMinutes = sessions.Where(s => s.StartTime.Date == day && s.Type == "Focus").Sum(s => s.Duration)
            })
            .ToList();
        var maxFocus = daySeries.Select(d => d.FocusMinutes).DefaultIfEmpty(0).Max();

        // The dates here are formatted with the thread's current culture, not the culture
        // argument; the end date is the last included day, one day before the exclusive weekEnd.
        var rangeLabel = $"{weekStart:dd MMM} – {weekEnd.AddDays(-1):dd MMM yyyy}";
        var subject = $"{L("Peltetra haftalık rapor", "Peltetra weekly report")} — {rangeLabel}";

        var sb = new StringBuilder();
        sb.AppendLine("<!DOCTYPE html><html><head><meta charset=\"utf-8\"/>");
        sb.AppendLine("<meta name=\"viewport\" content=\"width=device-width,initial-scale=1\"/>");
        sb.AppendLine($"<title>{L("Peltetra Rapor", "Peltetra Report")}</title></head>");
        sb.AppendLine("<body style=\"margin:0;padding:24px;background:#11111b;font-family:Segoe UI,Roboto,Helvetica,sans-serif;color:#cdd6f4;\">");
        sb.AppendLine("<table role=\"presentation\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\" style=\"max-width:640px;margin:0 auto;\">");
        sb.AppendLine("<tr><td style=\"background:#1e1e2e;border-radius:16px;padding:28px 32px;border:1px solid #313244;\">");
        sb.AppendLine("<p style=\"margin:0 0 8px;font-size:12px;letter-spacing:2px;color:#89b4fa;text-transform:uppercase;\">Peltetra</p>");
        sb.AppendLine($"<h1 style=\"margin:0 0 6px;font-size:26px;font-weight:700;color:#cdd6f4;\">{L("Haftalık odak raporu", "Weekly focus report")}</h1>");
        if (!string.IsNullOrWhiteSpace(displayName))
        {
            sb.AppendLine($"<p style=\"margin:0 0 20px;color:#a6adc8;font-size:15px;\">{L("Merhaba", "Hello")} <strong>{WebUtility.HtmlEncode(displayName)}</strong>,</p>");
        }

        sb.AppendLine($"<p style=\"margin:0 0 24px;color:#6c7086;font-size:14px;\">{WebUtility.HtmlEncode(rangeLabel)} {L("aralığı — yerel uygulama verilerinize göre.", "range — based on your local app data.")}</p>");
        sb.AppendLine("<table role=\"presentation\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\" style=\"margin-bottom:24px;\">");
        sb.AppendLine("<tr>");

        // Four tiles in two rows of two; each Cell call writes one half-width cell, so the calls
        // must stay in pairs between the row tags.
        Cell(sb, "#a6e3a1", L("Toplam odak", "Total focus"), FormatMin(focus, tr));
        Cell(sb, "#89b4fa", L("Toplam mola", "Total break"), FormatMin(breakMin, tr));
        sb.AppendLine("</tr><tr style=\"height:12px;\"></tr><tr>");
        Cell(sb, "#f5c2e7", L("Oturum sayısı", "Session count"), sessionCount.ToString(culture));
        Cell(sb, "#fab387", L("Günlük ort. odak", "Daily avg. focus"), FormatMin(avgDaily, tr));
        sb.AppendLine("</tr></table>");

        sb.AppendLine($"<h2 style=\"font-size:16px;color:#cdd6f4;margin:0 0 12px;\">{L("Günlük odak dağılımı", "Daily focus distribution")}</h2>");
        sb.AppendLine("<table role=\"presentation\" width=\"100%\" cellspacing=\"0\" cellpadding=\"0\" style=\"margin-bottom:24px;\">");
        // Each bar's width is a percentage of the busiest day: with a 120-minute maximum, a
        // 45-minute day gives 37.5, which Math.Round turns into 38. With no focus all week, every
        // width is 0.
        for (var i = 0; i < 7; i++)
        {
            var day = weekStart.AddDays(i);
            var focusMin = sessions.Where(s => s.StartTime.Date == day && s.Type == "Focus").Sum(s => s.Duration);
            // dayCount includes sessions of every type, while focusMin counts only Focus sessions.
            var dayCount = sessions.Count(s => s.StartTime.Date == day);
            var pct = maxFocus > 0 ? (int)Math.Round(focusMin * 100.0 / maxFocus) : 0;
            pct = Math.Min(100, pct);
            // Day and month names use the culture argument here, unlike the range label.
            var label = day.ToString("dddd dd MMM", culture);
            sb.AppendLine("<tr><td style=\"padding:8px 0;border-bottom:1px solid #313244;\">");
            sb.AppendLine($"<div style=\"font-size:14px;color:#cdd6f4;font-weight:600;\">{WebUtility.HtmlEncode(label)}</div>");
            sb.AppendLine($"<div style=\"height:8px;background:#313244;border-radius:4px;margin:6px 0;\"><div style=\"height:8px;width:{pct}%;background:#a6e3a1;border-radius:4px;\"></div></div>");
            sb.AppendLine($"<div style=\"font-size:12px;color:#6c7086;\">{FormatMin(focusMin, tr)} {L("odak", "focus")} · {dayCount} {L("oturum", "sessions")}</div>");
            sb.AppendLine("</td></tr>");
        }

        sb.AppendLine("</table>");

        // The app, category and session-log sections are written only when they have rows.
        if (paid.Count > 0)
        {
            sb.AppendLine($"<h2 style=\"font-size:16px;color:#cdd6f4;margin:0 0 12px;\">{L("En çok kullanılan uygulamalar", "Most used apps")}</h2>");
            sb.AppendLine("<table role=\"presentation\" width=\"100%\" cellspacing=\"0\" cellpadding=\"6\" style=\"border-collapse:collapse;margin-bottom:24px;\">");
            sb.AppendLine($"<thead><tr style=\"background:#313244;\"><th align=\"left\" style=\"color:#bac2de;font-size:12px;\">{L("Uygulama", "App")}</th><th align=\"right\" style=\"color:#bac2de;font-size:12px;\">{L("Süre", "Duration")}</th></tr></thead><tbody>");

            foreach (var row in paid)
            {
                sb.AppendLine("<tr style=\"border-bottom:1px solid #313244;\">");
                sb.AppendLine($"<td style=\"color:#cdd6f4;font-size:14px;\">{WebUtility.HtmlEncode(row.Name)}</td>");
                sb.AppendLine($"<td align=\"right\" style=\"color:#fab387;font-size:14px;\">{FormatDuration(row.Seconds, tr)}</td>");
                sb.AppendLine("</tr>");
            }

            sb.AppendLine("</tbody></table>");
        }

        if (byCat.Count > 0)
        {
            sb.AppendLine($"<h2 style=\"font-size:16px;color:#cdd6f4;margin:0 0 12px;\">{L("Kategori özeti (uygulama takibi)", "Category summary (app tracking)")}</h2>");
            sb.AppendLine("<table role=\"presentation\" width=\"100%\" cellspacing=\"0\" cellpadding=\"6\" style=\"border-collapse:collapse;margin-bottom:24px;\">");
            foreach (var (cat, sec) in byCat)
            {
                sb.AppendLine("<tr style=\"border-bottom:1px solid #313244;\">");
                sb.AppendLine($"<td style=\"color:#a6adc8;font-size:13px;\">{WebUtility.HtmlEncode(cat)}</td>");
                sb.AppendLine($"<td align=\"right\" style=\"color:#89b4fa;font-size:13px;\">{FormatDuration(sec, tr)}</td>");
                sb.AppendLine("</tr>");
            }

            sb.AppendLine("</table>");
        }

        if (sessions.Count > 0)
        {
            sb.AppendLine($"<h2 style=\"font-size:16px;color:#cdd6f4;margin:0 0 12px;\">{L("Oturum günlüğü", "Session log")}</h2>");
            sb.AppendLine("<table role=\"presentation\" width=\"100%\" cellspacing=\"0\" cellpadding=\"6\" style=\"border-collapse:collapse;font-size:12px;\">");
            // Shows at most the first 40 sessions in start-time order; the row after the loop
            // reports the rest, so 55 sessions gives "… and 15 more records".
            foreach (var s in sessions.Take(40))
            {
                // Known types get localized labels; any other type string is HTML-encoded before
                // it is written.
                var typeLabel = s.Type == "Focus" ? L("Odak", "Focus") : s.Type == "Break" ? L("Mola", "Break") : WebUtility.HtmlEncode(s.Type);
                // The separator is added before encoding, so " · " and the goal text are encoded
                // together.
                var goal = string.IsNullOrWhiteSpace(s.Goal) ? "" : $" · {s.Goal}";
                sb.AppendLine("<tr style=\"border-bottom:1px solid #313244;color:#a6adc8;\">");
                sb.AppendLine($"<td>{s.StartTime:dd.MM HH:mm}</td>");
                sb.AppendLine($"<td><strong style=\"color:#cdd6f4;\">{typeLabel}</strong>{WebUtility.HtmlEncode(goal)}</td>");
                // Duration is shown as raw minutes here, without going through FormatMin.
                sb.AppendLine($"<td align=\"right\">{s.Duration} {L("dk", "min")}</td>");
                sb.AppendLine("</tr>");
            }

            if (sessions.Count > 40)
            {
                sb.AppendLine($"<tr><td colspan=\"3\" style=\"color:#6c7086;padding-top:8px;\">{(tr ? $"… ve {sessions.Count - 40} kayıt daha (uygulamada tümünü görebilirsiniz)." : $"… and {sessions.Count - 40} more records (see all in the app).")}</td></tr>");
            }

            sb.AppendLine("</table>");
        }

        sb.AppendLine($"<p style=\"margin:28px 0 0;font-size:12px;color:#45475a;\">{L("Bu e-posta Peltetra masaüstü uygulamasından gönderildi. Veriler cihazınızdaki yerel veritabanına dayanır.", "This email was sent from the Peltetra desktop app. Data is based on your local database.")}</p>");
        sb.AppendLine("</td></tr></table></body></html>");

        return (subject, sb.ToString());
    }

    /// <summary>
    /// Writes one half-width summary tile; the label and value are encoded, while accent goes
    /// straight into the style attribute.
    /// </summary>
    private static void Cell(StringBuilder sb, string accent, string label, string value)
    {
        sb.AppendLine("<td width=\"50%\" style=\"padding:8px;\">");
        sb.AppendLine($"<div style=\"background:#313244;border-radius:12px;padding:16px;border-left:4px solid {accent};\">");
        sb.AppendLine($"<div style=\"font-size:12px;color:#6c7086;margin-bottom:6px;\">{WebUtility.HtmlEncode(label)}</div>");
        sb.AppendLine($"<div style=\"font-size:22px;font-weight:700;color:#cdd6f4;\">{WebUtility.HtmlEncode(value)}</div>");
        sb.AppendLine("</div></td>");
    }

    /// <summary>
    /// Values below 60 print as minutes only; otherwise whole hours plus the remaining minutes, so
    /// 125 gives "2 hr 5 min" and 60 gives "1 hr 0 min". Negative input takes the minutes-only
    /// branch.
    /// </summary>
    private static string FormatMin(int minutes, bool tr)
    {
        if (minutes >= 60)
        {
            return $"{minutes / 60} {(tr ? "sa" : "hr")} {minutes % 60} {(tr ? "dk" : "min")}";
        }

        return $"{minutes} {(tr ? "dk" : "min")}";
    }

    /// <summary>
    /// Under a minute prints as seconds; above that, leftover seconds are dropped, so 90 gives "1
    /// min" and 3725 gives 62 minutes, printed as "1 hr 2 min".
    /// </summary>
    private static string FormatDuration(int seconds, bool tr)
    {
        if (seconds < 60)
        {
            return $"{seconds} {(tr ? "sn" : "sec")}";
        }

        var m = seconds / 60;
        if (m < 60)
        {
            return $"{m} {(tr ? "dk" : "min")}";
        }

        return $"{m / 60} {(tr ? "sa" : "hr")} {m % 60} {(tr ? "dk" : "min")}";
    }
}
