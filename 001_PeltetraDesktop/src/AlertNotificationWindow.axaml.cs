/*
 * Shows a small corner alert in one of three kinds: excessive usage, smart distraction or
 * distraction warning. Each public constructor chains into the private one, passing the kind, an
 * icon and localized title and subtitle texts. The private constructor fills the text blocks,
 * recolors and relabels the buttons for the two distraction kinds, places the window near the top
 * right and wires up dragging. The button handlers report the user's choice to MainWindow
 * according to the kind, then close. The three pointer handlers share the drag flag and start
 * point.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Peltetra.Desktop.Services;

namespace Peltetra.Desktop
{
    /// <summary>
    /// Ekranın köşesinde beliren bildirim penceresi.
    /// </summary>
    public partial class AlertNotificationWindow : Window
    {
        /// <summary>
        /// The kind picked by the constructor decides colors, button labels and which MainWindow
        /// method each button calls.
        /// </summary>
        public enum AlertKind
        {
            ExcessiveUsage,
            SmartDistraction,
            DistractionWarning
        }

        /// <summary>
        /// The parameterless constructor sets this to null! only to satisfy nullability, so the
        /// button handlers need a window built through a MainWindow-taking constructor.
        /// </summary>
        private readonly MainWindow _mainWindow;
        private readonly AlertKind _kind;
        /// <summary>
        /// True from a left-button press until the next release, and OnPointerMoved moves the
        /// window only while it is set.
        /// </summary>
        private bool _isDragging;
        /// <summary>
        /// Pointer position relative to the window at the moment of the press.
        /// </summary>
        private Point _dragStartPoint;

        /// <summary>
        /// Varsayılan parametresiz yapı oluşturucu - Avalonia XAML Loader için gerekli.
        /// </summary>
        public AlertNotificationWindow()
        {
            InitializeComponent();
            _mainWindow = null!;
        }

        /// <summary>
        /// Aşırı mola süresi aşımı uyarısını (ExcessiveUsage) yapılandıran constructor.
        /// </summary>
        public AlertNotificationWindow(MainWindow mainWindow, string appName, TimeSpan duration)
            : this(mainWindow, appName, MainWindow.FormatDuration((int)duration.TotalSeconds),
                  AlertKind.ExcessiveUsage, "⏰", LocalizationService.T("alert.break_time_title"),
                  LocalizationService.T("alert.active_app_sub"), LocalizationService.T("alert.continuous_sub"))
        {
        }

        /// <summary>
        /// Akıllı Dikkat Dağınıklığı tespitini yapılandıran constructor.
        /// </summary>
        public AlertNotificationWindow(MainWindow mainWindow, string message, string detail)
            : this(mainWindow, message, detail,
                  AlertKind.SmartDistraction, "⚠️", LocalizationService.T("alert.distraction_detected_title"),
                  LocalizationService.T("alert.detected_sub"), string.Empty)
        {
        }

        /// <summary>
        /// Odak bozulduğunda beliren uyarıyı yapılandıran constructor.
        /// </summary>
        public AlertNotificationWindow(MainWindow mainWindow, string appName)
            : this(mainWindow, appName, LocalizationService.T("alert.distraction_label"),
                  AlertKind.DistractionWarning, "🚨", LocalizationService.T("alert.focus_broken_title"),
                  LocalizationService.T("alert.distraction_sub"), LocalizationService.T("alert.app_opened_sub"))
        {
        }

        /// <summary>
        /// Ortak initialization.
        /// </summary>
        private AlertNotificationWindow(MainWindow mainWindow, string infoMain, string infoSide, 
            AlertKind kind, string icon, string title, string infoMainSub, string infoSideSub)
        {
            // Must run before the named controls below are touched, since it creates them from the
            // markup.
            InitializeComponent();
            _mainWindow = mainWindow;
            _kind = kind;

            AlertIconText.Text = icon;
            AlertTitleText.Text = title;
            // For ExcessiveUsage the main slot holds the app name and the side slot the formatted
            // duration. For SmartDistraction they hold the message and detail, with an empty side
            // subtitle.
            AppNameText.Text = infoMain;               
            AppSubText.Text = infoMainSub;             
            DurationText.Text = infoSide;               
            DurationSubText.Text = infoSideSub;          

            // ExcessiveUsage has no branch here, so it keeps the colors and button labels from the
            // markup.
            if (kind == AlertKind.SmartDistraction)
            {
                RootBorder.BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#F9E2AF"));
                AlertTitleText.Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#F9E2AF"));
                DurationText.Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#F9E2AF"));
                SnoozeBtn.Content = LocalizationService.T("alert.understood");
                BreakBtn.Content = LocalizationService.T("alert.take_break");
            }
            else if (kind == AlertKind.DistractionWarning)
            {
                RootBorder.BorderBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#F38BA8"));
                AlertTitleText.Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#F38BA8"));
                DurationText.Foreground = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.Parse("#F38BA8"));
                SnoozeBtn.Content = LocalizationService.T("alert.continue_anyway");
                BreakBtn.Content = LocalizationService.T("alert.going_back");
            }

            // Positioning runs after the content is set.
            PositionWindow();
            this.PointerPressed += OnPointerPressed;
            this.PointerMoved += OnPointerMoved;
            this.PointerReleased += OnPointerReleased;
        }

        /// <summary>
        /// Pencereyi birincil ekranın sağ üst köşesine konumlandırır.
        /// </summary>
        private void PositionWindow()
        {
            var screen = this.Screens.Primary;
            // Without a primary screen the window keeps its default position and nothing is
            // thrown.
            if (screen == null) return;

            var workingArea = screen.WorkingArea;
            var double_scaling = screen.Scaling;

            // WorkingArea and Position are in pixels, Width (from the markup) and the margins in
            // device-independent units, so those are multiplied by the scaling factor. At scaling
            // 1.0 with the right edge at 1920, x = 1920 - 380 - 20 = 1520. y sits 90 below the top
            // of the working area.
            var x = workingArea.Right - (Width + 20) * double_scaling;
            var y = workingArea.Y + 90 * double_scaling;

            // The int casts truncate fractional pixels toward zero.
            Position = new PixelPoint((int)x, (int)y);
        }

        private void OnSnooze(object? sender, RoutedEventArgs e)
        {
            // Snooze means different things per kind. ExcessiveUsage snoozes with 10,
            // SmartDistraction is acknowledged, and DistractionWarning is dismissed.
            if (_kind == AlertKind.ExcessiveUsage)
            {
                _mainWindow.SnoozeAlert(10);
            }
            else if (_kind == AlertKind.SmartDistraction)
            {
                _mainWindow.AcknowledgeSmartDistractionAlert();
            }
            else
            {
                _mainWindow.DismissAlert();
            }
            // Closing happens after MainWindow has been told, whichever branch ran.
            Close();
        }

        private void OnGoBack(object? sender, RoutedEventArgs e)
        {
            // Dismisses whatever the kind.
            _mainWindow.DismissAlert();
            Close();
        }

        private void OnBreakOrGoBack(object? sender, RoutedEventArgs e)
        {
            // For DistractionWarning this button is labeled as going back, so it dismisses. The
            // other kinds start a break session with 10.
            if (_kind == AlertKind.DistractionWarning)
                _mainWindow.DismissAlert();
            else
                _mainWindow.StartBreakSession(10);

            Close();
        }

        private void OnClose(object? sender, RoutedEventArgs e)
        {
            // Closing a smart distraction alert counts as acknowledging it, just like its snooze
            // button. The other kinds dismiss.
            if (_kind == AlertKind.SmartDistraction)
            {
                _mainWindow.AcknowledgeSmartDistractionAlert();
            }
            else
            {
                _mainWindow.DismissAlert();
            }
            Close();
        }

        // Drag support
        private void OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            var point = e.GetCurrentPoint(this);
            // Only the left button starts a drag, and marking the event handled keeps the press
            // from routing further.
            if (point.Properties.IsLeftButtonPressed)
            {
                _isDragging = true;
                _dragStartPoint = e.GetPosition(this);
                e.Handled = true;
            }
        }

        private void OnPointerMoved(object? sender, PointerEventArgs e)
        {
            if (_isDragging)
            {
                // The window moves with the pointer, so the window-relative pointer position
                // returns close to _dragStartPoint after each move. Each event therefore adds only
                // the step since the last one. For example, pressed at (50,10) and reported at
                // (53,12), the window shifts by (3,2).
                var delta = e.GetPosition(this) - _dragStartPoint;
                Position = new PixelPoint(Position.X + (int)delta.X, Position.Y + (int)delta.Y);
            }
        }

        private void OnPointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            // Any button release ends the drag.
            _isDragging = false;
        }
    }
}
