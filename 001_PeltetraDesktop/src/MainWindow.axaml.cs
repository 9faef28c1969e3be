/*
 * Holds the main window's shared state as fields: a session countdown with remaining seconds,
 * start time, cycle number, and break and pause flags; handles to the mini tracker, alert and
 * break windows; the selected project and calendar mode. Nullable fields such as the workspace
 * sync service start as null, so code that reads them must check first.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using Peltetra.Domain;
using System.Text;
using Avalonia.Threading;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using Peltetra.Infrastructure;

namespace Peltetra.Desktop;

public partial class MainWindow : Window
{
    private readonly DispatcherTimer _sessionTimer;
    private readonly Services.DistractionBlockerService _blockerService;
    private Services.WorkspaceSyncService? _workspaceSync;
    private int _orgId;

    private readonly List<SectionView> _sections;
    private CalendarMode _calendarMode = CalendarMode.Daily;
    private int _remainingSeconds;
    private DateTime _sessionStartTime;
    private bool _showProjectDetails;
    private int? _selectedProjectId;
    private bool _reloadScheduled;
    private DateTime _gitHubRepoErrorToastSuppressedUntil;
    private bool _isActivitySummaryMode;
    /// <summary>
    /// The cycle count starts at 1, so the first phase counts as cycle one.
    /// </summary>
    private int _currentCycle = 1;
    private bool _isBreakPhase;
    private bool _isPaused;
    private MiniTrackerWindow? _miniTracker;
    private AlertNotificationWindow? _alertWindow;
    private BreakWindow? _breakWindow;
    private readonly Peltetra.Auth.ISessionService _session;
    private string? _pendingPremiumSection;
    private bool _suppressNavEvent;
    private bool _integrationReposLoaded;
    private DispatcherTimer? _presenceTimer;

    /// <summary>
    /// Sends a text command to the Windows multimedia interface; Unicode selects the wide-character
    /// export, and the StringBuilder receives up to uReturnLength characters of reply.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("winmm.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private static extern int mciSendString(string lpstrCommand,
        System.Text.StringBuilder lpstrReturnString, int uReturnLength, IntPtr hwndCallback);
}
