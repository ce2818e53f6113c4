/*
 * Builds the repair and check command cards, runs their commands and streams the output into the
 * console box, reads disk health through PowerShell with a fallback query, and drives the Save
 * page where each export format is written to a user-chosen file. Shared fields link the parts:
 * `_isAdmin`, `_showAdminChecks` and `_showRiskyActions` decide which command cards appear and how
 * they act, `_console` receives process output, `_info` feeds every export, and
 * `_lastExportDirectory` carries the last save folder between dialogs. Each export first asks for
 * consent when sensitive data is requested, then asks for a path, and only then builds and writes
 * the content.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Documents;
using System.Security.Principal;
using WinSightCs.Models;
using WinSightCs.Services;
using WinSightCs.Helpers;
using WinSightCs.Views;
using System.Collections.Generic;
using System.Linq;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using ClosedXML.Excel;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Management;
using System.Windows.Shell;
using Microsoft.Win32;

namespace WinSightCs;

public partial class MainWindow : Window
{
    /// <summary>
    /// Builds one command card and adds it to `parent`. The help info is computed before any UI is
    /// created, so the filter flags can drop the whole card early and nothing is added for hidden
    /// actions.
    /// </summary>
    void AddCmdActionItem(Panel parent, string title, string tip, string cmd, string args = "")
    {
        var help = BuildHelpInfo(title, tip, cmd, args);
        // Admin-only actions are left out entirely while the admin-checks setting is off, whether
        // or not the process is elevated.
        if (!_showAdminChecks && help.NeedsAdmin) return;
        if (!_showRiskyActions && help.IsRisky) return;

        var card = new Border
        {
            Margin = new Thickness(0, 0, 10, 10),
            Padding = new Thickness(10),
            CornerRadius = new CornerRadius(10),
            BorderBrush = ThemeBrush("CardBorderBrush", "#1e2840"),
            BorderThickness = new Thickness(1),
            Background = ThemeBrush("InputBackgroundBrush", "#0d1322")
        };

        // The star column lets the run button stretch, and the Auto column keeps the info button
        // at its natural width on the right.
        var outer = new Grid();
        outer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        outer.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var content = new StackPanel { Orientation = Orientation.Horizontal };
        content.Children.Add(CreateVectorIcon("play_arrow_24", 12, Brushes.White));
        content.Children.Add(new TextBlock
        {
            Text = $"  {T(title)}",
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = Brushes.White,
            FontWeight = FontWeights.SemiBold
        });

        // These pills go in a separate row under the button, and that row is added only if at
        // least one flag produced a pill.
        var metaStack = new WrapPanel { HorizontalAlignment = HorizontalAlignment.Right, Orientation = Orientation.Horizontal };
        if (help.NeedsAdmin) metaStack.Children.Add(CreateTinyMetaPill("Admin required"));
        if (help.MayNeedReboot) metaStack.Children.Add(CreateTinyMetaPill("Reboot possible"));
        if (help.IsRisky) metaStack.Children.Add(CreateTinyMetaPill("Confirm first"));

        var btn = new Button
        {
            HorizontalAlignment = HorizontalAlignment.Stretch,
            HorizontalContentAlignment = HorizontalAlignment.Left,
            Margin = new Thickness(0),
            Padding = new Thickness(10, 8, 10, 8),
            MinWidth = 0,
            MinHeight = 38,
            ToolTip = T(tip),
            Content = content
        };
        // The value is computed once, when the card is built, and captured by the click handler.
        // If the elevation state changes, the card must be rebuilt before it reflects the new
        // state.
        var needsAdminMuted = help.NeedsAdmin && !_isAdmin;
        if (needsAdminMuted)
        {
            // The button and the card are dimmed separately, so the card's opacity and the
            // button's opacity multiply. Together they make the muted action look clearly
            // disabled, yet it can still be clicked.
            btn.Opacity = 0.68;
            btn.ToolTip = IsGerman
                ? $"{T(tip)}\n\nAdministratorrechte erforderlich. Klicke, um WinSight als Administrator neu zu starten."
                : $"{tip}\n\nRequires Administrator rights. Click to restart WinSight as Administrator.";
            card.Opacity = 0.78;
        }
        // In muted mode a click offers an elevated relaunch and never runs the command. Otherwise
        // the command goes through the safety wrapper, which receives the same help info that was
        // used for filtering.
        btn.Click += async (_, _) =>
        {
            if (needsAdminMuted)
            {
                PromptAdminRelaunch(title);
                return;
            }
            await RunCommandWithSafetyAsync(help, cmd, args);
        };

        var infoBtn = CreateInfoIconButton(help);
        Grid.SetColumn(btn, 0);
        Grid.SetColumn(infoBtn, 1);
        outer.Children.Add(btn);
        outer.Children.Add(infoBtn);

        var wrapper = new StackPanel();
        wrapper.Children.Add(outer);
        if (metaStack.Children.Count > 0)
        {
            metaStack.Margin = new Thickness(0, 8, 0, 0);
            wrapper.Children.Add(metaStack);
        }
        card.Child = wrapper;

        parent.Children.Add(card);
    }

    /// <summary>
    /// Echoes the command line, then streams each output line from `ProcessRunner` into the console
    /// as it arrives. It does nothing when no console box exists.
    /// </summary>
    async Task RunCmd(string file, string args)
    {
        if (_console == null) return;

        _console.AppendText($"> {file} {args}\r\n");
        _console.ScrollToEnd();

        try
        {
            await ProcessRunner.RunToCallback(s =>
            {
                _console.AppendText(s + "\r\n");
                _console.ScrollToEnd();
            }, file, args);
        }
        catch (Exception ex)
        {
            _console.AppendText($"ERROR: {ex.Message}\r\n");
        }

        // The trailing blank line separates this command's output from the next command's output
        // in the shared console.
        _console.AppendText("\r\n");
        _console.ScrollToEnd();
    }

    protected override void OnClosed(EventArgs e)
    {
        // Preferences are saved before the base close logic runs, so the current UI state is
        // written at shutdown.
        SaveUiPreferences();
        base.OnClosed(e);
    }

    /// <summary>
    /// Reports whether the current Windows token has the built-in Administrators role. Any
    /// exception during the lookup yields false, so the UI then behaves as in standard-user mode.
    /// </summary>
    static bool IsAdministrator()
    {
        try
        {
            using var id = WindowsIdentity.GetCurrent();
            var principal = new WindowsPrincipal(id);
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Fills the disk grid from a SMART reliability query. If no disk reports a usable wear or life
    /// value, it replaces that result with a model-and-status list from `Win32_DiskDrive`. It
    /// returns at once when the grid has not been created.
    /// </summary>
    async Task RefreshDiskLifeAsync(bool userTriggered = false)
    {
        if (_diskLifeGrid == null) return;

        try
        {
            SetRepairStatus("Status: Refreshing SMART / disk life data...");
            if (userTriggered) AppendConsoleLine("[SMART] Refresh started");
            AppendConsoleLine("[SMART] Primary method: Get-PhysicalDisk + Get-StorageReliabilityCounter");

            // The script's own try/catch prints `'[]'` on failure, so errors become an empty JSON
            // array instead of error text. `ConvertTo-Json` emits a bare object when there is a
            // single disk, which is why both parsers accept an object root as well as an array
            // root.
            var psCmd = "try { $d = Get-PhysicalDisk | Get-StorageReliabilityCounter | Select FriendlyName,PowerOnHours,Wear,PercentLifeRemaining,NVMePercentUsed; if ($d) { $d | ConvertTo-Json -Compress } else { '[]' } } catch { '[]' }";
            // The script uses only single quotes, so it can be wrapped in double quotes for
            // `-Command` without any escaping.
            var args = $"-NoProfile -Command \"{psCmd}\"";
            var (_, outTxt) = await ProcessRunner.RunCaptureAsync("powershell", args);

            // Null or blank output is turned into `"[]"`, so the parser always receives valid JSON
            // and produces an empty list.
            outTxt = (outTxt ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(outTxt))
            {
                outTxt = "[]";
            }

            var rows = ParseDiskLifeRows(outTxt);
            // The primary result is kept only if at least one row has a Used or Life value that
            // `HasMetricValue` accepts. A list of disks that all show "N/A" therefore still falls
            // through to the fallback query.
            var hasUsableMetrics = rows.Any(r => HasMetricValue(r.Used) || HasMetricValue(r.Life));
            if (rows.Count > 0 && hasUsableMetrics)
            {
                _diskLifeGrid.ItemsSource = rows;
                SetRepairStatus(_isAdmin
                    ? "Status: SMART / life data updated (Administrator mode)"
                    : "Status: SMART / life data updated (Standard user mode)");
                AppendConsoleLine($"[SMART] Primary method returned {rows.Count} disk entries.");
                AppendConsoleLine(string.Empty);
                return;
            }

            AppendConsoleLine("[SMART] Primary method returned no usable life metrics. Trying fallback...");
            SetRepairStatus("Status: SMART metrics unavailable, loading fallback disk status...");

            var fallbackPsCmd = "try { $d = Get-CimInstance Win32_DiskDrive | Select-Object Model,Status; if ($d) { $d | ConvertTo-Json -Compress } else { '[]' } } catch { '[]' }";
            var fallbackArgs = $"-NoProfile -Command \"{fallbackPsCmd}\"";
            var (_, fallbackOut) = await ProcessRunner.RunCaptureAsync("powershell", fallbackArgs);

            fallbackOut = (fallbackOut ?? string.Empty).Trim();
            if (string.IsNullOrWhiteSpace(fallbackOut))
            {
                fallbackOut = "[]";
            }

            var fallbackRows = ParseDiskFallbackRows(fallbackOut);
            // The fallback rows are assigned even when the list is empty, so the grid is cleared
            // rather than left showing older data.
            _diskLifeGrid.ItemsSource = fallbackRows;

            if (fallbackRows.Count > 0)
            {
                SetRepairStatus("Status: Fallback disk status loaded (controller does not expose SMART life %)");
                AppendConsoleLine($"[SMART] Fallback loaded {fallbackRows.Count} disk entries (status only).");
            }
            else
            {
                SetRepairStatus("Status: Disk life data not available on this machine");
                AppendConsoleLine("[SMART] No disk health data available from primary or fallback method.");
            }
            AppendConsoleLine(string.Empty);
        }
        catch (Exception ex)
        {
            SetRepairStatus("Status: Disk life refresh failed");
            AppendConsoleLine($"[SMART] Refresh failed: {ex.Message}");
            AppendConsoleLine(string.Empty);
        }
    }

    /// <summary>
    /// Accepts either a single JSON object or an array of objects. Malformed JSON, or a root that
    /// is a scalar, gives an empty list because the parse exception is swallowed.
    /// </summary>
    List<DiskLifeRow> ParseDiskFallbackRows(string json)
    {
        var rows = new List<DiskLifeRow>();
        try
        {
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind == JsonValueKind.Object)
            {
                rows.Add(ParseSingleDiskFallback(doc.RootElement));
            }
            else if (doc.RootElement.ValueKind == JsonValueKind.Array)
            {
                foreach (var el in doc.RootElement.EnumerateArray())
                {
                    rows.Add(ParseSingleDiskFallback(el));
                }
            }
        }
        catch
        {
        }

        return rows;
    }

    /// <summary>
    /// Fallback rows never have a Used value. Status "OK" becomes "OK (fallback)", any other
    /// non-blank status is kept trimmed, and a blank status becomes "N/A". A blank model becomes
    /// "Disk".
    /// </summary>
    static DiskLifeRow ParseSingleDiskFallback(JsonElement el)
    {
        var model = TryGetString(el, "Model");
        var status = TryGetString(el, "Status");

        var lifeLabel = string.IsNullOrWhiteSpace(status) ? "N/A" : status.Trim();
        if (lifeLabel.Equals("OK", StringComparison.OrdinalIgnoreCase))
        {
            lifeLabel = "OK (fallback)";
        }

        return new DiskLifeRow
        {
            Disk = string.IsNullOrWhiteSpace(model) ? "Disk" : model,
            Used = "N/A",
            Life = lifeLabel
        };
    }

    List<DiskLifeRow> ParseDiskLifeRows(string json)
    {
        var rows = new List<DiskLifeRow>();
        try
        {
            using var doc = JsonDocument.Parse(json);
            if (doc.RootElement.ValueKind == JsonValueKind.Object)
            {
                // single object case
                rows.Add(ParseSingleDiskLife(doc.RootElement));
            }
            else if (doc.RootElement.ValueKind == JsonValueKind.Array)
            {
                foreach (var el in doc.RootElement.EnumerateArray())
                {
                    rows.Add(ParseSingleDiskLife(el));
                }
            }
        }
        catch
        {
            // ignore parse errors, return empty
        }
        return rows;
    }

    /// <summary>
    /// Used prefers `NVMePercentUsed` and falls back to `Wear` only when the NVMe value is blank or
    /// null. For example, NVMe 3 with Wear 0 gives "3%", while NVMe null with Wear 5 gives "5%".
    /// </summary>
    static DiskLifeRow ParseSingleDiskLife(JsonElement el)
    {
        var friendlyName = TryGetString(el, "FriendlyName");
        var nvmeUsed = TryGetString(el, "NVMePercentUsed");
        var wear = TryGetString(el, "Wear");
        var usedVal = !string.IsNullOrWhiteSpace(nvmeUsed) ? nvmeUsed : wear;
        var lifeVal = TryGetString(el, "PercentLifeRemaining");

        return new DiskLifeRow
        {
            Disk = string.IsNullOrWhiteSpace(friendlyName) ? "Disk" : friendlyName,
            Used = FormatPercent(usedVal),
            Life = FormatPercent(lifeVal)
        };
    }

    /// <summary>
    /// A missing property or a JSON null both give an empty string, which callers treat as "no
    /// value". Numbers keep their JSON text, so `12.50` arrives as "12.50" before `FormatPercent`
    /// parses it.
    /// </summary>
    static string TryGetString(JsonElement el, string prop)
    {
        if (!el.TryGetProperty(prop, out var v)) return string.Empty;
        return v.ValueKind switch
        {
            JsonValueKind.String => v.GetString() ?? string.Empty,
            JsonValueKind.Number => v.ToString(),
            JsonValueKind.Null => string.Empty,
            _ => v.ToString()
        };
    }

    static string FormatPercent(string input)
    {
        // Blank input shows as "N/A", the same placeholder used for missing disk names and
        // metrics.
        if (string.IsNullOrWhiteSpace(input)) return "N/A";
        // The JSON number text is parsed with the invariant culture, so "12.5" stays 12.5 under a
        // comma-decimal locale. Example: "97" gives "97%", "12.34" gives "12.3%".
        if (double.TryParse(input, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var d))
            return $"{d:0.#}%";
        // Text that is not a number, such as a status word, is shown unchanged and gets no percent
        // sign.
        return input;
    }

    /// <summary>
    /// Builds the Save page. Every card's action reads the checkbox when it is clicked, not when
    /// the page is built, and combines it with `_isProMode`. As a result, the hidden checkbox in
    /// Basic mode can never request a sensitive export.
    /// </summary>
    void ShowSave()
    {
        var root = new StackPanel { Margin = new Thickness(16) };
        root.Children.Add(H2("Save to File"));
        root.Children.Add(new TextBlock { Text = T("Choose where to save each export file."), Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA"), Margin = new Thickness(0, 0, 0, 8) });

        var includeSensitive = new CheckBox
        {
            Content = T("Include full keys & MAC (sensitive)"),
            IsChecked = false,
            Visibility = _isProMode ? Visibility.Visible : Visibility.Collapsed,
            Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA")
        };
        root.Children.Add(includeSensitive);

        var grid = new UniformGrid { Columns = 2, Margin = new Thickness(0, 10, 0, 0) };
        grid.Children.Add(CreateSaveFormatCard("TXT", "Readable plain text summary.", "Winsight-Info.txt", () => SaveTxt(_isProMode && includeSensitive.IsChecked == true)));
        grid.Children.Add(CreateSaveFormatCard("JSON", "Structured data for scripts and tools.", "Winsight-Info.json", () => SaveJson(_isProMode && includeSensitive.IsChecked == true)));
        grid.Children.Add(CreateSaveFormatCard("Markdown", "Nicely formatted report for docs/Wiki.", "Winsight-Info.md", () => SaveMarkdown(_isProMode && includeSensitive.IsChecked == true)));
        grid.Children.Add(CreateSaveFormatCard("CSV", "Excel-friendly key/value export.", "Winsight-Info.csv", () => SaveCsv(_isProMode && includeSensitive.IsChecked == true)));
        grid.Children.Add(CreateSaveFormatCard("HTML", "Simple shareable report page.", "Winsight-Info.html", () => SaveHtml(_isProMode && includeSensitive.IsChecked == true)));
        grid.Children.Add(CreateSaveFormatCard("PDF", "Formatted report (clean layout, ready to share/print).", "Winsight-Info.pdf", () => SavePdf(_isProMode && includeSensitive.IsChecked == true)));
        grid.Children.Add(CreateSaveFormatCard("XLSX", "Real Excel workbook with sortable fields + metadata.", "Winsight-Info.xlsx", () => SaveXlsx(_isProMode && includeSensitive.IsChecked == true)));
        grid.Children.Add(CreateSaveFormatCard("Support Bundle (.zip)", "One click: TXT + JSON + PDF.", "Winsight-SupportBundle.zip", () => SaveSupportBundle(_isProMode && includeSensitive.IsChecked == true)));
        // The console log export takes no sensitivity flag. It writes whatever the console
        // currently holds.
        grid.Children.Add(CreateSaveFormatCard("Console Log (TXT)", "Save the current Repair/Checks console output.", "Winsight-Console.txt", () => SaveConsoleLog()));
        root.Children.Add(grid);

        if (!_isProMode)
        {
            root.Children.Add(new TextBlock
            {
                Text = T("Tip: Enable Advanced Mode to include full keys/MAC in export."),
                Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA"),
                Margin = new Thickness(0, 10, 0, 0)
            });
        }

        SetPageContent(root);
    }

        /// <summary>
        /// The `fileName` argument is only shown on the card. The name actually suggested in the
        /// dialog is set inside each Save method.
        /// </summary>
        Border CreateSaveFormatCard(string format, string description, string fileName, Action onSave)
    {
        var panel = new StackPanel();
        panel.Children.Add(new TextBlock { Text = format, FontWeight = FontWeights.Bold, FontSize = 16, Foreground = ThemeBrush("PrimaryTextBrush", "#E7ECF7") });
        panel.Children.Add(new TextBlock { Text = description, Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA"), Margin = new Thickness(0, 4, 0, 6), TextWrapping = TextWrapping.Wrap });
        panel.Children.Add(new TextBlock { Text = fileName, FontFamily = new FontFamily("Consolas"), Foreground = ThemeBrush("SecondaryTextBrush", "#94A3B8"), Margin = new Thickness(0, 0, 0, 10), FontSize = 12 });

        var btn = new Button { Content = $"Save as {format}", HorizontalAlignment = HorizontalAlignment.Left };
        ApplyPrimaryButtonStyle(btn);
        btn.Margin = new Thickness(0, 6, 0, 0);
        btn.Click += (_, _) => onSave();
        panel.Children.Add(btn);

        return Card(panel);
    }

    /// <summary>
    /// Shows a save dialog and returns the chosen path, or null when the user cancels. The first
    /// dialog opens in the last export folder if it still exists, and otherwise in Documents.
    /// </summary>
    string PickSavePath(string suggestedFileName, string filter)
    {
        var initialDir = !string.IsNullOrWhiteSpace(_lastExportDirectory) && Directory.Exists(_lastExportDirectory)
            ? _lastExportDirectory
            : Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        var dialog = new SaveFileDialog
        {
            Title = "Save WinSight file",
            FileName = suggestedFileName,
            Filter = filter,
            AddExtension = true,
            OverwritePrompt = true,
            CheckPathExists = true
        };

        // `GetFolderPath` can return an empty string, so the Documents fallback is checked again
        // before it is used as the initial directory.
        if (!string.IsNullOrWhiteSpace(initialDir) && Directory.Exists(initialDir))
        {
            dialog.InitialDirectory = initialDir;
        }

        var ok = dialog.ShowDialog(this) == true;
        if (!ok) return null;

        // The chosen folder is remembered and saved to preferences right away, so the next dialog
        // opens there even before the window closes.
        var dir = System.IO.Path.GetDirectoryName(dialog.FileName);
        if (!string.IsNullOrWhiteSpace(dir) && Directory.Exists(dir))
        {
            _lastExportDirectory = dir;
            SaveUiPreferences();
        }

        return dialog.FileName;
    }

    /// <summary>
    /// Metadata rows shared by the export formats. The timestamp is local time with no zone suffix,
    /// and the Mode value follows the current Advanced/Basic setting rather than the export flag.
    /// </summary>
    List<(string Key, string Value)> BuildExportFootnotes(bool includeSensitive)
    {
        return new List<(string Key, string Value)>
        {
            ("Generated", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")),
            ("Mode", _isProMode ? "Advanced" : "Basic"),
            ("App Version", AppVersionLabel()),
            ("Sensitive Data Included", includeSensitive ? "Yes" : "No")
        };
    }

    /// <summary>
    /// Each getter returns the full value only for sensitive exports and the masked value
    /// otherwise. It returns "Unavailable" when `_info` is not loaded or the chosen field is null.
    /// </summary>
    string GetInstalledKeyForExport(bool includeSensitive) => includeSensitive ? (_info?.ProductKey ?? "Unavailable") : (_info?.ProductKeyMasked ?? "Unavailable");
    string GetOemKeyForExport(bool includeSensitive) => includeSensitive ? (_info?.OemKey ?? "Unavailable") : (_info?.OemKeyMasked ?? "Unavailable");
    string GetMacForExport(bool includeSensitive) => includeSensitive ? (_info?.MacAddress ?? "Unavailable") : (_info?.MacMasked ?? "Unavailable");

    /// <summary>
    /// Asks only when sensitive data is requested. Declining returns false, and the caller then
    /// stops before any file dialog opens.
    /// </summary>
    bool ConfirmSensitiveExportIfNeeded(bool includeSensitive)
    {
        if (!includeSensitive) return true;
        var confirm = MessageBox.Show("This export will contain full key + MAC (sensitive). Continue?", "Sensitive export", MessageBoxButton.YesNo, MessageBoxImage.Warning);
        return confirm == MessageBoxResult.Yes;
    }

    void SaveTxt(bool includeSensitive)
    {
        try
        {
            // Consent is checked before the path prompt, so declining never leaves the user with a
            // chosen but unwritten file.
            if (!ConfirmSensitiveExportIfNeeded(includeSensitive)) return;

            var path = PickSavePath("Winsight-Info.txt", "Text file (*.txt)|*.txt|All files (*.*)|*.*");
            if (string.IsNullOrWhiteSpace(path)) return;

            var sb = BuildKeyValueLines(includeSensitive);
            // `Encoding.UTF8` writes a byte-order mark at the start of the file, followed by the
            // key/value lines built for the chosen sensitivity.
            File.WriteAllText(path, sb.ToString(), Encoding.UTF8);
            MessageBox.Show("Saved to: " + path);
        }
        catch (Exception ex) { MessageBox.Show(ex.Message, "Save TXT failed"); }
    }

    /// <summary>
    /// Anonymous object whose property names become the JSON keys, grouped into Windows, System,
    /// Hardware and `_meta`. Only the product key, the OEM key and the MAC switch between their
    /// full and masked forms; every other field is always included as is.
    /// </summary>
    object BuildJsonExportObject(bool includeSensitive)
    {
        return new
        {
            Windows = new
            {
                ProductName = _info?.ProductName,
                ProductId = _info?.ProductId,
                ProductKey = includeSensitive ? _info?.ProductKey : _info?.ProductKeyMasked,
                OemKey = includeSensitive ? _info?.OemKey : _info?.OemKeyMasked,
                InstalledKeySuffix = _info?.InstalledKeySuffix,
                OsBuild = _info?.OsBuild,
                Activation = _info?.Activation,
                ActivationDescription = _info?.ActivationDescription
            },
            System = new
            {
                UserName = _info?.UserName,
                ComputerName = _info?.ComputerName,
                EditionId = _info?.EditionId,
                InstallDate = _info?.InstallDate,
                LicenseChannel = _info?.LicenseChannel,
                ProductKeyChannel = _info?.ProductKeyChannel,
                WindowsDirectory = _info?.WindowsDir,
                SystemRoot = _info?.SystemRoot,
                OsArchitecture = _info?.OsArch,
                DeviceGuid = _info?.DeviceGuid,
                DisplayVersion = _info?.DisplayVersion
            },
            Hardware = new
            {
                Cpu = CpuSummary(),
                Ram = RamSummary(),
                Uptime = _info?.Uptime,
                PrimaryGpu = _info?.PrimaryGpu,
                GpuDriver = $"{_info?.GpuDriverVersion} ({_info?.GpuDriverDate})",
                Disks = _info?.Disks,
                Gpus = _info?.Gpus,
                Motherboard = _info?.Motherboard,
                Battery = new
                {
                    Percentage = _info?.BatteryPercentage,
                    State = _info?.BatteryState
                },
                IpAddress = _info?.IpAddress,
                MacAddress = includeSensitive ? _info?.MacAddress : _info?.MacMasked,
                LastWindowsUpdate = _info?.LastWindowsUpdate,
                Storage = _info?.StorageLine
            },
            _meta = new
            {
                GeneratedAt = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
                Mode = _isProMode ? "Advanced" : "Basic",
                App = AppVersionLabel(),
                IncludesSensitive = includeSensitive
            }
        };
    }

    void SaveJson(bool includeSensitive)
    {
        try
        {
            if (!ConfirmSensitiveExportIfNeeded(includeSensitive)) return;

            var path = PickSavePath("Winsight-Info.json", "JSON file (*.json)|*.json|All files (*.*)|*.*");
            if (string.IsNullOrWhiteSpace(path)) return;

            var obj = BuildJsonExportObject(includeSensitive);
            // The default serializer options keep null members, so unknown fields appear as JSON
            // null rather than being omitted. The only change from the defaults is indented
            // output.
            var json = JsonSerializer.Serialize(obj, new JsonSerializerOptions { WriteIndented = true });
            File.WriteAllText(path, json, Encoding.UTF8);
            MessageBox.Show("Saved to: " + path);
        }
        catch (Exception ex) { MessageBox.Show(ex.Message, "Save JSON failed"); }
    }

    /// <summary>
    /// Makes a value safe for a single Markdown list line. Blank input becomes "Unknown", line
    /// breaks become spaces, and pipes and backticks are escaped. For example, "a|b" becomes
    /// "a\|b".
    /// </summary>
    static string MarkdownInline(string input)
    {
        if (string.IsNullOrWhiteSpace(input)) return "Unknown";
        return input
            .Trim()
            .Replace("\r", " ")
            .Replace("\n", " ")
            .Replace("|", "\\|")
            .Replace("`", "\\`");
    }

    /// <summary>
    /// Uses a case-insensitive substring test, so any key containing these letters is formatted as
    /// code. "Product ID" matches, and so does "Description", through the "ip" inside it.
    /// </summary>
    static bool MarkdownCodeValue(string key)
    {
        return key.Contains("Key", StringComparison.OrdinalIgnoreCase)
            || key.Contains("ID", StringComparison.OrdinalIgnoreCase)
            || key.Contains("IP", StringComparison.OrdinalIgnoreCase)
            || key.Contains("MAC", StringComparison.OrdinalIgnoreCase)
            || key.Contains("Version", StringComparison.OrdinalIgnoreCase)
            || key.Contains("Directory", StringComparison.OrdinalIgnoreCase)
            || key.Contains("Root", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The rows are copied into a list once, so a lazy sequence is enumerated only a single time. A
    /// section with no rows writes nothing, not even its heading.
    /// </summary>
    static void AppendMarkdownSection(StringBuilder sb, string title, IEnumerable<(string Key, string Value)> rows)
    {
        var list = rows.ToList();
        if (list.Count == 0) return;

        sb.AppendLine($"## {title}");
        sb.AppendLine();
        foreach (var row in list)
        {
            var key = row.Key;
            var val = MarkdownInline(row.Value);
            // Code-formatted values are wrapped in backticks. `MarkdownInline` has already escaped
            // any backtick in the value, so the value cannot close the code span early.
            if (MarkdownCodeValue(key))
            {
                sb.AppendLine($"- **{key}:** `{val}`");
            }
            else
            {
                sb.AppendLine($"- **{key}:** {val}");
            }
        }
        // The blank line after the list keeps the next heading from being joined to the last
        // bullet.
        sb.AppendLine();
    }
}
