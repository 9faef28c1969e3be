/*
 * Sends the weekly report email at most once per Monday-based week, on Sundays from 09:00 local
 * time. RunAsync checks every hour by calling TrySendIfDueAsync. That method builds the report
 * with WeeklyReportHtmlBuilder and records the sent week in UserSettingsService only after the API
 * reports success.
 */
using Peltetra.Auth;
using Peltetra.Desktop.Services;

namespace Peltetra.Desktop.Services;

/// <summary>
/// Pazar günleri saat 09:00'dan itibaren haftalık raporu e-posta API'si üzerinden haftada bir kez gönderir.
/// </summary>
public static class WeeklyReportScheduler
{
    public static async Task RunAsync(ISessionService session, ReportEmailApiClient emailClient, CancellationToken ct)
    {
        // Errors other than cancellation are swallowed so polling goes on; a cancellation during
        // the delay throws out of RunAsync instead of reaching the break.
        while (!ct.IsCancellationRequested)
        {
            try
            {
                await TrySendIfDueAsync(session, emailClient, ct).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch
            {
                // Sessizce devam; ağ veya API hatası.
            }

            await Task.Delay(TimeSpan.FromHours(1), ct).ConfigureAwait(false);
        }
    }

    private static async Task TrySendIfDueAsync(ISessionService session, ReportEmailApiClient emailClient, CancellationToken ct)
    {
        var now = DateTime.Now;
        // DayOfWeek: Pazar = 0
        if (now.DayOfWeek != DayOfWeek.Sunday)
        {
            return;
        }

        // Pazar saat 09:00'dan itibaren
        if (now.Hour < 9)
        {
            return;
        }

        if (!session.HasEntitlement("email_reports"))
        {
            return;
        }

        var weekStart = GetWeekStart(now.Date);
        // The stored week is compared with this week's Monday, so a successful send blocks repeats
        // until the next week; a failed send leaves it unchanged and is tried again an hour later.
        if (UserSettingsService.WeeklyReportLastSentWeek >= weekStart)
        {
            return;
        }

        // Turkish text is always used here, whatever the user's own culture is.
        var (subject, html) = WeeklyReportHtmlBuilder.Build(
            weekStart,
            new System.Globalization.CultureInfo("tr-TR"),
            session.Email ?? session.UserId);

        var opts = session.Options;
        var accessToken = await session.GetAccessTokenAsync(ct).ConfigureAwait(false);
        var devTestSub = opts.UseDevTestHeader ? opts.DevTestSub : null;

        var (ok, _) = await emailClient.SendWeeklyReportAsync(opts.ApiBaseUrl, accessToken, devTestSub, subject, html, ct).ConfigureAwait(false);
        if (ok)
        {
            UserSettingsService.MarkWeeklyReportSent(weekStart);
        }
    }

    private static DateTime GetWeekStart(DateTime date)
    {
        // Days back to Monday: Sunday gives (0-1+7)%7 = 6, Wednesday gives 2, Monday gives 0.
        var diff = ((int)date.DayOfWeek - (int)DayOfWeek.Monday + 7) % 7;
        return date.AddDays(-diff).Date;
    }
}
