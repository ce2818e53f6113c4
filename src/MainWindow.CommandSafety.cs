/*
 * Decides how the main window describes, gates and runs its Windows maintenance commands, and
 * builds the UI pieces around them. BuildHelpInfo turns a command's title, executable and
 * arguments into a CommandHelpInfo record by lowercase keyword matching. RunCommandWithSafetyAsync
 * uses that record to check elevation, ask for confirmation and honour dry-run mode, and only then
 * calls RunCmd; ShowInfoPopup shows the same record in a modal card. Progress and notices go to
 * the shared _console text box through AppendConsoleLine. The layout helpers re-arrange grids
 * whenever the window's SizeChanged fires, and detach that handler when their host element
 * unloads.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using Microsoft.Win32;
using WinSightCs.Helpers;
using System.Windows.Input;
using System.Windows.Data;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.IO.Compression;
using QuestPDF.Fluent;
using QuestPDF.Infrastructure;
using ClosedXML.Excel;

namespace WinSightCs;

public partial class MainWindow : Window
{
    /// <summary>
    /// Builds a borderless modal card from a CommandHelpInfo and blocks until it is closed by the
    /// header close button, the "Got it" button or Escape. All three only close the window and
    /// return nothing to the caller.
    /// </summary>
    void ShowInfoPopup(CommandHelpInfo info)
    {
        // WPF only allows AllowsTransparency with WindowStyle.None, and the transparent background
        // lets the rounded frame and its drop shadow show without rectangular window chrome. The
        // width is fixed at 620 and the height follows the content.
        var popup = new Window
        {
            Owner = this,
            ShowInTaskbar = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            ResizeMode = ResizeMode.NoResize,
            WindowStyle = WindowStyle.None,
            AllowsTransparency = true,
            Background = Brushes.Transparent,
            Width = 620,
            SizeToContent = SizeToContent.Height,
            Title = T(info.Title)
        };

        var frame = new Border
        {
            CornerRadius = new CornerRadius(16),
            Background = ThemeBrush("CardBackgroundBrush", "#0d1322"),
            BorderBrush = ThemeBrush("CardBorderBrush", "#1e2840"),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(18),
            Effect = new System.Windows.Media.Effects.DropShadowEffect
            {
                BlurRadius = 22,
                ShadowDepth = 0,
                Opacity = 0.35
            }
        };

        var root = new StackPanel();

        // Icon and close button take Auto columns and the title takes the Star column, so a long
        // title wraps in the middle instead of pushing the close button out of view.
        var headerGrid = new Grid { Margin = new Thickness(0, 0, 0, 8) };
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        // A CornerRadius of 999 is far more than half of the 34-pixel size, so the border renders
        // as a circle.
        var icon = new Border
        {
            Width = 34,
            Height = 34,
            CornerRadius = new CornerRadius(999),
            Background = _isDarkMode
                ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1A2130"))
                : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DBEAFE")),
            Margin = new Thickness(0, 0, 10, 0)
        };
        icon.Child = new Viewbox { Child = CreateVectorIcon("info_24", 18, ThemeBrush("ButtonBgBrush", "#2B62FF")) };

        var title = new TextBlock
        {
            Text = T(info.Title),
            FontSize = 18,
            FontWeight = FontWeights.Bold,
            Foreground = ThemeBrush("PrimaryTextBrush", "#E7ECF7"),
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };

        var close = new Button
        {
            Width = 30,
            Height = 30,
            Padding = new Thickness(0),
            Margin = new Thickness(8, 0, 0, 0),
            Content = CreateVectorIcon("close_24", 12, ThemeBrush("SecondaryTextBrush", "#B8C3DA"))
        };
        close.Click += (_, _) => popup.Close();

        Grid.SetColumn(icon, 0);
        Grid.SetColumn(title, 1);
        Grid.SetColumn(close, 2);
        headerGrid.Children.Add(icon);
        headerGrid.Children.Add(title);
        headerGrid.Children.Add(close);

        // The admin and reboot badges appear only when their flags are set. The runtime badge is
        // always added last.
        var badgeRow = new WrapPanel { Margin = new Thickness(0, 0, 0, 2) };
        if (info.NeedsAdmin)
        {
            badgeRow.Children.Add(BuildBadge(
                "Admin required",
                _isDarkMode ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#312916")) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FEF3C7")),
                _isDarkMode ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FCD34D")) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#92400E"))));
        }

        if (info.MayNeedReboot)
        {
            badgeRow.Children.Add(BuildBadge(
                "Reboot may be needed",
                _isDarkMode ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1F2937")) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DBEAFE")),
                _isDarkMode ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#93C5FD")) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E40AF"))));
        }

        badgeRow.Children.Add(BuildBadge(
            info.Runtime,
            _isDarkMode ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1f2430")) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E2E8F0")),
            ThemeBrush("SecondaryTextBrush", "#B8C3DA")));

        // Shows CommandLine in monospaced Consolas. BuildHelpInfo sets it to the bare command when
        // the arguments are blank.
        var commandBox = new Border
        {
            Margin = new Thickness(0, 2, 0, 14),
            Padding = new Thickness(10, 8, 10, 8),
            Background = ThemeBrush("InputBackgroundBrush", "#0d1322"),
            BorderBrush = ThemeBrush("CardBorderBrush", "#1e2840"),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(10),
            Child = new TextBlock
            {
                Text = info.CommandLine,
                FontFamily = new FontFamily("Consolas"),
                FontSize = 12,
                TextWrapping = TextWrapping.Wrap,
                Foreground = ThemeBrush("PrimaryTextBrush", "#E7ECF7")
            }
        };

        var footer = new DockPanel();
        var ok = new Button { Content = T("Got it"), MinWidth = 92, HorizontalAlignment = HorizontalAlignment.Right };
        ok.Click += (_, _) => popup.Close();
        DockPanel.SetDock(ok, Dock.Right);
        footer.Children.Add(ok);

        // The order of these calls is the vertical order on screen: header, badges, the three text
        // sections, the preview label, the command box, then the footer.
        root.Children.Add(headerGrid);
        root.Children.Add(badgeRow);
        root.Children.Add(MakeDetailSection("What this does", info.What));
        root.Children.Add(MakeDetailSection("When to use", info.WhenToUse));
        root.Children.Add(MakeDetailSection("Heads up", info.HeadsUp));
        root.Children.Add(new TextBlock
        {
            Text = T("Command preview"),
            Margin = new Thickness(0, 0, 0, 6),
            FontWeight = FontWeights.SemiBold,
            Foreground = ThemeBrush("PrimaryTextBrush", "#E7ECF7")
        });
        root.Children.Add(commandBox);
        root.Children.Add(footer);
        frame.Child = root;
        popup.Content = frame;
        // PreviewKeyDown tunnels from the window down to the focused element, so Escape closes the
        // popup whichever control has focus.
        popup.PreviewKeyDown += (_, args) =>
        {
            if (args.Key == Key.Escape)
            {
                popup.Close();
            }
        };

        // Owner was set above, so the dialog centres over the main window and keeps it blocked
        // until it closes.
        popup.ShowDialog();
    }

    /// <summary>
    /// Returns a small rounded label. The dark or light background is picked from _isDarkMode once,
    /// at the moment the pill is built.
    /// </summary>
    Border CreateTinyMetaPill(string text)
    {
        return new Border
        {
            CornerRadius = new CornerRadius(8),
            Padding = new Thickness(8, 5, 8, 5),
            Margin = new Thickness(0, 4, 6, 0),
            MinHeight = 26,
            SnapsToDevicePixels = true,
            BorderBrush = ThemeBrush("CardBorderBrush", "#1e2840"),
            BorderThickness = new Thickness(1),
            Background = _isDarkMode
                ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1A2130"))
                : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EEF2FF")),
            Child = new TextBlock
            {
                Text = T(text),
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center,
                Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA")
            }
        };
    }

    /// <summary>
    /// Changes the passed check box's margin and alignment and makes it the tile's Child. A WPF
    /// element can have only one parent, so the check box must not already sit in another
    /// container.
    /// </summary>
    Border CreateSafetyToggleTile(CheckBox check)
    {
        check.Margin = new Thickness(0);
        check.VerticalAlignment = VerticalAlignment.Center;
        check.HorizontalAlignment = HorizontalAlignment.Stretch;

        return new Border
        {
            Margin = new Thickness(0, 0, 10, 10),
            Padding = new Thickness(12, 10, 12, 10),
            MinHeight = 52,
            CornerRadius = new CornerRadius(10),
            BorderBrush = ThemeBrush("CardBorderBrush", "#1e2840"),
            BorderThickness = new Thickness(1),
            Background = ThemeBrush("InputBackgroundBrush", "#0d1322"),
            Child = check
        };
    }

    /// <summary>
    /// Window widths up to and including 1040 give one column, wider gives two; for example 1040
    /// gives 1 and 1041 gives 2.
    /// </summary>
    int GetResponsiveSafetyColumns()
    {
        return ActualWidth <= 1040 ? 1 : 2;
    }

    /// <summary>
    /// Sets the column count at once and again on every window resize. A delegate made from the
    /// same local function compares equal to the one that was added, so the Unloaded handler really
    /// removes the SizeChanged subscription for this grid.
    /// </summary>
    void AttachResponsiveSafetyLayout(UniformGrid safetyGrid, FrameworkElement hostElement)
    {
        void ApplyLayout()
        {
            safetyGrid.Columns = GetResponsiveSafetyColumns();
        }

        ApplyLayout();
        void OnWindowSizeChanged(object? sender, SizeChangedEventArgs args) => ApplyLayout();
        SizeChanged += OnWindowSizeChanged;
        hostElement.Unloaded += (_, _) => SizeChanged -= OnWindowSizeChanged;
    }

    /// <summary>
    /// Above 1200 pixels of window width the actions sit beside the left part, right-aligned in
    /// column 1. At 1200 or less they move below it, both spanning two columns, with an 8-pixel top
    /// gap and left alignment. Height NaN leaves the row auto-sized in both cases, and the handler
    /// is detached on unload in the same way as the safety layout.
    /// </summary>
    void AttachResponsiveSupportLayout(Grid supportRow, FrameworkElement supportLeft, FrameworkElement supportActions, FrameworkElement hostElement)
    {
        void ApplyLayout()
        {
            if (ActualWidth <= 1200)
            {
                Grid.SetRow(supportLeft, 0);
                Grid.SetColumn(supportLeft, 0);
                Grid.SetColumnSpan(supportLeft, 2);
                Grid.SetRow(supportActions, 1);
                Grid.SetColumn(supportActions, 0);
                Grid.SetColumnSpan(supportActions, 2);
                supportActions.Margin = new Thickness(0, 8, 0, 0);
                supportActions.HorizontalAlignment = HorizontalAlignment.Left;
                supportRow.Height = double.NaN;
            }
            else
            {
                Grid.SetRow(supportLeft, 0);
                Grid.SetColumn(supportLeft, 0);
                Grid.SetColumnSpan(supportLeft, 1);
                Grid.SetRow(supportActions, 0);
                Grid.SetColumn(supportActions, 1);
                Grid.SetColumnSpan(supportActions, 1);
                supportActions.Margin = new Thickness(0);
                supportActions.HorizontalAlignment = HorizontalAlignment.Right;
                supportRow.Height = double.NaN;
            }
        }

        ApplyLayout();

        void OnWindowSizeChanged(object? sender, SizeChangedEventArgs args) => ApplyLayout();
        SizeChanged += OnWindowSizeChanged;
        hostElement.Unloaded += (_, _) => SizeChanged -= OnWindowSizeChanged;
    }

    /// <summary>
    /// Returns false and adds nothing when the category panel has no children, so empty categories
    /// never appear. Otherwise it appends a clickable header followed by a collapsed card holding
    /// the category, and returns true.
    /// </summary>
    bool AddCategoryIfAnyActions(Panel page, string title, Panel category)
    {
        if (category.Children.Count == 0)
        {
            return false;
        }

        var chevron = CreateVectorIcon("play_arrow_24", 12, ThemeBrush("SecondaryTextBrush", "#B8C3DA"));
        // Rotating about the centre (origin 0.5, 0.5) keeps the chevron in place: 0 degrees points
        // right while collapsed, 90 points down while expanded.
        var rotation = new System.Windows.Media.RotateTransform(0);
        chevron.RenderTransform = rotation;
        chevron.RenderTransformOrigin = new Point(0.5, 0.5);

        var headerContent = new Grid();
        headerContent.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        headerContent.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var catTitle = new TextBlock
        {
            Text = T(title),
            FontSize = 15,
            FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = ThemeBrush("PrimaryTextBrush", "#E7ECF7")
        };
        Grid.SetColumn(catTitle, 0);
        Grid.SetColumn(chevron, 1);

        headerContent.Children.Add(catTitle);
        headerContent.Children.Add(chevron);

        var header = new Button
        {
            Content = headerContent,
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Stretch,
            Background = ThemeBrush("InputBackgroundBrush", "#0d1322"),
            BorderBrush = ThemeBrush("CardBorderBrush", "#1e2840"),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(12, 10, 12, 10),
            Margin = new Thickness(0, 0, 0, 6),
            Cursor = Cursors.Hand
        };
        // Replaces the default button chrome. The TemplatedParent bindings carry the Background,
        // BorderBrush, BorderThickness and Padding set on the header into the rounded border.
        var template = new ControlTemplate(typeof(Button));
        var border = new FrameworkElementFactory(typeof(Border));
        border.Name = "bd";
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(10));
        border.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("Background") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
        border.SetBinding(Border.BorderBrushProperty, new System.Windows.Data.Binding("BorderBrush") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
        border.SetBinding(Border.BorderThicknessProperty, new System.Windows.Data.Binding("BorderThickness") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
        border.SetBinding(Border.PaddingProperty, new System.Windows.Data.Binding("Padding") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(ContentPresenter.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
        content.SetValue(ContentPresenter.VerticalAlignmentProperty, VerticalAlignment.Center);
        border.AppendChild(content);
        template.VisualTree = border;
        // The hover setter targets the border "bd" itself, since the button's local Background
        // would outrank a setter on the button.
        var hover = new Trigger { Property = Button.IsMouseOverProperty, Value = true };
        hover.Setters.Add(new Setter(Border.BackgroundProperty, ThemeBrush("NavHoverBrush", "#1A2130"), "bd"));
        template.Triggers.Add(hover);
        header.Template = template;

        // The body starts collapsed, so each category shows only its header until it is clicked.
        var body = Card(category);
        body.Visibility = Visibility.Collapsed;
        body.Margin = new Thickness(0, 0, 0, 10);

        // Any state other than Visible counts as collapsed. The first click sets Visible and 90
        // degrees, and the next click sets Collapsed and 0.
        header.Click += (_, _) =>
        {
            bool expand = body.Visibility != Visibility.Visible;
            body.Visibility = expand ? Visibility.Visible : Visibility.Collapsed;
            rotation.Angle = expand ? 90 : 0;
        };

        // The header goes in before the body so the expanded card opens directly beneath it.
        page.Children.Add(header);
        page.Children.Add(body);
        return true;
    }

    /// <summary>
    /// Does nothing before the console exists. A null line is written as an empty line, each line
    /// ends in CRLF, and the view scrolls to the end so the newest output stays visible.
    /// </summary>
    void AppendConsoleLine(string line)
    {
        if (_console == null)
        {
            return;
        }

        _console.AppendText((line ?? string.Empty) + "\r\n");
        _console.ScrollToEnd();
    }

    /// <summary>
    /// Returns true only if the user chose to restart and the elevated start did not throw. In that
    /// case the current application shuts down right after launching the new instance. A failure to
    /// start shows a warning, returns false and leaves this instance running.
    /// </summary>
    bool PromptAdminRelaunch(string actionTitle)
    {
        var dialog = new WinSightCs.Views.ElevationPromptWindow(actionTitle, IsGerman)
        {
            Owner = this
        };

        dialog.ShowDialog();
        if (!dialog.ShouldRestartAsAdmin)
        {
            return false;
        }

        try
        {
            // MainModule can be null, so the entry assembly's location is used as a fallback
            // before giving up with an exception.
            var exePath = Process.GetCurrentProcess().MainModule?.FileName;
            if (string.IsNullOrWhiteSpace(exePath))
            {
                exePath = System.Reflection.Assembly.GetEntryAssembly()?.Location;
            }

            if (string.IsNullOrWhiteSpace(exePath))
            {
                throw new InvalidOperationException(T("Could not resolve executable path."));
            }

            // Verb "runas" needs UseShellExecute to bring up the elevation prompt. No arguments
            // are passed, so the new instance starts from its default state.
            Process.Start(new ProcessStartInfo
            {
                FileName = exePath,
                UseShellExecute = true,
                Verb = "runas"
            });

            Application.Current.Shutdown();
            return true;
        }
        catch (Exception ex)
        {
            MessageBox.Show(
                T("Could not restart as Administrator.") + "\n" + ex.Message,
                T("Relaunch failed"),
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return false;
        }
    }

    /// <summary>
    /// Asks only when risky-action confirmation is on and the command is flagged risky; in every
    /// other case it proceeds without asking. Only an explicit Yes lets the action continue.
    /// </summary>
    bool ConfirmRiskyAction(CommandHelpInfo help)
    {
        if (!_confirmRiskyActions || !help.IsRisky)
        {
            return true;
        }

        // The prompt text is chosen by IsGerman and includes the raw help title.
        var result = MessageBox.Show(
            IsGerman
                ? $"Diese Aktion kann den System-/Netzwerkzustand ändern:\n\n{help.Title}\n\nMöchtest du fortfahren?"
                : $"This action can change system/network state:\n\n{help.Title}\n\nDo you want to continue?",
            T("Confirm risky action"),
            MessageBoxButton.YesNo,
            MessageBoxImage.Warning);

        return result == MessageBoxResult.Yes;
    }

    /// <summary>
    /// The checks run in a fixed order: elevation, then confirmation, then dry run, then execution.
    /// A non-admin user is never asked to confirm an admin-only command. PromptAdminRelaunch's
    /// result is ignored: this call ends either way, and on success the application is already
    /// shutting down.
    /// </summary>
    async System.Threading.Tasks.Task RunCommandWithSafetyAsync(CommandHelpInfo help, string cmd, string args)
    {
        if (help.NeedsAdmin && !_isAdmin)
        {
            AppendConsoleLine($"[Admin required] {help.Title}");
            PromptAdminRelaunch(help.Title);
            return;
        }

        if (!ConfirmRiskyAction(help))
        {
            AppendConsoleLine($"[Cancelled] {help.Title}");
            AppendConsoleLine(string.Empty);
            return;
        }

        // Dry run is reached only after the admin and confirmation checks pass. It logs the help
        // fields and the full command line but never calls RunCmd.
        if (_dryRunMode)
        {
            AppendConsoleLine($"[DRY RUN] {help.Title}");
            AppendConsoleLine($"What: {help.What}");
            AppendConsoleLine($"When to use: {help.WhenToUse}");
            AppendConsoleLine($"Heads up: {help.HeadsUp}");
            AppendConsoleLine($"Command: {help.CommandLine}");
            AppendConsoleLine(T("No command was executed."));
            AppendConsoleLine(string.Empty);
            return;
        }

        // The reboot note is written only after RunCmd's task completes, and only for commands
        // flagged MayNeedReboot.
        await RunCmd(cmd, args);

        if (help.MayNeedReboot)
        {
            AppendConsoleLine(T("[Note] A reboot may be needed for full effect."));
            AppendConsoleLine(string.Empty);
        }
    }

    /// <summary>
    /// Every flag comes from plain substring tests on the lowercased text "title cmd args", so
    /// words in the title count as much as the command itself. Example: title "Reset Winsock", cmd
    /// "netsh", args "winsock reset" gives needsAdmin (netsh), mayNeedReboot (winsock), isRisky,
    /// the network when-to-use text and the reboot heads-up.
    /// </summary>
    CommandHelpInfo BuildHelpInfo(string title, string tip, string cmd, string args)
    {
        var combined = $"{title} {cmd} {args}".ToLowerInvariant();

        bool needsAdmin =
            combined.Contains("dism") ||
            combined.Contains("sfc") ||
            combined.Contains("netsh") ||
            combined.Contains("chkdsk") ||
            combined.Contains("defrag") ||
            combined.Contains("gpupdate") ||
            combined.Contains("catroot") ||
            combined.Contains("softwaredistribution") ||
            combined.Contains("physicaldisk") ||
            combined.Contains("usoclient") ||
            combined.Contains("wsreset");

        // These are substring matches, so any occurrence of "/f" anywhere in the combined text
        // sets the reboot flag.
        bool mayNeedReboot =
            combined.Contains("winsock") ||
            combined.Contains("int ip reset") ||
            combined.Contains("/f") ||
            combined.Contains("resetbase");

        // Every reboot case is also risky. IP release, cache-folder and "arp -d" commands are
        // risky as well.
        bool isRisky =
            mayNeedReboot ||
            combined.Contains("resetbase") ||
            combined.Contains("ip release") ||
            combined.Contains("softwaredistribution") ||
            combined.Contains("catroot2") ||
            combined.Contains("arp -d") ||
            combined.Contains("chkdsk c: /f");

        // Scan, energy, dxdiag and systeminfo commands get the longer estimate; everything else
        // keeps the default.
        var runtime = "Usually under 2 minutes";
        if (combined.Contains("scanhealth") || combined.Contains("scannow") || combined.Contains("energy") || combined.Contains("dxdiag") || combined.Contains("systeminfo"))
        {
            runtime = "Can take a few minutes";
        }

        // Only the first matching branch applies, in the order activation, network, update, disk,
        // report. Text containing both "update" and "dns" therefore gets the network advice.
        var whenToUse = "Use this when you want to diagnose or repair a specific Windows issue.";
        if (combined.Contains("activation") || combined.Contains("license"))
        {
            whenToUse = "Use this when Windows activation looks wrong or changed unexpectedly.";
        }
        else if (combined.Contains("network") || combined.Contains("dns") || combined.Contains("winsock") || combined.Contains("ipconfig"))
        {
            whenToUse = "Use this for connection drops, DNS issues, or after network-driver changes.";
        }
        else if (combined.Contains("update") || combined.Contains("wuauserv") || combined.Contains("hotfix"))
        {
            whenToUse = "Use this when Windows Update is stuck, failing, or reporting install errors.";
        }
        else if (combined.Contains("disk") || combined.Contains("smart") || combined.Contains("chkdsk") || combined.Contains("trim") || combined.Contains("defrag"))
        {
            whenToUse = "Use this for storage slowdowns, disk errors, or SSD/health checks.";
        }
        else if (combined.Contains("report") || combined.Contains("dxdiag") || combined.Contains("systeminfo"))
        {
            whenToUse = "Use this when you want to collect diagnostic evidence before troubleshooting.";
        }

        // The reboot text replaces the default, and at most one of the three later branches can
        // override it. For example, "chkdsk c: /f" sets mayNeedReboot but ends with the boot-time
        // repair text.
        var headsUp = "Safe to run locally. Read the output in Console Log to decide next steps.";
        if (mayNeedReboot)
        {
            headsUp = "This may require a reboot to fully apply changes.";
        }

        if (combined.Contains("/f") && combined.Contains("chkdsk"))
        {
            headsUp = "This schedules a repair at next boot and can take a long time on large drives.";
        }
        else if (combined.Contains("reset update"))
        {
            headsUp = "This clears update cache folders. It is generally safe but may remove pending update history cache.";
        }
        else if (combined.Contains("restorehealth"))
        {
            headsUp = "If this fails, run it as Administrator and ensure internet access for Windows Update source files.";
        }

        // Joining with a space only when args is non-blank keeps a trailing space out of
        // CommandLine.
        return new CommandHelpInfo
        {
            Title = title,
            What = tip,
            WhenToUse = whenToUse,
            HeadsUp = headsUp,
            NeedsAdmin = needsAdmin,
            MayNeedReboot = mayNeedReboot,
            IsRisky = isRisky,
            Runtime = runtime,
            CommandLine = string.IsNullOrWhiteSpace(args) ? cmd : $"{cmd} {args}"
        };
    }

}
