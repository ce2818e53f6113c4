/*
 * Builds the Repair / Checks page as one vertically stacked panel and hands it to SetPageContent.
 * Three window flags steer the result: _isAdmin picks the status text and whether an admin
 * relaunch card appears, _isProMode swaps the beginner helper combos for a larger set of storage,
 * network, update, diagnostic and report categories plus a disk-life grid, and _dryRunMode is read
 * when the disk-life refresh button is clicked. Each command category is a two-column UniformGrid
 * filled by AddCmdActionItem and then offered to AddCategoryIfAnyActions, whose boolean results
 * decide whether a "no checks" placeholder is shown. The console text box and disk-life grid are
 * kept in fields so other members can write to them after the page is built. In pro mode the
 * disk-life refresh starts only after the page content is set.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace WinSightCs;

public partial class MainWindow
{
    // ── Repair / Checks ───────────────────────────────────────────────────

    private void ShowRepair()
    {
        // Root panel. Everything below is appended in order, so the order of the Children.Add
        // calls is the on-screen order from top to bottom.
        var p = new StackPanel { Margin = new Thickness(16) };
        p.Children.Add(H2("Repair / Checks"));

        // Kept in a field rather than a local so the status line can be reached after this method
        // returns. Its wording depends only on _isAdmin at the moment the page is built.
        _repairStatusText = new TextBlock
        {
            Text = _isAdmin
                ? "Status: Administrator (all actions available)"
                : "Status: Standard user (admin-only actions are disabled — use the sidebar button to restart as Administrator)",
            Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA"),
            Margin = new Thickness(0, 0, 0, 10),
            TextWrapping = TextWrapping.Wrap
        };
        p.Children.Add(_repairStatusText);

        // Standard users get an extra card with a relaunch button, and administrators never see
        // it.
        if (!_isAdmin)
        {
            var adminRow = new StackPanel();
            adminRow.Children.Add(new TextBlock
            {
                Text = "Some repair actions need admin mode. You can still browse all actions, but admin-required ones are dimmed.",
                Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA"),
                TextWrapping = TextWrapping.Wrap
            });
            var restartAdminButton = new Button
            {
                Content = "Restart WinSight as Administrator",
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 10, 0, 0)
            };
            ApplyPrimaryButtonStyle(restartAdminButton);
            // The margin is set again after ApplyPrimaryButtonStyle, so the final value is this
            // one whatever the style call assigns. The same pattern repeats for the other styled
            // buttons below.
            restartAdminButton.Margin = new Thickness(0, 10, 0, 0);
            // The generic phrase "this action" is passed because this button is not tied to a
            // single command, unlike the disk-life button, which passes its help title.
            restartAdminButton.Click += (_, _) => PromptAdminRelaunch("this action");
            adminRow.Children.Add(restartAdminButton);
            p.Children.Add(Card(adminRow));
        }

        // Live output console (created before any panel is added).
        _console = new TextBox
        {
            IsReadOnly = true,
            AcceptsReturn = true,
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            MinHeight = 240,
            TextWrapping = TextWrapping.Wrap,
            Background = ThemeBrush("ConsoleBackgroundBrush", "#0c101a"),
            Foreground = ThemeBrush("ConsoleForegroundBrush", "#CFE9CF"),
            BorderBrush = ThemeBrush("CardBorderBrush", "#1e2840"),
            BorderThickness = new Thickness(1),
            FontFamily = new FontFamily("Consolas")
        };

        // Tracks whether at least one category was actually added. It starts false and is only
        // OR-ed with later results, so one visible category is enough to suppress the placeholder
        // card.
        bool visiblePanels = false;
        // Beginner helpers appear only outside pro mode. They are the first category there, so
        // their result is assigned to visiblePanels directly instead of OR-ed into it.
        if (!_isProMode)
        {
            var helpers = CreateCommandMatrix(2);
            // cmd joins the steps with a single &, which runs each step in turn whether or not the
            // previous one succeeded. For example, sfc still runs if the DISM check reports an
            // error.
            AddCmdActionItem(helpers, "PC Speed-Up (safe combo)",
                "Runs a safe baseline combo: DISM CheckHealth + SFC scan + DNS flush.",
                "cmd", "/c DISM /Online /Cleanup-Image /CheckHealth & sfc /scannow & ipconfig /flushdns");

            AddCmdActionItem(helpers, "Quick Cleanup (safe combo)",
                "Runs storage cleanup helpers for temporary/component cleanup.",
                "cmd", "/c cleanmgr /verylowdisk & DISM /Online /Cleanup-Image /StartComponentCleanup");

            AddCmdActionItem(helpers, "Network Refresh (safe combo)",
                "Flushes DNS and refreshes DHCP lease.",
                "cmd", "/c ipconfig /flushdns & ipconfig /release & ipconfig /renew");

            // /A only analyzes fragmentation and /L performs the retrim, both on drive C: only.
            AddCmdActionItem(helpers, "Storage Analyze + ReTrim",
                "Runs defrag analysis and SSD retrim on C:.",
                "cmd", "/c defrag C: /A & defrag C: /L");
            visiblePanels = AddCategoryIfAnyActions(p, "Quick Helpers (Beginner-friendly)", helpers);
        }

        // Built in both modes. The four core DISM/SFC checks always appear, and pro mode appends
        // five more to the same grid, giving nine cells that a two-column grid lays out as five
        // rows with one cell in the last row.
        var imageAndSystem = CreateCommandMatrix(2);
        AddCmdActionItem(imageAndSystem, "DISM CheckHealth", "Quick scan of component store corruption metadata.", "DISM", "/Online /Cleanup-Image /CheckHealth");
        AddCmdActionItem(imageAndSystem, "DISM ScanHealth", "Deep scan of component store health. Can take a while.", "DISM", "/Online /Cleanup-Image /ScanHealth");
        AddCmdActionItem(imageAndSystem, "SFC /scannow", "Scans and repairs protected Windows system files.", "sfc", "/scannow");
        AddCmdActionItem(imageAndSystem, "DISM RestoreHealth", "Attempts to repair component store using Windows Update source.", "DISM", "/Online /Cleanup-Image /RestoreHealth");
        if (_isProMode)
        {
            AddCmdActionItem(imageAndSystem, "Component Cleanup", "Removes superseded WinSxS components to reclaim space.", "DISM", "/Online /Cleanup-Image /StartComponentCleanup");
            AddCmdActionItem(imageAndSystem, "Analyze Component Store", "Shows WinSxS size and reclaim recommendations.", "DISM", "/Online /Cleanup-Image /AnalyzeComponentStore");
            AddCmdActionItem(imageAndSystem, "SFC Verify Only", "Verifies protected files without repairing anything.", "sfc", "/verifyonly");
            AddCmdActionItem(imageAndSystem, "Quick Tune-Up", "Runs ScanHealth, SFC /scannow, then Component Cleanup in sequence.", "cmd", "/c DISM /Online /Cleanup-Image /ScanHealth & sfc /scannow & DISM /Online /Cleanup-Image /StartComponentCleanup");
            AddCmdActionItem(imageAndSystem, "Cleanup + ResetBase", "Advanced cleanup that makes old component versions permanent and non-removable.", "DISM", "/Online /Cleanup-Image /StartComponentCleanup /ResetBase");
        }

        // Uses |= so a false result here cannot undo a true result from the helper category above.
        visiblePanels |= AddCategoryIfAnyActions(p, "Run Checks", imageAndSystem);

        if (_isProMode)
        {
            var diskAndSmart = CreateCommandMatrix(2);
            AddCmdActionItem(diskAndSmart, "Disk Status (CIM)", "Uses Get-CimInstance Win32_DiskDrive for model + status.", "powershell", "-NoProfile -Command \"Get-CimInstance Win32_DiskDrive | Select-Object Model,Status | Format-Table -AutoSize\"");
            AddCmdActionItem(diskAndSmart, "SMART Predict (CIM)", "Reads PredictFailure flags from SMART provider (root\\wmi).", "powershell", "-NoProfile -Command \"Get-CimInstance -Namespace root\\wmi -ClassName MSStorageDriver_FailurePredictStatus | Select-Object InstanceName,PredictFailure | Format-Table -AutoSize\"");
            AddCmdActionItem(diskAndSmart, "PhysicalDisk Health", "Windows storage health view (FriendlyName, media type, health, size).", "powershell", "-NoProfile -Command \"Get-PhysicalDisk | Select-Object FriendlyName,MediaType,HealthStatus,Size | Format-Table -AutoSize\"");
            AddCmdActionItem(diskAndSmart, "TRIM Status", "DisableDeleteNotify=0 means TRIM is enabled.", "fsutil", "behavior query DisableDeleteNotify");
            AddCmdActionItem(diskAndSmart, "Analyze C:", "Analyzes fragmentation on C: (no changes).", "defrag", "C: /A");
            AddCmdActionItem(diskAndSmart, "ReTrim C:", "Sends TRIM hints to SSD free space on C:.", "defrag", "C: /L");
            AddCmdActionItem(diskAndSmart, "Volume Health", "Shows volume/file-system health and free space from Get-Volume.", "powershell", "-NoProfile -Command \"Get-Volume | Select-Object DriveLetter,FileSystem,HealthStatus,SizeRemaining,Size | Format-Table -AutoSize\"");
            visiblePanels |= AddCategoryIfAnyActions(p, "Storage Health", diskAndSmart);

            // This category holds a grid and a button bar rather than action items, yet it goes
            // through the same AddCategoryIfAnyActions gate as the others.
            var lifeContent = new StackPanel();

            // Stored in a field so RefreshDiskLifeAsync can fill it. Columns are declared by hand
            // because AutoGenerateColumns is off, and MaxHeight 220 makes the grid scroll once its
            // rows exceed that height.
            _diskLifeGrid = new DataGrid
            {
                AutoGenerateColumns = false,
                IsReadOnly = true,
                RowHeaderWidth = 0,
                MaxHeight = 220,
                MinColumnWidth = 100,
                Margin = new Thickness(0, 0, 0, 8)
            };
            // The three columns bind to properties named Disk, Used and Life on each row item. Row
            // objects must expose those exact property names or the cells stay empty.
            _diskLifeGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Disk",
                Binding = new Binding("Disk"),
                Width = new DataGridLength(1, DataGridLengthUnitType.Star)
            });
            _diskLifeGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Used %",
                Binding = new Binding("Used"),
                Width = DataGridLength.Auto
            });
            _diskLifeGrid.Columns.Add(new DataGridTextColumn
            {
                Header = "Life % / Status",
                Binding = new Binding("Life"),
                Width = DataGridLength.Auto
            });

            // Two-column bar: the star column lets the refresh button take the remaining width,
            // while the Auto column keeps the info button at its natural size on the right.
            var lifeRefreshBar = new Grid { Margin = new Thickness(0, 2, 0, 0) };
            lifeRefreshBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            lifeRefreshBar.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

            var refreshLifeBtn = new Button { Content = T("Refresh SMART / Life"), HorizontalContentAlignment = HorizontalAlignment.Left };
            ApplyPrimaryButtonStyle(refreshLifeBtn);
            refreshLifeBtn.Margin = new Thickness(0, 0, 8, 0);
            // This help info also supplies the title, command line and NeedsAdmin flag used below.
            // That keeps the dry-run output and the admin check in line with what the info popup
            // shows.
            var smartLifeHelp = BuildHelpInfo(
                "SMART / Disk Life",
                "Refreshes Used/Life% via Get-PhysicalDisk + Get-StorageReliabilityCounter. If that is unavailable, WinSight falls back to Win32_DiskDrive status.",
                "powershell", "-NoProfile -Command \"Get-PhysicalDisk | Get-StorageReliabilityCounter\""
            );
            var smartLifeInfoBtn = CreateInfoIconButton(smartLifeHelp);

            // Without admin rights, when the help marks the command as admin-only, the button
            // stays clickable but is dimmed to 0.72 opacity. In that state it only offers a
            // relaunch and never starts the refresh.
            if (!_isAdmin && smartLifeHelp.NeedsAdmin)
            {
                refreshLifeBtn.Opacity = 0.72;
                refreshLifeBtn.ToolTip = "Requires Administrator rights. Click to restart WinSight in admin mode.";
                refreshLifeBtn.Click += (_, _) => PromptAdminRelaunch(smartLifeHelp.Title);
            }
            else
            {
                refreshLifeBtn.Click += async (_, _) =>
                {
                    // _dryRunMode is read at click time, not when the page is built, so toggling
                    // dry-run later takes effect without rebuilding the page. In dry-run the
                    // command is echoed, followed by a blank line, and nothing is run.
                    if (_dryRunMode)
                    {
                        AppendConsoleLine($"[DRY RUN] {smartLifeHelp.Title}");
                        AppendConsoleLine($"Command: {smartLifeHelp.CommandLine}");
                        AppendConsoleLine(T("No command was executed."));
                        AppendConsoleLine(string.Empty);
                        return;
                    }
                    // Passes true to mark the refresh as user-triggered, unlike the automatic
                    // refresh at the end of ShowRepair, which passes false.
                    await RefreshDiskLifeAsync(true);
                };
            }
            Grid.SetColumn(refreshLifeBtn, 0);
            Grid.SetColumn(smartLifeInfoBtn, 1);
            lifeRefreshBar.Children.Add(refreshLifeBtn);
            lifeRefreshBar.Children.Add(smartLifeInfoBtn);

            lifeContent.Children.Add(_diskLifeGrid);
            lifeContent.Children.Add(lifeRefreshBar);
            visiblePanels |= AddCategoryIfAnyActions(p, "SMART / Disk Life (Used & Life %)", lifeContent);

            var networkTools = CreateCommandMatrix(2);
            // The two netsh resets change system network settings, and their descriptions advise a
            // reboot. The ipconfig items that follow act on the DNS cache and the current DHCP
            // lease.
            AddCmdActionItem(networkTools, "Winsock Reset", "Resets Winsock catalog. Reboot recommended after running.", "netsh", "winsock reset");
            AddCmdActionItem(networkTools, "IP Reset", "Resets TCP/IP stack. Reboot recommended after running.", "netsh", "int ip reset");
            AddCmdActionItem(networkTools, "Flush DNS", "Clears local DNS resolver cache.", "ipconfig", "/flushdns");
            AddCmdActionItem(networkTools, "IP Release", "Releases current DHCP lease (can disconnect temporarily).", "ipconfig", "/release");
            AddCmdActionItem(networkTools, "IP Renew", "Requests a new DHCP lease.", "ipconfig", "/renew");
            AddCmdActionItem(networkTools, "Register DNS", "Re-registers host DNS records.", "ipconfig", "/registerdns");
            AddCmdActionItem(networkTools, "ARP Clear", "Clears ARP cache entries.", "arp", "-d *");
            visiblePanels |= AddCategoryIfAnyActions(p, "Network Tools", networkTools);

            var fileSystemTools = CreateCommandMatrix(2);
            AddCmdActionItem(fileSystemTools, "CHKDSK Online Scan", "Online scan of NTFS metadata on C:.", "chkdsk", "C: /scan");
            AddCmdActionItem(fileSystemTools, "CHKDSK /F (on reboot)", "Schedules disk fix on next reboot.", "chkdsk", "C: /f");
            visiblePanels |= AddCategoryIfAnyActions(p, "File System", fileSystemTools);

            var windowsUpdateTools = CreateCommandMatrix(2);
            AddCmdActionItem(windowsUpdateTools, "Show Services", "Shows status of wuauserv, bits, cryptsvc.", "cmd", "/c sc query wuauserv & sc query bits & sc query cryptsvc");
            // Because every step is joined with &, the three services are started again at the end
            // even if a stop or rename step fails.
            AddCmdActionItem(windowsUpdateTools, "Reset Update (safe)", "Stops update services, renames cache folders, starts services again.", "cmd", "/c net stop wuauserv & net stop bits & net stop cryptsvc & ren %systemroot%\\SoftwareDistribution SoftwareDistribution.old & ren %systemroot%\\System32\\catroot2 catroot2.old & net start cryptsvc & net start bits & net start wuauserv");
            // An empty argument string is passed for tools that take no arguments, here and for
            // SystemInfo below.
            AddCmdActionItem(windowsUpdateTools, "Store Cache", "Clears Microsoft Store cache.", "wsreset.exe", "");
            AddCmdActionItem(windowsUpdateTools, "GPUpdate", "Forces Group Policy refresh.", "gpupdate", "/force");
            AddCmdActionItem(windowsUpdateTools, "List Updates", "Lists installed updates (latest first).", "powershell", "-NoProfile -Command \"Get-HotFix | Sort-Object InstalledOn -Descending | Select-Object InstalledOn,HotFixID,Description -First 40 | Format-Table -AutoSize\"");
            AddCmdActionItem(windowsUpdateTools, "Trigger Update Scan", "Asks Windows Update to start a fresh scan.", "UsoClient", "StartScan");
            visiblePanels |= AddCategoryIfAnyActions(p, "Windows Update", windowsUpdateTools);

            var diagnosticTools = CreateCommandMatrix(2);
            // The script collects the name of each reboot marker it finds into $p. It then prints
            // either those names or a single "none found" line, so its output is never empty.
            AddCmdActionItem(diagnosticTools, "Pending Reboot Check", "Checks common registry keys that indicate a pending reboot.", "powershell", "-NoProfile -Command \"$p=@(); if(Test-Path 'HKLM:\\\\SOFTWARE\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\Component Based Servicing\\\\RebootPending'){ $p+='CBS RebootPending' }; if(Test-Path 'HKLM:\\\\SOFTWARE\\\\Microsoft\\\\Windows\\\\CurrentVersion\\\\WindowsUpdate\\\\Auto Update\\\\RebootRequired'){ $p+='WindowsUpdate RebootRequired' }; if((Get-ItemProperty -Path 'HKLM:\\\\SYSTEM\\\\CurrentControlSet\\\\Control\\\\Session Manager' -Name PendingFileRenameOperations -ErrorAction SilentlyContinue)){ $p+='PendingFileRenameOperations' }; if($p.Count -eq 0){ 'No pending reboot flags found' } else { $p }\"");
            // Limits the query to System-log events of level 1 or 2 from the last two days, and to
            // at most 40 of them.
            AddCmdActionItem(diagnosticTools, "Recent Critical Events", "Lists recent error/critical events from the System log.", "powershell", "-NoProfile -Command \"Get-WinEvent -FilterHashtable @{LogName='System'; Level=1,2; StartTime=(Get-Date).AddDays(-2)} -MaxEvents 40 | Select-Object TimeCreated,Id,LevelDisplayName,ProviderName,Message | Format-Table -AutoSize -Wrap\"");
            AddCmdActionItem(diagnosticTools, "Startup Commands", "Shows startup commands configured for all users.", "powershell", "-NoProfile -Command \"Get-CimInstance Win32_StartupCommand | Select-Object Name,Command,Location,User | Format-Table -AutoSize -Wrap\"");
            AddCmdActionItem(diagnosticTools, "Open Reliability Monitor", "Opens the built-in Reliability Monitor timeline.", "perfmon", "/rel");
            visiblePanels |= AddCategoryIfAnyActions(p, "Quick Diagnostics", diagnosticTools);

            var reportTools = CreateCommandMatrix(2);
            // Output files are given as relative names, so they are written to the working
            // directory of the launched process.
            AddCmdActionItem(reportTools, "Energy Report", "Creates energy-report.html (runs about 60 seconds).", "powercfg", "/energy /output energy-report.html /duration 60");
            AddCmdActionItem(reportTools, "Battery Report", "Creates battery-report.html in current folder.", "powercfg", "/batteryreport /output battery-report.html");
            AddCmdActionItem(reportTools, "DXDiag Report", "Creates dxdiag.txt diagnostic report.", "dxdiag", "/t dxdiag.txt");
            AddCmdActionItem(reportTools, "SystemInfo", "Displays full systeminfo summary.", "systeminfo", "");
            visiblePanels |= AddCategoryIfAnyActions(p, "Reports", reportTools);
        }
        // Still false only when every AddCategoryIfAnyActions call returned false. A single
        // placeholder card then stands in for all the categories.
        if (!visiblePanels)
        {
            p.Children.Add(Card(new TextBlock { Text = "No checks found for the current filters.", Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA"), TextWrapping = TextWrapping.Wrap }));
        }

        // "Clear Console" button + console card (console created near function start).
        var btnRow = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 10, 0, 0)
        };
        var clearBtn = new Button { Content = T("Clear Console") };
        ApplyPrimaryButtonStyle(clearBtn);
        clearBtn.Margin = new Thickness(0, 0, 8, 0);
        // The null-conditional call means a click does nothing, rather than throwing, if _console
        // is null at that moment.
        clearBtn.Click += (_, _) => _console?.Clear();
        var saveBtn = new Button { Content = T("Save Log") };
        ApplyPrimaryButtonStyle(saveBtn);
        saveBtn.Margin = new Thickness(0);
        saveBtn.Click += (_, _) => SaveConsoleLog();
        btnRow.Children.Add(clearBtn);
        btnRow.Children.Add(saveBtn);

        // The console created near the top is placed into the visual tree only here, after all
        // categories, so it sits at the bottom of the page above its button row.
        var consoleWrap = new StackPanel();
        consoleWrap.Children.Add(_console);
        consoleWrap.Children.Add(btnRow);

        p.Children.Add(SectionTitle("Console Log"));
        p.Children.Add(Card(consoleWrap));

        // The page is shown before the pro-mode disk-life refresh below is started. That refresh
        // is not awaited, so building the page does not wait for it.
        SetPageContent(p);

        // Initial refresh of Used / Life %.
        if (_isProMode) _ = RefreshDiskLifeAsync(userTriggered: false);
    }

    /// <summary>
    /// Returns an empty UniformGrid with the given column count. UniformGrid fills cells left to
    /// right, then top to bottom, with rows equal to items divided by columns rounded up, so seven
    /// network tools in two columns give four rows.
    /// </summary>
    private UniformGrid CreateCommandMatrix(int columns = 2) =>
        new()
        {
            Columns = columns,
            Margin = new Thickness(0, 0, 0, 2)
        };

    /// <summary>
    /// Builds a fixed 28 by 28 button holding a 14-unit info icon. The click handler captures the
    /// CommandHelpInfo, so each button shows the popup for the info it was created with.
    /// </summary>
    private Button CreateInfoIconButton(CommandHelpInfo info)
    {
        var btn = new Button
        {
            ToolTip = T("Learn what this action does"),
            Width = 28,
            Height = 28,
            Margin = new Thickness(8, 0, 0, 0),
            Padding = new Thickness(0),
            Background = ThemeBrush("InputBackgroundBrush", "#0d1322"),
            BorderBrush = ThemeBrush("CardBorderBrush", "#1e2840"),
            BorderThickness = new Thickness(1),
            Cursor = Cursors.Hand,
            Content = CreateVectorIcon("info_24", 14, ThemeBrush("SecondaryTextBrush", "#B8C3DA"))
        };
        btn.Click += (_, _) => ShowInfoPopup(info);
        return btn;
    }

    /// <summary>
    /// Builds a rounded label whose background and text brushes come from the caller. The border
    /// color is chosen from _isDarkMode when the badge is built, so an existing badge keeps its
    /// border if the mode changes later. The right and bottom margin of 8 spaces badges placed side
    /// by side or wrapped onto new lines.
    /// </summary>
    private Border BuildBadge(string text, Brush bg, Brush fg) => new()
    {
        Background = bg,
        CornerRadius = new CornerRadius(8),
        Padding = new Thickness(10, 5, 10, 5),
        Margin = new Thickness(0, 0, 8, 8),
        BorderBrush = _isDarkMode ? new SolidColorBrush((Color)ColorConverter.ConvertFromString("#2A3349")) : new SolidColorBrush((Color)ColorConverter.ConvertFromString("#CBD5E1")),
        BorderThickness = new Thickness(1),
        Child = new TextBlock
        {
            Text = T(text),
            Foreground = fg,
            FontSize = 12,
            FontWeight = FontWeights.SemiBold
        }
    };
}
