/*
 * Builds a WPF window that shows facts about this Windows machine on pages made in code, with a
 * dark or light theme, English or German labels and a Basic or Advanced mode. The constructor
 * first reads admin state, app settings and stored UI preferences, then applies theme and language
 * and shows Home before any facts exist. Collection then runs in the background, and when `_info`
 * arrives `RefreshCurrentPage` rebuilds whichever page `_currentPage` names. Every toggle follows
 * the same path: change a field, update the shell, save preferences, then rebuild the page,
 * because pages read the fields and theme brushes only while being built.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using System.Linq;
using System.Text.Json;
using System.IO;
using WinSightCs.Models;
using WinSightCs.Services;

namespace WinSightCs;

public partial class MainWindow : Window
{
    /// <summary>
    /// The file sits under the per-user local application data folder; its directory is created
    /// only when preferences are saved.
    /// </summary>
    private static readonly string UiPreferencesPath = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WinSight", "ui-preferences.json");

    /// <summary>
    /// Each theme brush key with its dark and its light colour.
    /// </summary>
    private static readonly (string Key, string Dark, string Light)[] ThemePalette =
    {
        ("ShellBackgroundBrush", "#090E1A", "#EEF2F7"),
        ("PrimaryTextBrush", "#E7ECF7", "#111827"),
        ("SecondaryTextBrush", "#B8C3DA", "#475569"),
        ("CardBackgroundBrush", "#0d1322", "#FFFFFF"),
        ("CardBorderBrush", "#1e2840", "#D6DEEB"),
        ("ButtonBgBrush", "#2B62FF", "#2B62FF"),
        ("InputBackgroundBrush", "#0d1322", "#F5F8FF"),
        ("NavHoverBrush", "#1A2130", "#E8EEF9"),
        ("ConsoleBackgroundBrush", "#0c101a", "#F8FAFC"),
        ("ConsoleForegroundBrush", "#CFE9CF", "#14532D")
    };

    /// <summary>
    /// Stays null until `LoadMachineInfoAsync` finishes. Every page and summary reads it through
    /// null-conditional access, so a page built earlier shows fallback text instead of failing.
    /// </summary>
    private MachineInfo? _info;
    /// <summary>
    /// True means Advanced mode. It decides which cards each page adds and the text of the mode
    /// button and the title, and it is saved with the preferences.
    /// </summary>
    private bool _isProMode;
    private bool _isDarkMode = true;
    private bool _isAdmin;
    /// <summary>
    /// This flag and the three after it are only carried through the preferences file here: loaded
    /// at startup and written back on every save.
    /// </summary>
    private bool _dryRunMode;
    private bool _confirmRiskyActions = true;
    private bool _showAdminChecks = true;
    private bool _showRiskyActions = true;
    private bool _isSidebarVisible = true;
    /// <summary>
    /// Any value starting with "Deutsch", in any case, switches `T` to German; every other value
    /// leaves texts in English.
    /// </summary>
    private string _language = "English";
    private string? _lastExportDirectory;
    /// <summary>
    /// Holds the English `Tag` text of a nav button. `RefreshCurrentPage` matches these exact
    /// strings and falls back to Home for anything else.
    /// </summary>
    private string _currentPage = "Home";
    private AppSettings? _settings;
    private TextBox? _console;
    private DataGrid? _diskLifeGrid;
    /// <summary>
    /// `SetRepairStatus` does nothing while this is null.
    /// </summary>
    private TextBlock? _repairStatusText;

    public MainWindow()
    {
        // Must run before anything touches the named controls, such as `WebsiteLink` or
        // `ModeButton`.
        InitializeComponent();
        _isAdmin = IsAdministrator();
        _settings = AppConfigService.Load();
        // Preferences load before `ApplyTheme` and `ApplyLanguage`, so the first frame already
        // uses the stored theme, language, mode and sidebar state.
        LoadUiPreferences();

        var website = new Uri(NormalizeHttpUrl(ResolveConfigValue(_settings.Links.Website, AppSettings.Default.Links.Website)));
        WebsiteLink.NavigateUri = website;
        WebsiteLink.Inlines.Add(website.Host);

        ApplyTheme();
        ApplyLanguage();
        UpdateWindowTitle();
        ShowHome();
        // The task is not awaited, so the window opens at once. Because `await` resumes on the UI
        // thread here, `RefreshCurrentPage` can touch the controls when it runs.
        _ = LoadMachineInfoAsync();
    }

    /// <summary>
    /// Collecting queries WMI and PowerShell and can take seconds, so it runs off the UI thread
    /// while the page shows its placeholders; the page is shown again once the facts arrive.
    /// </summary>
    private async Task LoadMachineInfoAsync()
    {
        _info = await Task.Run(() => new SystemInfoService().Collect());
        // Rebuilds the page the user is on now, which may no longer be Home.
        RefreshCurrentPage();
    }

    /// <summary>
    /// Builds a label above a monospace value. The label is translated but the value is not; a
    /// blank value becomes the translated "Unknown".
    /// </summary>
    private UIElement Field(string label, string? value, bool copy = false)
    {
        var v = string.IsNullOrWhiteSpace(value) ? T("Unknown") : value;

        var panel = new StackPanel();
        panel.Children.Add(new TextBlock
        {
            Text = T(label),
            FontWeight = FontWeights.SemiBold,
            Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA"),
            Margin = new Thickness(0, 0, 0, 4)
        });

        var row = new DockPanel();

        var tb = new TextBlock
        {
            Text = v,
            FontFamily = new FontFamily("Consolas"),
            Foreground = ThemeBrush("PrimaryTextBrush", "#E7ECF7"),
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center
        };
        DockPanel.SetDock(tb, Dock.Left);
        row.Children.Add(tb);

        if (copy)
        {
            // The delegate reads `tb.Text` at click time, so the copied text is exactly what the
            // field shows.
            var btn = CreateCopyButton(() => tb.Text, "Copy value");
            DockPanel.SetDock(btn, Dock.Right);
            row.Children.Add(btn);
        }

        panel.Children.Add(row);
        return panel;
    }

    /// <summary>
    /// Shows the masked value until Show is pressed, and each field keeps its own `shown` flag.
    /// Blank masked and full values are replaced separately, so one can read "Unavailable" while
    /// the other holds data.
    /// </summary>
    private UIElement SensitiveField(string label, string? maskedValue, string? fullValue, bool copyFullValue = true)
    {
        var masked = string.IsNullOrWhiteSpace(maskedValue) ? T("Unavailable") : maskedValue;
        var full = string.IsNullOrWhiteSpace(fullValue) ? T("Unavailable") : fullValue;
        var shown = false;

        var panel = new StackPanel();
        panel.Children.Add(new TextBlock
        {
            Text = T(label),
            FontWeight = FontWeights.SemiBold,
            Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA"),
            Margin = new Thickness(0, 0, 0, 4)
        });

        var row = new DockPanel();
        var btnRow = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        DockPanel.SetDock(btnRow, Dock.Right);

        var btnShow = CreateMiniButton("Show");
        // With `copyFullValue` true, Copy always takes the full value, even while masked.
        // Otherwise it copies whatever is on screen at that moment.
        var btnCopy = CreateCopyButton(() => copyFullValue ? full : (shown ? full : masked), copyFullValue ? "Copy full value" : "Copy visible value");
        var valueTb = new TextBlock
        {
            Text = masked,
            FontFamily = new FontFamily("Consolas"),
            Foreground = ThemeBrush("PrimaryTextBrush", "#E7ECF7"),
            TextWrapping = TextWrapping.Wrap,
            VerticalAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 1, 8, 0)
        };

        btnShow.Click += (_, _) =>
        {
            shown = !shown;
            valueTb.Text = shown ? full : masked;
            btnShow.Content = shown ? T("Hide") : T("Show");
        };

        btnRow.Children.Add(btnShow);
        btnRow.Children.Add(btnCopy);
        // The button row is added before the value so the value, as the last child, fills the
        // remaining width (`LastChildFill` defaults to true).
        row.Children.Add(btnRow);
        row.Children.Add(valueTb);

        panel.Children.Add(row);
        return panel;
    }

    /// <summary>
    /// Builds a format of optional decimals in the current culture: with 2, 465.7612 gives "465.76"
    /// and 512.0 gives "512"; with 0 the value is rounded to a whole number.
    /// </summary>
    private static string FormatDouble(double value, int decimals = 2)
        => value.ToString(decimals == 0 ? "0" : "0." + new string('#', decimals));

    /// <summary>
    /// Gives "Name - 3600 MHz" when both name and clock speed are known, the name alone when the
    /// speed is missing, and the literal "Unknown" otherwise. `Field` shows that text as is,
    /// because it is not blank.
    /// </summary>
    private string CpuSummary()
    {
        if (_info == null)
            return "Unknown";

        var mhz = _info.CpuMaxMhz;
        if (mhz.HasValue && !string.IsNullOrWhiteSpace(_info.CpuName))
            return $"{_info.CpuName} - {mhz.Value} MHz";
        return _info.CpuName ?? "Unknown";
    }

    /// <summary>
    /// Prefers the rounded total, such as "16 GB". Otherwise it uses the raw value to one decimal,
    /// so 15.87 gives "15.9 GB".
    /// </summary>
    private string RamSummary()
    {
        var rounded = _info?.TotalRamRoundedGiB;
        if (rounded.HasValue)
            return $"{rounded.Value} GB";

        var raw = _info?.TotalRamGiB;
        if (raw.HasValue)
            return $"{raw.Value:0.0} GB";

        return "Unknown";
    }

    /// <summary>
    /// Picks the disk whose Id is "C:" in any case, or else the first disk. For example, 476.94
    /// total and 120.5 free give "476.94 GB Total, 120.5 GB Free".
    /// </summary>
    private string DiskCSummary()
    {
        var c = _info?.Disks?.FirstOrDefault(d => string.Equals(d.Id, "C:", StringComparison.OrdinalIgnoreCase))
               ?? _info?.Disks?.FirstOrDefault();
        return c == null ? "Unknown" : $"{FormatDouble(c.TotalGB)} GB Total, {FormatDouble(c.FreeGB)} GB Free";
    }

    /// <summary>
    /// Joins the status, a bracketed description unless it is blank or "Unknown", and a key-suffix
    /// note: "Licensed", "Retail" and "ABCDE" give "Licensed (Retail) - Installed key suffix:
    /// ABCDE".
    /// </summary>
    private string ActivationLine()
    {
        var status = _info?.Activation ?? "Unknown";
        var detail = (!string.IsNullOrWhiteSpace(_info?.ActivationDescription) && _info?.ActivationDescription != "Unknown")
            ? $" ({_info!.ActivationDescription})"
            : string.Empty;
        var suffix = string.IsNullOrWhiteSpace(_info?.InstalledKeySuffix)
            ? string.Empty
            : $" - Installed key suffix: {_info!.InstalledKeySuffix}";
        return status + detail + suffix;
    }

    /// <summary>
    /// Treats blank text and four placeholder words, after trimming and in any case, as no value.
    /// `ShowHome` uses it to decide whether the OEM key card appears.
    /// </summary>
    private static bool IsUnavailableValue(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return true;

        var normalized = value.Trim();
        return normalized.Equals("Unavailable", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("Unknown", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("Not available", StringComparison.OrdinalIgnoreCase)
            || normalized.Equals("N/A", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Not the exact negation of `IsUnavailableValue`: here "Not available" counts as a real value
    /// and only three placeholder words are rejected.
    /// </summary>
    private static bool HasMetricValue(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return false;

        var normalized = value.Trim();
        return !normalized.Equals("N/A", StringComparison.OrdinalIgnoreCase)
            && !normalized.Equals("Unavailable", StringComparison.OrdinalIgnoreCase)
            && !normalized.Equals("Unknown", StringComparison.OrdinalIgnoreCase);
    }

    private void SetRepairStatus(string status)
        => _repairStatusText?.SetCurrentValue(TextBlock.TextProperty, T(status));

    /// <summary>
    /// Returns the trimmed value, or the fallback when the value is null or only whitespace.
    /// </summary>
    private static string ResolveConfigValue(string? value, string fallback)
    {
        var trimmed = value?.Trim();
        return string.IsNullOrWhiteSpace(trimmed) ? fallback : trimmed;
    }

    private static string NormalizeHttpUrl(string? value)
    {
        var raw = value?.Trim() ?? "";
        if (string.IsNullOrWhiteSpace(raw))
            return "";

        if (raw.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            raw.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
            raw.StartsWith("mailto:", StringComparison.OrdinalIgnoreCase))
            return raw;

        return "https://" + raw.TrimStart('/');
    }

    private void ShowHome()
    {
        var panel = new StackPanel { Margin = new Thickness(16) };
        panel.Children.Add(H2("Windows Product Information"));
        // Computed once before the cards are built; only Advanced mode uses it.
        var hasOemKey = !IsUnavailableValue(_info?.OemKey);

        if (!_isProMode)
        {
            panel.Children.Add(Card(Field("Product Name", _info?.ProductName)));
            panel.Children.Add(Card(SensitiveField("Installed Key", _info?.ProductKeyMasked, _info?.ProductKey)));
            panel.Children.Add(Card(Field("Product ID", _info?.ProductId)));
            // Build Version prefers `OsBuild` and falls back to `BuildLab` only when `OsBuild` is
            // null, not when it is blank.
            panel.Children.Add(Card(Field("Build Version", _info?.OsBuild ?? _info?.BuildLab)));
        }
        else
        {
            panel.Children.Add(Card(Field("Product Name", _info?.ProductName)));
            panel.Children.Add(Card(SensitiveField("Installed Key", _info?.ProductKeyMasked, _info?.ProductKey)));
            // The OEM card is left out entirely, not shown as "Unavailable", when the firmware key
            // is missing or a placeholder.
            if (hasOemKey)
                panel.Children.Add(Card(SensitiveField("OEM Key (BIOS)", _info?.OemKeyMasked, _info?.OemKey)));
            panel.Children.Add(Card(Field("Product ID", _info?.ProductId)));
            panel.Children.Add(Card(Field("Build Version", _info?.OsBuild ?? _info?.BuildLab)));
            panel.Children.Add(Card(Field("Activation", ActivationLine())));
            panel.Children.Add(Card(Field("Storage", _info?.StorageLine ?? "Unknown")));
        }

        SetPageContent(panel);
    }

    private void ShowWindowsInfo()
    {
        var panel = new StackPanel { Margin = new Thickness(16) };
        panel.Children.Add(H2("Windows Info"));

        // These six cards appear in both modes; Advanced mode adds five more below them.
        panel.Children.Add(Card(Field("Current User", _info?.UserName)));
        panel.Children.Add(Card(Field("Edition ID", _info?.EditionId)));
        panel.Children.Add(Card(Field("Install Date", _info?.InstallDate)));
        panel.Children.Add(Card(Field("License Channel", _info?.LicenseChannel)));
        panel.Children.Add(Card(Field("Windows Directory", _info?.WindowsDir)));
        panel.Children.Add(Card(Field("System Root", _info?.SystemRoot)));

        if (_isProMode)
        {
            panel.Children.Add(Card(Field("OS Architecture", _info?.OsArch)));
            panel.Children.Add(Card(Field("Computer Name", _info?.ComputerName)));
            panel.Children.Add(Card(Field("Device ID", _info?.DeviceGuid)));
            panel.Children.Add(Card(Field("Version", _info?.DisplayVersion)));
            panel.Children.Add(Card(Field("ProductKey Channel", _info?.ProductKeyChannel)));
        }

        SetPageContent(panel);
    }

    private void ShowSystemInfo()
    {
        var panel = new StackPanel { Margin = new Thickness(16) };
        panel.Children.Add(H2("System Info"));

        // Basic mode shows five summary cards and returns early, so no grids are built.
        if (!_isProMode)
        {
            panel.Children.Add(Card(Field("CPU", CpuSummary())));
            panel.Children.Add(Card(Field("Total RAM", RamSummary())));
            panel.Children.Add(Card(Field("Disk Space (C:)", DiskCSummary())));
            panel.Children.Add(Card(Field("Graphics Card", _info?.PrimaryGpu ?? "Unknown")));
            // A null percentage shows "Unknown"; any other value gets a percent sign appended.
            panel.Children.Add(Card(Field("Battery Percentage", _info?.BatteryPercentage is null ? "Unknown" : _info!.BatteryPercentage + "%")));
            SetPageContent(panel);
            return;
        }

        // Empty lists stand in when no facts exist yet, so the grids show no rows.
        var disks = _info?.Disks ?? new List<DiskInfo>();
        var gpus = _info?.Gpus ?? new List<GpuInfo>();

        // Read-only, with columns defined by hand. `MaxHeight` makes long disk or GPU lists scroll
        // inside the grid instead of stretching the page.
        var diskGrid = new DataGrid
        {
            ItemsSource = disks,
            AutoGenerateColumns = false,
            IsReadOnly = true,
            RowHeaderWidth = 0,
            MaxHeight = 300,
            MinColumnWidth = 80
        };
        diskGrid.Columns.Add(new DataGridTextColumn { Header = "Drive", Binding = new System.Windows.Data.Binding("Id"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        // "0.##" matches `FormatDouble` with two decimals, so sizes look the same in the grid and
        // in the summary.
        diskGrid.Columns.Add(new DataGridTextColumn { Header = "Total (GB)", Binding = new System.Windows.Data.Binding("TotalGB") { StringFormat = "0.##" }, Width = DataGridLength.Auto });
        diskGrid.Columns.Add(new DataGridTextColumn { Header = "Free (GB)", Binding = new System.Windows.Data.Binding("FreeGB") { StringFormat = "0.##" }, Width = DataGridLength.Auto });

        var gpuGrid = new DataGrid
        {
            ItemsSource = gpus,
            AutoGenerateColumns = false,
            IsReadOnly = true,
            RowHeaderWidth = 0,
            MaxHeight = 300,
            MinColumnWidth = 100
        };
        gpuGrid.Columns.Add(new DataGridTextColumn { Header = "Name", Binding = new System.Windows.Data.Binding("Name"), Width = new DataGridLength(1, DataGridLengthUnitType.Star) });
        gpuGrid.Columns.Add(new DataGridTextColumn { Header = "VRAM (MB)", Binding = new System.Windows.Data.Binding("VramMB"), Width = DataGridLength.Auto });
        gpuGrid.Columns.Add(new DataGridTextColumn { Header = "Driver", Binding = new System.Windows.Data.Binding("Driver"), Width = DataGridLength.Auto });

        panel.Children.Add(Card(Field("CPU", CpuSummary())));
        panel.Children.Add(Card(Field("Total RAM", RamSummary())));
        panel.Children.Add(Card(Field("Uptime", _info?.Uptime ?? "Unknown")));
        panel.Children.Add(Card(Field("Motherboard", _info?.Motherboard ?? "Unknown")));
        panel.Children.Add(Card(Field("Battery", $"{_info?.BatteryPercentage ?? "Unknown"}% - {_info?.BatteryState ?? "Unknown"}")));
        panel.Children.Add(Card(Field("IP Address", _info?.IpAddress ?? "Unknown")));
        panel.Children.Add(Card(SensitiveField("MAC Address", _info?.MacMasked, _info?.MacAddress)));
        panel.Children.Add(Card(Field("Last Windows Update", _info?.LastWindowsUpdate ?? "Unknown")));
        panel.Children.Add(Card(Field("GPU Driver", $"{_info?.GpuDriverVersion ?? "Unknown"} ({_info?.GpuDriverDate ?? "Unknown"})")));

        panel.Children.Add(SectionTitle("Graphics (all)"));
        panel.Children.Add(Card(gpuGrid));

        panel.Children.Add(SectionTitle("Disks"));
        panel.Children.Add(Card(diskGrid));

        SetPageContent(panel);
    }

    // ── Shell ─────────────────────────────────────────────────────────────

    private bool IsGerman => _language.StartsWith("Deutsch", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Translates only in German mode and only when the map has the exact English text; any other
    /// text is returned unchanged, so English is the fallback.
    /// </summary>
    private string T(string text) => IsGerman && GermanMap.TryGetValue(text, out var german) ? german : text;

    /// <summary>
    /// Looks the key up through the window's resources. If it is missing or not a brush, the
    /// fallback hex is used; every caller passes the dark-palette value.
    /// </summary>
    private Brush ThemeBrush(string key, string fallbackHex) =>
        TryFindResource(key) as Brush ?? new SolidColorBrush((Color)ColorConverter.ConvertFromString(fallbackHex));

    /// <summary>
    /// The shell follows the brushes through DynamicResource; pages read them when they are built,
    /// so callers show the page again afterwards.
    /// </summary>
    private void ApplyTheme()
    {
        // Stores new brush objects, so shell elements using DynamicResource update at once, while
        // page elements keep the brushes they got when built.
        foreach (var (key, dark, light) in ThemePalette)
            Resources[key] = new SolidColorBrush((Color)ColorConverter.ConvertFromString(_isDarkMode ? dark : light));
    }

    private void ApplyModeUX()
    {
        // Produces text such as "Mode: Advanced", with both parts translated.
        ModeButton.Content = $"{T("Mode")}: {T(_isProMode ? "Advanced" : "Basic")}";
        ModeButton.ToolTip = T("Click to switch between Basic and Advanced mode");
    }

    private void UpdateWindowTitle() =>
        Title = $"WinSight - {T(_isProMode ? "Advanced" : "Basic")}" + (_isAdmin ? " - Administrator" : "");

    /// <summary>
    /// Relabels the shell's fixed texts; the nav buttons keep their English label in Tag.
    /// </summary>
    private void ApplyLanguage()
    {
        TaglineText.Text = T("Reveal your system's secrets");
        // Each nav button's `Tag` must be a string; it is the translation key and also the page
        // name that `Nav_Click` stores.
        foreach (var button in NavPanel.Children.OfType<Button>())
            button.Content = T((string)button.Tag);
        AdminButton.Content = _isAdmin ? T("Administrator mode") : T("Restart as Admin");
        // The sidebar and mode buttons carry translated text too, so they are relabelled here.
        UpdateSidebar();
        ApplyModeUX();
    }

    private void UpdateSidebar()
    {
        Sidebar.Visibility = _isSidebarVisible ? Visibility.Visible : Visibility.Collapsed;
        MenuButton.Content = T(_isSidebarVisible ? "Hide menu" : "Show menu");
        MenuButton.ToolTip = T(_isSidebarVisible ? "Collapse navigation" : "Expand navigation");
    }

    private void RefreshCurrentPage()
    {
        // Maps the English page name to its builder; an unknown name shows Home.
        Action show = _currentPage switch
        {
            "Windows Info" => ShowWindowsInfo,
            "System Info" => ShowSystemInfo,
            "Repair / Checks" => ShowRepair,
            "Save" => ShowSave,
            "Settings" => ShowSettings,
            _ => ShowHome
        };
        show();
    }

    private void RestartElevatedFromHeader()
    {
        // When already elevated, the user only gets a notice and nothing restarts.
        if (_isAdmin)
        {
            MessageBox.Show(T("WinSight is already running as Administrator."), "WinSight", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        PromptAdminRelaunch("advanced checks");
    }

    private void Nav_Click(object sender, RoutedEventArgs e)
    {
        // The `Tag` stays English whatever the language, so page matching works in German too.
        _currentPage = (string)((Button)sender).Tag;
        RefreshCurrentPage();
    }

    private void AdminButton_Click(object sender, RoutedEventArgs e) => RestartElevatedFromHeader();

    private void MenuButton_Click(object sender, RoutedEventArgs e)
    {
        // The new sidebar state is saved at once, so it survives a restart.
        _isSidebarVisible = !_isSidebarVisible;
        UpdateSidebar();
        SaveUiPreferences();
    }

    private void ModeButton_Click(object sender, RoutedEventArgs e)
    {
        // Order matters: labels and title change first, the preference is saved, then the page is
        // rebuilt with the new mode's cards.
        _isProMode = !_isProMode;
        ApplyModeUX();
        UpdateWindowTitle();
        SaveUiPreferences();
        RefreshCurrentPage();
    }

    /// <summary>
    /// A missing or broken file keeps the defaults, and so does each field it leaves null.
    /// </summary>
    private void LoadUiPreferences()
    {
        try
        {
            // A missing file makes `ReadAllText` throw, and the empty catch below swallows that
            // along with bad JSON.
            var prefs = JsonSerializer.Deserialize<UiPreferences>(File.ReadAllText(UiPreferencesPath));
            if (prefs is null)
                return;
            // Each `??` keeps the field's current default when the file leaves that preference
            // null or out.
            _dryRunMode = prefs.DryRunMode ?? _dryRunMode;
            _confirmRiskyActions = prefs.ConfirmRiskyActions ?? _confirmRiskyActions;
            _showAdminChecks = prefs.ShowAdminChecks ?? _showAdminChecks;
            _showRiskyActions = prefs.ShowRiskyActions ?? _showRiskyActions;
            _isProMode = prefs.IsProMode ?? _isProMode;
            _isDarkMode = prefs.IsDarkMode ?? _isDarkMode;
            _language = prefs.Language ?? _language;
            _lastExportDirectory = prefs.LastExportDirectory ?? _lastExportDirectory;
            _isSidebarVisible = prefs.IsSidebarVisible ?? _isSidebarVisible;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Writes every preference each time, so any one change saves the whole set.
    /// </summary>
    private void SaveUiPreferences()
    {
        try
        {
            // `CreateDirectory` does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(UiPreferencesPath)!);
            File.WriteAllText(UiPreferencesPath, JsonSerializer.Serialize(new UiPreferences
            {
                DryRunMode = _dryRunMode,
                ConfirmRiskyActions = _confirmRiskyActions,
                ShowAdminChecks = _showAdminChecks,
                ShowRiskyActions = _showRiskyActions,
                IsProMode = _isProMode,
                IsDarkMode = _isDarkMode,
                Language = _language,
                LastExportDirectory = _lastExportDirectory,
                IsSidebarVisible = _isSidebarVisible
            }, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch
        {
            // Preferences that cannot be written are only lost; the app goes on.
        }
    }

    // ── Page builders ─────────────────────────────────────────────────────

    private TextBlock H2(string text) => new()
    {
        Text = T(text),
        FontSize = 22,
        FontWeight = FontWeights.Bold,
        Foreground = ThemeBrush("PrimaryTextBrush", "#E7ECF7"),
        Margin = new Thickness(0, 0, 0, 12)
    };

    /// <summary>
    /// Smaller heading used for sections inside a page, such as the grids on the Advanced System
    /// Info page.
    /// </summary>
    private TextBlock SectionTitle(string text) => new()
    {
        Text = T(text),
        FontSize = 15,
        FontWeight = FontWeights.SemiBold,
        Foreground = ThemeBrush("PrimaryTextBrush", "#E7ECF7"),
        Margin = new Thickness(0, 10, 0, 6)
    };

    private TextBlock SettingsLabel(string text) => new()
    {
        Text = T(text),
        VerticalAlignment = VerticalAlignment.Center,
        Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA")
    };

    /// <summary>
    /// Wraps content in a rounded panel with the card brushes and 10 units of space below; every
    /// page stacks its fields this way.
    /// </summary>
    private Border Card(UIElement content) => new()
    {
        Child = content,
        Background = ThemeBrush("CardBackgroundBrush", "#0d1322"),
        BorderBrush = ThemeBrush("CardBorderBrush", "#1e2840"),
        BorderThickness = new Thickness(1),
        CornerRadius = new CornerRadius(12),
        Padding = new Thickness(14),
        Margin = new Thickness(0, 0, 0, 10)
    };

    private void SetPageContent(UIElement content)
    {
        PageHost.Content = content;
        // Each new page starts scrolled to the top, not at the previous page's position.
        PageHost.ScrollToTop();
    }

    private void ApplyPrimaryButtonStyle(Button button)
    {
        button.Background = ThemeBrush("ButtonBgBrush", "#2B62FF");
        // White text is fixed in both themes because the button colour does not change between
        // them.
        button.Foreground = Brushes.White;
        button.BorderThickness = new Thickness(0);
        button.Padding = new Thickness(14, 7, 14, 7);
        button.Cursor = System.Windows.Input.Cursors.Hand;
    }

    private Button CreateMiniButton(string text) => new()
    {
        Content = T(text),
        FontSize = 11,
        Padding = new Thickness(8, 2, 8, 2),
        Margin = new Thickness(4, 0, 0, 0),
        VerticalAlignment = VerticalAlignment.Center
    };

    /// <summary>
    /// Takes a delegate instead of a string, so the value is read when the button is clicked, not
    /// when it is built.
    /// </summary>
    private Button CreateCopyButton(Func<string> value, string tooltip)
    {
        var button = CreateMiniButton("Copy");
        button.ToolTip = T(tooltip);
        button.Click += (_, _) => CopyToClipboard(value(), "Copied to clipboard.");
        return button;
    }

    private System.Windows.Shapes.Path CreateVectorIcon(string key, double size, Brush brush) => new()
    {
        Data = (Geometry)FindResource(key),
        Fill = brush,
        Width = size,
        Height = size,
        Stretch = Stretch.Uniform
    };

    /// <summary>
    /// A value holding a comma, a quote or a line break is quoted, with its quotes doubled.
    /// </summary>
    private static string CsvEsc(string value) =>
        value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? QuoteArgument(value) : value;

    /// <summary>
    /// Creates a throwaway context pointing back at this window and returns the line its
    /// `DetailLine` builds.
    /// </summary>
    private TextBlock MakeDetailSection(string heading, string body) =>
        new AboutPopupContext { owner = this }.DetailLine(heading, body);

    private ComboBox CreateSettingsCombo() => new SettingsPageContext { owner = this }.CreateSettingsCombo();

    private sealed partial class SettingsPageContext
    {
        /// <summary>
        /// Initialised with `null!`, so it must be set when the context is created, as the helpers
        /// above do with an object initialiser.
        /// </summary>
        internal MainWindow owner = null!;
        internal ComboBox themeCombo = null!;
        internal ComboBox modeCombo = null!;
        internal ComboBox langCombo = null!;
        internal string darkText = "";
        internal string advText = "";
        internal string supportEmail = "";
        internal string discordUrl = "";
    }
}
