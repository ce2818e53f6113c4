/*
 * Helpers for the main window. A case-insensitive English-to-German phrase table for interface
 * text, a code-built icon button whose colours follow the current theme, clipboard copying and
 * external link opening with fallbacks, and quoting of strings for command lines. It also holds
 * small data classes for saved preferences, command help cards and disk life rows. The button
 * reads _isDarkMode and the ThemeBrush results once, when it is created. A button made before a
 * theme change keeps its old colours until it is built again.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using WpfColor = System.Windows.Media.Color;

namespace WinSightCs;

public partial class MainWindow : Window
{
    /// <summary>
    /// Keys are whole English phrases, matched ignoring case, so "home" finds the same entry as
    /// "Home". Two keys ("Export Log" and "Save Log") share one German value, and a few, such as
    /// "Version" and "CPU", map to themselves. A phrase with an extra space or changed punctuation
    /// has no entry.
    /// </summary>
    private static readonly Dictionary<string, string> GermanMap = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Home"] = "Start",
        ["Windows Info"] = "Windows-Infos",
        ["System Info"] = "System-Infos",
        ["Repair / Checks"] = "Reparatur / Prüfungen",
        ["Save"] = "Speichern",
        ["Settings"] = "Einstellungen",
        ["Restart as Admin"] = "Als Admin neu starten",
        ["Reveal your system's secrets"] = "Enthülle die Geheimnisse deines Systems",
        ["Windows Product Information"] = "Windows-Produktinformationen",
        ["Product Name"] = "Produktname",
        ["Product ID"] = "Produkt-ID",
        ["Installed Key"] = "Installierter Key",
        ["Build Version"] = "Build-Version",
        ["OEM Key (BIOS)"] = "OEM-Key (BIOS)",
        ["Activation"] = "Aktivierung",
        ["Storage"] = "Speicher",
        ["Current User"] = "Aktueller Benutzer",
        ["Edition ID"] = "Edition-ID",
        ["Install Date"] = "Installationsdatum",
        ["License Channel"] = "Lizenzkanal",
        ["Windows Directory"] = "Windows-Verzeichnis",
        ["System Root"] = "System-Root",
        ["OS Architecture"] = "OS-Architektur",
        ["Computer Name"] = "Computername",
        ["Device ID"] = "Geräte-ID",
        ["Version"] = "Version",
        ["ProductKey Channel"] = "ProductKey-Kanal",
        ["CPU"] = "CPU",
        ["Total RAM"] = "Gesamter RAM",
        ["Disk Space (C:)"] = "Festplattenspeicher (C:)",
        ["Graphics Card"] = "Grafikkarte",
        ["Battery Percentage"] = "Akkustand",
        ["Uptime"] = "Laufzeit",
        ["Graphics (all)"] = "Grafik (alle)",
        ["GPU Driver"] = "GPU-Treiber",
        ["Disks"] = "Laufwerke",
        ["Motherboard"] = "Mainboard",
        ["Battery"] = "Akku",
        ["IP Address"] = "IP-Adresse",
        ["MAC Address"] = "MAC-Adresse",
        ["Last Windows Update"] = "Letztes Windows-Update",
        ["Run Checks"] = "Prüfungen ausführen",
        ["Storage Health"] = "Speicherzustand",
        ["Network Tools"] = "Netzwerk-Tools",
        ["File System"] = "Dateisystem",
        ["Windows Update"] = "Windows Update",
        ["Quick Diagnostics"] = "Schnelldiagnose",
        ["Reports"] = "Berichte",
        ["Console Log"] = "Konsolenprotokoll",
        ["Quick Helpers (Beginner-friendly)"] = "Schnellhilfen (einsteigerfreundlich)",
        ["SMART / Disk Life (Used & Life %)"] = "SMART / Laufwerkszustand (Nutzung & Lebensdauer %)",
        ["Refresh SMART / Life"] = "SMART / Zustand aktualisieren",
        ["Clear Console"] = "Konsole leeren",
        ["Export Log"] = "Protokoll speichern",
        ["Save Log"] = "Protokoll speichern",
        ["Save to File"] = "In Datei speichern",
        ["Choose where to save each export file."] = "Wähle aus, wo jede Datei gespeichert werden soll.",
        ["Include full keys & MAC (sensitive)"] = "Vollständige Keys & MAC einbeziehen (sensibel)",
        ["Tip: Enable Advanced Mode to include full keys/MAC in export."] = "Tipp: Aktiviere den erweiterten Modus, um vollständige Keys/MAC einzubeziehen.",
        ["Save as"] = "Speichern als",
        ["About WinSight"] = "Über WinSight",
        ["General"] = "Allgemein",
        ["Support"] = "Support",
        ["Links"] = "Links",
        ["Need help? Contact support."] = "Brauchst du Hilfe? Kontaktiere den Support.",
        ["Theme"] = "Design",
        ["Mode"] = "Modus",
        ["Language"] = "Sprache",
        ["Click to switch between Basic and Advanced mode"] = "Zwischen Basis- und erweitertem Modus wechseln",
        ["Administrator mode"] = "Administrator-Modus",
        ["WinSight is already running as Administrator."] = "WinSight läuft bereits als Administrator.",
        ["Dark"] = "Dunkel",
        ["Light"] = "Hell",
        ["Basic"] = "Basis",
        ["Advanced"] = "Erweitert",
        ["English"] = "Englisch",
        ["German"] = "Deutsch",
        ["Hide menu"] = "Menü ausblenden",
        ["Show menu"] = "Menü anzeigen",
        ["Collapse navigation"] = "Navigation einklappen",
        ["Expand navigation"] = "Navigation ausklappen",
        ["Menu"] = "Menü",
        ["Dry run (explain only)"] = "Trockenlauf (nur erklären)",
        ["Confirm risky actions"] = "Riskante Aktionen bestätigen",
        ["Show admin-required actions"] = "Admin-pflichtige Aktionen anzeigen",
        ["Show risky actions"] = "Riskante Aktionen anzeigen",
        ["Repair / Checks preferences"] = "Reparatur-/Prüfungs-Einstellungen",
        ["Tip: Basic mode is ideal for regular users. Advanced mode unlocks deeper diagnostics and repair tools."] = "Tipp: Der Basis-Modus ist ideal für normale Nutzer. Der erweiterte Modus schaltet tiefere Diagnose- und Reparaturtools frei.",
        ["Created by Dorsazo"] = "Erstellt von Dorsazo",
        ["Precision insights for your PC."] = "Präzise Einblicke für deinen PC.",
        ["Show"] = "Anzeigen",
        ["Hide"] = "Verbergen",
        ["Copy"] = "Kopieren",
        ["Copy value"] = "Wert kopieren",
        ["Copy full value"] = "Vollständigen Wert kopieren",
        ["Copy visible value"] = "Sichtbaren Wert kopieren",
        ["Learn what this action does"] = "Erklärung zu dieser Aktion anzeigen",
        ["Unknown"] = "Unbekannt",
        ["Unavailable"] = "Nicht verfügbar",
        ["Status: Refreshing SMART / disk life data..."] = "Status: SMART-/Laufwerksdaten werden aktualisiert...",
        ["Status: SMART / life data updated (Administrator mode)"] = "Status: SMART-/Lebensdauerdaten aktualisiert (Administrator-Modus)",
        ["Status: SMART / life data updated (Standard user mode)"] = "Status: SMART-/Lebensdauerdaten aktualisiert (Standardbenutzer-Modus)",
        ["Status: SMART metrics unavailable, loading fallback disk status..."] = "Status: SMART-Metriken nicht verfügbar, Fallback-Laufwerksstatus wird geladen...",
        ["Status: Fallback disk status loaded (controller does not expose SMART life %)"] = "Status: Fallback-Laufwerksstatus geladen (Controller liefert keine SMART-Lebensdauer %)",
        ["Status: Disk life refresh failed"] = "Status: Laufwerksaktualisierung fehlgeschlagen",
        ["Admin required"] = "Admin erforderlich",
        ["Administrator required"] = "Administrator erforderlich",
        ["Relaunch failed"] = "Neustart fehlgeschlagen",
        ["Confirm risky action"] = "Riskante Aktion bestätigen",
        ["Could not resolve executable path."] = "Pfad zur ausführbaren Datei konnte nicht ermittelt werden.",
        ["Could not restart as Administrator."] = "Konnte nicht als Administrator neu starten.",
        ["No command was executed."] = "Es wurde kein Befehl ausgeführt.",
        ["[Note] A reboot may be needed for full effect."] = "[Hinweis] Für die volle Wirkung kann ein Neustart nötig sein.",
        ["Reboot possible"] = "Neustart möglich",
        ["Confirm first"] = "Erst bestätigen",
        ["Reboot may be needed"] = "Neustart könnte nötig sein",
        ["Got it"] = "Verstanden",
        ["Command preview"] = "Befehlsvorschau",
        ["What this does"] = "Was das macht",
        ["When to use"] = "Wann nutzen",
        ["Heads up"] = "Hinweis"
    };

    /// <summary>
    /// Builds a 24×24 icon button with its own style and a rounded template. emphasize picks the
    /// accent palette with a white icon; otherwise a neutral palette and the primary text brush are
    /// used. Every brush is chosen from _isDarkMode at call time. For example, emphasize=true in
    /// dark mode gives a #2E56C4 resting background and a #7CA4FF border.
    /// </summary>
    private Button CreateIconActionButton(string iconResourceKey, bool emphasize = false)
    {
        // The icon brush is also passed to CreateVectorIcon below, so the glyph and the button
        // foreground share one brush.
        var iconColor = emphasize ? Brushes.White : ThemeBrush("PrimaryTextBrush", "#E7ECF7");
        // The resting background assigned to the button; the hover, pressed and disabled brushes
        // below are the other colours used by the template triggers.
        var hoverBackground = emphasize
            ? new SolidColorBrush((WpfColor)ColorConverter.ConvertFromString(_isDarkMode ? "#2E56C4" : "#2563EB"))
            : _isDarkMode
                ? new SolidColorBrush((WpfColor)ColorConverter.ConvertFromString("#18213A"))
                : new SolidColorBrush((WpfColor)ColorConverter.ConvertFromString("#FFFFFF"));
        var pressedBackground = emphasize
            ? new SolidColorBrush((WpfColor)ColorConverter.ConvertFromString(_isDarkMode ? "#3B66D6" : "#1D4ED8"))
            : _isDarkMode
                ? new SolidColorBrush((WpfColor)ColorConverter.ConvertFromString("#212D4B"))
                : new SolidColorBrush((WpfColor)ColorConverter.ConvertFromString("#F1F5FF"));
        var disabledBackground = emphasize
            ? new SolidColorBrush((WpfColor)ColorConverter.ConvertFromString(_isDarkMode ? "#274AA6" : "#1E40AF"))
            : _isDarkMode
                ? new SolidColorBrush((WpfColor)ColorConverter.ConvertFromString("#161F35"))
                : new SolidColorBrush((WpfColor)ColorConverter.ConvertFromString("#E5EDFF"));
        // The neutral border comes from ThemeBrush with a resource key and a hex string, while the
        // emphasized border is always a fixed hex colour.
        var borderBrush = emphasize
            ? new SolidColorBrush((WpfColor)ColorConverter.ConvertFromString(_isDarkMode ? "#7CA4FF" : "#93C5FD"))
            : ThemeBrush("CardBorderBrush", "#1e2840");

        // The left margin of 4 spaces buttons apart when several sit side by side in a row.
        var button = new Button
        {
            Width = 24,
            Height = 24,
            Margin = new Thickness(4, 0, 0, 0),
            Padding = new Thickness(0),
            Background = hoverBackground,
            BorderBrush = borderBrush,
            BorderThickness = new Thickness(1),
            Foreground = iconColor,
            Cursor = System.Windows.Input.Cursors.Hand
        };

        // The Viewbox scales the 12-unit icon down into an 11×11 box, so the glyph fits inside the
        // 24-pixel button whatever size the icon draws at.
        button.Content = new Viewbox
        {
            Width = 11,
            Height = 11,
            Child = CreateVectorIcon(iconResourceKey, 12, iconColor)
        };

        // The style repeats the background, border and padding values so the template bindings
        // have matching defaults to read.
        var style = new Style(typeof(Button));
        style.Setters.Add(new Setter(Control.BackgroundProperty, hoverBackground));
        style.Setters.Add(new Setter(Control.BorderBrushProperty, borderBrush));
        style.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(1)));
        style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(0)));

        // The template replaces the stock button chrome with a single Border. The presenter is
        // centred inside it, so the default theme's own mouse-over look does not apply.
        var template = new ControlTemplate(typeof(Button));
        var border = new FrameworkElementFactory(typeof(Border));
        border.Name = "bd";
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
        // These TemplateBinding-style bindings make the Border show whatever Background,
        // BorderBrush and BorderThickness the button currently has, instead of fixed values.
        border.SetBinding(Border.BackgroundProperty, new System.Windows.Data.Binding("Background") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
        border.SetBinding(Border.BorderBrushProperty, new System.Windows.Data.Binding("BorderBrush") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });
        border.SetBinding(Border.BorderThicknessProperty, new System.Windows.Data.Binding("BorderThickness") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.TemplatedParent) });

        var content = new FrameworkElementFactory(typeof(ContentPresenter));
        content.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Center);
        content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
        border.AppendChild(content);

        template.VisualTree = border;

        // Triggers apply in the order they are added. When the mouse is over a button that is also
        // pressed, the pressed setter wins for Background because it comes later.
        var hoverTrigger = new Trigger { Property = UIElement.IsMouseOverProperty, Value = true };
        hoverTrigger.Setters.Add(new Setter(Control.BackgroundProperty, pressedBackground));
        var pressedTrigger = new Trigger { Property = ButtonBase.IsPressedProperty, Value = true };
        pressedTrigger.Setters.Add(new Setter(Control.BackgroundProperty, disabledBackground));
        // A disabled button keeps its colours but drops to 45% opacity.
        var disabledTrigger = new Trigger { Property = UIElement.IsEnabledProperty, Value = false };
        disabledTrigger.Setters.Add(new Setter(UIElement.OpacityProperty, 0.45));

        template.Triggers.Add(hoverTrigger);
        template.Triggers.Add(pressedTrigger);
        template.Triggers.Add(disabledTrigger);

        // The template goes in through the style rather than button.Template, so the triggers and
        // setters live together on one Style object.
        style.Setters.Add(new Setter(Control.TemplateProperty, template));
        button.Style = style;

        return button;
    }

    /// <summary>
    /// Puts value on the clipboard and shows successMessage in the status bar. A null, empty or
    /// whitespace value shows an information box and leaves both the clipboard and the status
    /// unchanged.
    /// </summary>
    private void CopyToClipboard(string value, string successMessage)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            System.Windows.MessageBox.Show("No link available.", "Copy link", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        try
        {
            // Clipboard.SetText can throw, for example when another process holds the clipboard
            // open. The catch below turns that into an error box rather than a crash.
            System.Windows.Clipboard.SetText(value);
            ShellStatus.Text = successMessage;
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message, "Copy link failed", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Tries to open url with the shell's default handler and returns whether a process launch call
    /// succeeded. A blank url returns false without trying anything. If the shell launch throws, it
    /// falls back to cmd's start command. Only when both attempts throw does it return false.
    /// </summary>
    private bool OpenExternal(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return false;
        }

        try
        {
            // With UseShellExecute the URL is handed to the shell, which picks the registered
            // handler, such as the default browser for http links.
            Process.Start(new ProcessStartInfo { FileName = url, UseShellExecute = true });
            return true;
        }
        catch
        {
            // Fallback to cmd start for environments where shell verb handling fails.
        }

        try
        {
            // Embedded double quotes are doubled so the URL stays a single quoted token. For
            // example, a"b becomes a""b inside the quotes.
            var escaped = url.Replace("\"", "\"\"");
            // The empty "" before the URL is needed because start treats its first quoted argument
            // as a window title. Without it, the quoted URL itself would be taken as the title and
            // nothing would open.
            Process.Start(new ProcessStartInfo
            {
                FileName = "cmd",
                Arguments = $"/c start \"\" \"{escaped}\"",
                CreateNoWindow = true,
                UseShellExecute = false
            });
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Opens the clicked hyperlink's absolute URI through the shell. A launch error is shown in a
    /// message box.
    /// </summary>
    private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
    {
        try
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
        }
        catch (Exception ex)
        {
            System.Windows.MessageBox.Show(ex.Message, "Open Link failed");
        }
        // The event is marked handled whether or not the launch worked, so the Hyperlink does not
        // also try its own built-in navigation.
        e.Handled = true;
    }

    /// <summary>
    /// Wraps s in double quotes and doubles any quotes inside. For example, say "x" becomes "say
    /// ""x""", and an empty string becomes "". A null s throws at Replace.
    /// </summary>
    internal static string QuoteArgument(string s)
    {
        return "\"" + s.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// Uses the same quoting as QuoteArgument: outer quotes plus doubled inner quotes. For example,
    /// C:\My Dir becomes "C:\My Dir".
    /// </summary>
    internal static string QuoteCmdArgument(string s)
    {
        return "\"" + s.Replace("\"", "\"\"") + "\"";
    }

    /// <summary>
    /// Holds the saved interface settings. Each flag is nullable, so a setting that was never
    /// stored stays null instead of reading as false. Language and LastExportDirectory are nullable
    /// strings for the same reason.
    /// </summary>
    private sealed class UiPreferences
    {
        public bool? DryRunMode { get; set; }
        public bool? ConfirmRiskyActions { get; set; }
        public bool? ShowAdminChecks { get; set; }
        public bool? ShowRiskyActions { get; set; }
        public bool? IsProMode { get; set; }
        public bool? IsDarkMode { get; set; }
        public string? Language { get; set; }
        public string? LastExportDirectory { get; set; }
        public bool? IsSidebarVisible { get; set; }
    }

    /// <summary>
    /// Describes one command for its help card. The three flags mark admin need, a possible reboot
    /// and risk. The properties are init-only, so a card is fixed once built. Unset text fields
    /// default to empty strings, and Title and Runtime fall back to "Command" and "Usually under 2
    /// minutes".
    /// </summary>
    private sealed class CommandHelpInfo
    {
        public bool NeedsAdmin { get; init; }
        public bool MayNeedReboot { get; init; }
        public bool IsRisky { get; init; }
        public string Title { get; init; } = "Command";
        public string CommandLine { get; init; } = string.Empty;
        public string What { get; init; } = string.Empty;
        public string WhenToUse { get; init; } = string.Empty;
        public string HeadsUp { get; init; } = string.Empty;
        public string Runtime { get; init; } = "Usually under 2 minutes";
    }

    /// <summary>
    /// One row of the disk life table. Used and Life start as "N/A", so a row whose SMART values
    /// are never filled still shows a placeholder rather than a blank cell.
    /// </summary>
    private sealed class DiskLifeRow
    {
        public string Disk { get; set; } = "Disk";
        public string Used { get; set; } = "N/A";
        public string Life { get; set; } = "N/A";
    }
}
