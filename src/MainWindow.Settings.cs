/*
 * Builds the Settings page of the main window in code and hands it to SetPageContent. The page
 * holds an about card, a general card with theme, mode and language pickers, a card of repair and
 * check preferences, a support card, and link cards made by CreateLinkCard. Every control takes
 * its starting value from window fields such as _isDarkMode, _isProMode, _language and the safety
 * flags, and every change writes the field back and calls SaveUiPreferences at once. Theme, mode
 * and language changes then apply themselves and call ShowSettings again, so the whole page is
 * rebuilt from the new state. Colours picked from _isDarkMode at build time are refreshed only by
 * that rebuild.
 */
using System.Security.Principal;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using WinSightCs.Infrastructure;
using WinSightCs.Services;

namespace WinSightCs;

public partial class MainWindow : Window
{
    /// <summary>
    /// The theme, mode and language handlers call this again. Each call builds a fresh tree of
    /// controls and replaces the current page content.
    /// </summary>
    private void ShowSettings()
    {
        // When _settings is null or its Links is null, the configured set is the default set, so
        // each pair below passes the same default value twice.
        var configuredLinks = _settings?.Links ?? AppSettings.Default.Links;
        var defaultLinks = AppSettings.Default.Links;
        // Each URL entry goes through ResolveConfigValue with its configured and default value,
        // then through NormalizeHttpUrl. A null or whitespace result later disables the matching
        // buttons.
        var websiteUrl = NormalizeHttpUrl(ResolveConfigValue(configuredLinks.Website, defaultLinks.Website));
        var gitLabUrl = NormalizeHttpUrl(ResolveConfigValue(configuredLinks.GitLab, defaultLinks.GitLab));
        var creatorUrl = NormalizeHttpUrl(ResolveConfigValue(configuredLinks.Creator, defaultLinks.Creator));
        var donateUrl = NormalizeHttpUrl(ResolveConfigValue(configuredLinks.Donate, defaultLinks.Donate));
        // The donate label and support email skip NormalizeHttpUrl and are used as plain text. The
        // email is also used inside the mailto link and the clipboard copies.
        var donateLabel = ResolveConfigValue(configuredLinks.DonateLabel, defaultLinks.DonateLabel);
        var supportEmail = ResolveConfigValue(configuredLinks.SupportEmail, defaultLinks.SupportEmail);
        var discordUrl = NormalizeHttpUrl(ResolveConfigValue(configuredLinks.Discord, defaultLinks.Discord));

        // Top-level stack for the page. Each section is appended in display order, and the
        // finished panel is handed over only at the end.
        var panel = new StackPanel { Margin = new Thickness(16) };
        panel.Children.Add(H2("Settings"));
        panel.Children.Add(SectionTitle("About WinSight"));

        // Two-column about row: the icon column sizes to the 56-pixel box and the text takes the
        // rest of the width.
        var aboutRow = new Grid();
        aboutRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        aboutRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        // The background brush is chosen from _isDarkMode once, here. A theme switch only changes
        // it because the theme handler rebuilds the page.
        var iconHost = new Border
        {
            Width = 56,
            Height = 56,
            CornerRadius = new CornerRadius(16),
            BorderBrush = ThemeBrush("CardBorderBrush", "#1e2840"),
            BorderThickness = new Thickness(1),
            Background = _isDarkMode
                ? new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#16213a"))
                : new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#E8EEFF")),
            Margin = new Thickness(0, 0, 14, 0)
        };

        var iconInner = new Grid { Margin = new Thickness(7) };
        // The pack URI loads AppIcon.ico from the application resources. Uniform stretch keeps its
        // aspect inside the 42x42 area left after the 7-pixel margin on a 56-pixel box.
        iconInner.Children.Add(new Image
        {
            Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/Resources/AppIcon.ico")),
            Stretch = System.Windows.Media.Stretch.Uniform
        });
        iconHost.Child = iconInner;

        var aboutTextPanel = new StackPanel();
        aboutTextPanel.Children.Add(new TextBlock { Text = "WinSight", FontSize = 24, FontWeight = FontWeights.Bold, Foreground = ThemeBrush("PrimaryTextBrush", "#E7ECF7"), Margin = new Thickness(0, 0, 0, 2) });
        aboutTextPanel.Children.Add(new TextBlock { Text = T("Precision insights for your PC."), TextWrapping = TextWrapping.Wrap, Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA"), Margin = new Thickness(0, 0, 0, 6) });
        aboutTextPanel.Children.Add(new TextBlock { Text = T("Created by Dorsazo"), FontWeight = FontWeights.SemiBold, Foreground = ThemeBrush("PrimaryTextBrush", "#E7ECF7") });
        // Reads the current _isProMode, so after a mode switch the rebuilt page shows the new mode
        // name.
        aboutTextPanel.Children.Add(new TextBlock { Text = "Version " + AppVersionLabel() + "  •  Mode: " + (_isProMode ? "Advanced" : "Basic"), Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA"), Margin = new Thickness(0, 4, 0, 0) });

        Grid.SetColumn(iconHost, 0);
        Grid.SetColumn(aboutTextPanel, 1);
        aboutRow.Children.Add(iconHost);
        aboutRow.Children.Add(aboutTextPanel);

        panel.Children.Add(Card(aboutRow));
        panel.Children.Add(SectionTitle("General"));

        // General card grid: a fixed 180-pixel label column, a star column for the combo boxes,
        // and three auto rows for theme, mode and language.
        var card = new Grid { Margin = new Thickness(0, 2, 0, 4) };
        card.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(180) });
        card.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        card.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        card.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        card.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var themeLabel = SettingsLabel("Theme");
        var themeCombo = CreateSettingsCombo();
        // The translated texts are kept in locals, so the handler compares against exactly the
        // strings that were added as items.
        var darkText = T("Dark");
        var lightText = T("Light");
        themeCombo.Items.Add(darkText);
        themeCombo.Items.Add(lightText);
        // The initial selection is set before SelectionChanged is subscribed, so building the page
        // neither fires the handler nor saves anything.
        themeCombo.SelectedItem = _isDarkMode ? darkText : lightText;
        themeCombo.SelectionChanged += (_, _) =>
        {
            // A missing or non-string selection becomes an empty string, which matches neither
            // dark text and so means light mode.
            var selectedTheme = themeCombo.SelectedItem as string ?? string.Empty;
            var nextDarkMode = selectedTheme.Equals(darkText, StringComparison.OrdinalIgnoreCase)
                               || selectedTheme.Equals(T("Dark"), StringComparison.OrdinalIgnoreCase);
            // Skips the save, theme application and rebuild when the chosen theme already matches
            // the current one.
            if (nextDarkMode == _isDarkMode)
            {
                return;
            }

            // The field is set first so SaveUiPreferences and ApplyTheme read the new value.
            // ShowSettings comes last and rebuilds this page, replacing the combo that raised the
            // event, so the inline brushes pick up the new theme.
            _isDarkMode = nextDarkMode;
            SaveUiPreferences();
            ApplyTheme();
            ShowSettings();
        };

        var modeLabel = SettingsLabel("Mode");
        var modeCombo = CreateSettingsCombo();
        var basicText = T("Basic");
        var advText = T("Advanced");
        modeCombo.Items.Add(basicText);
        modeCombo.Items.Add(advText);
        modeCombo.SelectedItem = _isProMode ? advText : basicText;
        modeCombo.SelectionChanged += (_, _) =>
        {
            // Pro mode is chosen when the item equals the Advanced text or contains "Adv" in any
            // case. For example, "Advanced" gives true and "Basic" gives false.
            var selectedMode = modeCombo.SelectedItem as string ?? string.Empty;
            var nextProMode = selectedMode.Equals(advText, StringComparison.OrdinalIgnoreCase)
                              || selectedMode.Contains("Adv", StringComparison.OrdinalIgnoreCase);
            if (nextProMode == _isProMode)
            {
                return;
            }

            // The order is: store, persist, ApplyModeUX, window title, then rebuild, so the about
            // line's mode label shows the new value.
            _isProMode = nextProMode;
            SaveUiPreferences();
            ApplyModeUX();
            UpdateWindowTitle();
            ShowSettings();
        };

        var languageLabel = SettingsLabel("Language");
        var languageCombo = CreateSettingsCombo();
        // Only the English item's text follows the current language ("Englisch" when IsGerman).
        // The German item is always "Deutsch", which the initial selection and the handler rely
        // on.
        var langEnglish = IsGerman ? "Englisch" : "English";
        var langGerman = "Deutsch";
        languageCombo.Items.Add(langEnglish);
        languageCombo.Items.Add(langGerman);
        // Any _language starting with "Deutsch" in any case selects German. Every other value,
        // including an empty one, shows the English item.
        languageCombo.SelectedItem = _language.StartsWith("Deutsch", StringComparison.OrdinalIgnoreCase) ? langGerman : langEnglish;
        languageCombo.SelectionChanged += (_, _) =>
        {
            var selectedLanguage = languageCombo.SelectedItem as string ?? string.Empty;
            // Only an exact "Deutsch" (ignoring case) means German. "English" and "Englisch" both
            // normalize to "English", so this handler only ever stores one of those two values.
            var nextGerman = selectedLanguage.Equals("Deutsch", StringComparison.OrdinalIgnoreCase);
            var normalized = nextGerman ? "Deutsch" : "English";
            if (normalized.Equals(_language, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            // ApplyLanguage and UpdateWindowTitle run before the rebuild, so the new page's T()
            // calls happen after the language has been applied.
            _language = normalized;
            SaveUiPreferences();
            ApplyLanguage();
            UpdateWindowTitle();
            ShowSettings();
        };

        // Each label goes in column 0 and its combo in column 1 of the same row, matching the
        // three auto rows defined above.
        Grid.SetRow(themeLabel, 0); Grid.SetColumn(themeLabel, 0);
        Grid.SetRow(themeCombo, 0); Grid.SetColumn(themeCombo, 1);
        Grid.SetRow(modeLabel, 1); Grid.SetColumn(modeLabel, 0);
        Grid.SetRow(modeCombo, 1); Grid.SetColumn(modeCombo, 1);
        Grid.SetRow(languageLabel, 2); Grid.SetColumn(languageLabel, 0);
        Grid.SetRow(languageCombo, 2); Grid.SetColumn(languageCombo, 1);
        card.Children.Add(themeLabel);
        card.Children.Add(themeCombo);
        card.Children.Add(modeLabel);
        card.Children.Add(modeCombo);
        card.Children.Add(languageLabel);
        card.Children.Add(languageCombo);

        var stack = new StackPanel();
        stack.Children.Add(card);
        stack.Children.Add(new TextBlock
        {
            Text = T("Tip: Basic mode is ideal for regular users. Advanced mode unlocks deeper diagnostics and repair tools."),
            Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA"),
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 8, 0, 8)
        });

        stack.Children.Add(new TextBlock
        {
            Text = T("Repair / Checks preferences"),
            FontWeight = FontWeights.SemiBold,
            Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA"),
            Margin = new Thickness(0, 8, 0, 6)
        });

        // IsChecked is set in the initializer, before the Checked and Unchecked handlers are
        // attached, so building the page does not trigger a save.
        var dryRunCheck = new CheckBox
        {
            Content = T("Dry run (explain only)"),
            IsChecked = _dryRunMode,
            ToolTip = "Show what will run, but do not execute commands.",
            Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA"),
            VerticalAlignment = VerticalAlignment.Center
        };
        // Each toggle writes its own field and persists it immediately. No apply step or rebuild
        // follows, unlike the combo boxes.
        dryRunCheck.Checked += (_, _) =>
        {
            _dryRunMode = true;
            SaveUiPreferences();
        };
        dryRunCheck.Unchecked += (_, _) =>
        {
            _dryRunMode = false;
            SaveUiPreferences();
        };

        var confirmCheck = new CheckBox
        {
            Content = T("Confirm risky actions"),
            IsChecked = _confirmRiskyActions,
            ToolTip = "Ask before running actions that may reset network/update state.",
            Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA"),
            VerticalAlignment = VerticalAlignment.Center
        };
        confirmCheck.Checked += (_, _) =>
        {
            _confirmRiskyActions = true;
            SaveUiPreferences();
        };
        confirmCheck.Unchecked += (_, _) =>
        {
            _confirmRiskyActions = false;
            SaveUiPreferences();
        };

        // Same pattern as the two boxes above, here for _showAdminChecks, with no tooltip.
        var showAdminChecks = new CheckBox
        {
            Content = T("Show admin-required actions"),
            IsChecked = _showAdminChecks,
            Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA"),
            VerticalAlignment = VerticalAlignment.Center
        };
        showAdminChecks.Checked += (_, _) =>
        {
            _showAdminChecks = true;
            SaveUiPreferences();
        };
        showAdminChecks.Unchecked += (_, _) =>
        {
            _showAdminChecks = false;
            SaveUiPreferences();
        };

        var showRiskyActions = new CheckBox
        {
            Content = T("Show risky actions"),
            IsChecked = _showRiskyActions,
            Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA"),
            VerticalAlignment = VerticalAlignment.Center
        };
        showRiskyActions.Checked += (_, _) =>
        {
            _showRiskyActions = true;
            SaveUiPreferences();
        };
        showRiskyActions.Unchecked += (_, _) =>
        {
            _showRiskyActions = false;
            SaveUiPreferences();
        };

        // A two-column uniform grid lays the four tiles out as 2x2. AttachResponsiveSafetyLayout
        // is called only after the card exists, because it takes both the grid and its card.
        var safetyGrid = new UniformGrid { Columns = 2, Margin = new Thickness(0, 0, 0, 2) };
        safetyGrid.Children.Add(CreateSafetyToggleTile(dryRunCheck));
        safetyGrid.Children.Add(CreateSafetyToggleTile(confirmCheck));
        safetyGrid.Children.Add(CreateSafetyToggleTile(showAdminChecks));
        safetyGrid.Children.Add(CreateSafetyToggleTile(showRiskyActions));
        stack.Children.Add(safetyGrid);

        var settingsSafetyCard = Card(stack);
        AttachResponsiveSafetyLayout(safetyGrid, settingsSafetyCard);

        panel.Children.Add(settingsSafetyCard);

        panel.Children.Add(SectionTitle("Support"));
        var supportRow = new Grid { Margin = new Thickness(0, 2, 0, 2) };
        var supportTextPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The same build-time dark or light choice as the about icon, so it too changes only when
        // the page is rebuilt.
        var infoIconHost = new Border
        {
            Width = 28,
            Height = 28,
            CornerRadius = new CornerRadius(8),
            Background = _isDarkMode
                ? new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1A2744"))
                : new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#E7EEFF")),
            Margin = new Thickness(0, 0, 10, 0)
        };
        infoIconHost.Child = new Viewbox
        {
            Margin = new Thickness(6),
            Child = CreateVectorIcon("info_24", 13, ThemeBrush("ButtonBgBrush", "#2B62FF"))
        };
        supportTextPanel.Children.Add(infoIconHost);
        supportTextPanel.Children.Add(new TextBlock
        {
            Text = T("Need help? Contact support."),
            VerticalAlignment = VerticalAlignment.Center,
            Foreground = ThemeBrush("SecondaryTextBrush", "#B8C3DA"),
            FontWeight = FontWeights.SemiBold
        });

        var supportActionsPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };

        // Three icon buttons follow: open email, open Discord, and copy the address.
        var supportEmailButton = CreateIconActionButton("mail_24");
        supportEmailButton.ToolTip = "Email support";
        supportEmailButton.Click += (_, _) =>
        {
            // Address, subject and body are each percent-encoded with Uri.EscapeDataString, so
            // "WinSight Support" becomes WinSight%20Support and each \r\n becomes %0D%0A. The body
            // template includes the running version from AppVersionLabel.
            var mailto = "mailto:" + Uri.EscapeDataString(supportEmail)
                         + "?subject=" + Uri.EscapeDataString("WinSight Support")
                         + "&body=" + Uri.EscapeDataString("Hello,\r\n\r\nI need help with WinSight.\r\n\r\nSystem:\r\n- OS: ...\r\n- WinSight version: " + AppVersionLabel() + "\r\n\r\nIssue:\r\n");

            // When OpenExternal reports failure, the address is copied to the clipboard with an
            // explanatory message. The return keeps the success log from running.
            if (!OpenExternal(mailto))
            {
                CopyToClipboard(supportEmail, "Could not open email client. Email address copied to clipboard.");
                return;
            }
            LogService.Info("Opened support email.");
        };

        var discordButton = CreateIconActionButton("link_24");
        // Tooltip and enabled state come from the same blank check, so with no Discord URL the
        // button shows it and is disabled.
        discordButton.ToolTip = string.IsNullOrWhiteSpace(discordUrl) ? "No Discord link configured" : "Open Discord";
        discordButton.IsEnabled = !string.IsNullOrWhiteSpace(discordUrl);
        discordButton.Click += (_, _) =>
        {
            // The click guard repeats that check and reports through ShellStatus instead of
            // opening anything.
            if (string.IsNullOrWhiteSpace(discordUrl))
            {
                ShellStatus.Text = "Discord link is not configured.";
                return;
            }

            // Same fallback as the email button: the URL is copied when it cannot be opened, and
            // only a successful open is logged.
            if (!OpenExternal(discordUrl))
            {
                CopyToClipboard(discordUrl, "Could not open browser. Discord link copied to clipboard.");
                return;
            }

            LogService.Info("Opened Discord support link.");
        };

        var copyEmailButton = CreateIconActionButton("content_copy_24");
        copyEmailButton.ToolTip = "Copy support email";
        copyEmailButton.Click += (_, _) =>
        {
            // Copies the address without trying to open anything; the message is passed on to
            // CopyToClipboard.
            CopyToClipboard(supportEmail, "Support email copied to clipboard.");
        };

        supportActionsPanel.Children.Add(supportEmailButton);
        supportActionsPanel.Children.Add(discordButton);
        supportActionsPanel.Children.Add(copyEmailButton);

        Grid.SetColumn(supportTextPanel, 0);
        Grid.SetColumn(supportActionsPanel, 1);
        supportRow.Children.Add(supportTextPanel);
        supportRow.Children.Add(supportActionsPanel);

        var supportStack = new StackPanel();
        supportStack.Children.Add(supportRow);

        // The elevation button is added only when the process is not running as administrator; its
        // click hands off to RestartElevatedFromHeader.
        if (!_isAdmin)
        {
            var elevateButtonInSettings = new Button
            {
                Content = "Restart WinSight as Administrator",
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                Margin = new Thickness(0, 10, 0, 0)
            };
            ApplyPrimaryButtonStyle(elevateButtonInSettings);
            elevateButtonInSettings.Click += (_, _) => RestartElevatedFromHeader();
            supportStack.Children.Add(elevateButtonInSettings);
        }

        var supportCard = Card(supportStack);
        // The row and both of its halves are passed so the responsive layout can restack the text
        // and buttons in narrow widths; it also gives the row its column and row definitions.
        var supportLayout = new SupportRowLayout { owner = this, supportRow = supportRow, supportLeft = supportTextPanel, supportActions = supportActionsPanel };
        // Applied once now, so the row has its layout before the first window resize.
        supportLayout.ApplyLayout();
        // The handler is attached to the window, which outlives this page, and every rebuild
        // creates another layout object and handler.
        SizeChanged += supportLayout.OnSizeChanged;
        // Removing the handler on Unloaded keeps replaced pages from leaving handlers on the
        // window that would keep resizing detached controls.
        supportCard.Unloaded += (_, _) => SizeChanged -= supportLayout.OnSizeChanged;
        panel.Children.Add(supportCard);

        panel.Children.Add(SectionTitle("Links"));
        // Four link cards; only the donate card uses the isDonate styling and takes its title from
        // donateLabel.
        panel.Children.Add(CreateLinkCard("WinSight Website", websiteUrl, "Official website and releases", "globe_24"));
        panel.Children.Add(CreateLinkCard("WinSight GitLab", gitLabUrl, "Source code and issue tracker", "gitlab_24"));
        panel.Children.Add(CreateLinkCard("Creator", creatorUrl, "More projects and profile", "link_24"));
        panel.Children.Add(CreateLinkCard(donateLabel, donateUrl, "Support ongoing development", "payments_24", isDonate: true));

        // The built tree replaces the current page only here, after every section exists.
        SetPageContent(panel);
    }

    /// <summary>
    /// Builds one bordered row: an icon, title and subtitle with an optional URL line, and open and
    /// copy buttons. The whole card is also clickable.
    /// </summary>
    private UIElement CreateLinkCard(string title, string uri, string subtitle, string iconResourceKey, bool isDonate = false)
    {
        // A null, empty or whitespace uri makes hasUri false. That hides the URL line, disables
        // both buttons, shows an arrow cursor and makes card clicks do nothing.
        var hasUri = !string.IsNullOrWhiteSpace(uri);

        // Donate cards use fixed blue border and background colours per theme. Other cards use the
        // CardBorderBrush theme brush and a plain per-theme background.
        var border = new Border
        {
            Margin = new Thickness(0, 0, 0, 10),
            Padding = new Thickness(12, 11, 12, 11),
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1),
            BorderBrush = isDonate
                ? new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(_isDarkMode ? "#4C75FF" : "#7CA4FF"))
                : ThemeBrush("CardBorderBrush", "#1e2840"),
            Background = isDonate
                ? new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(_isDarkMode ? "#1F3D8C" : "#DCE8FF"))
                : (_isDarkMode
                    ? new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#121C33"))
                    : new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#F7FAFF")))
        };

        // Icon and buttons size to their content while the text takes the star column, so a long
        // URL line is trimmed rather than pushing the buttons out.
        var row = new Grid();
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        row.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var iconHost = new Border
        {
            Width = 32,
            Height = 32,
            CornerRadius = new CornerRadius(9),
            Background = isDonate
                ? new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(_isDarkMode ? "#2E56C4" : "#BFD2FF"))
                : (_isDarkMode
                    ? new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#1A2744"))
                    : new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#E7EEFF"))),
            Margin = new Thickness(0, 0, 10, 0)
        };

        iconHost.Child = new Viewbox
        {
            Margin = new Thickness(7),
            Child = CreateVectorIcon(iconResourceKey, 14, isDonate ? System.Windows.Media.Brushes.White : ThemeBrush("ButtonBgBrush", "#2B62FF"))
        };

        var textPanel = new StackPanel
        {
            Margin = new Thickness(0, 0, 8, 0),
            VerticalAlignment = VerticalAlignment.Center
        };

        textPanel.Children.Add(new TextBlock
        {
            Text = title,
            FontSize = 14,
            FontWeight = FontWeights.SemiBold,
            Foreground = isDonate ? System.Windows.Media.Brushes.White : ThemeBrush("PrimaryTextBrush", "#E7ECF7")
        });
        textPanel.Children.Add(new TextBlock
        {
            Text = subtitle,
            FontSize = 12,
            Foreground = isDonate
                ? new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#DCE8FF"))
                : ThemeBrush("SecondaryTextBrush", "#B8C3DA")
        });

        // The URL line appears only when there is a link, and CharacterEllipsis trims it to the
        // width of the star column.
        if (hasUri)
        {
            textPanel.Children.Add(new TextBlock
            {
                Text = uri,
                FontSize = 11,
                Margin = new Thickness(0, 3, 0, 0),
                TextTrimming = TextTrimming.CharacterEllipsis,
                Foreground = isDonate
                    ? new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#BFD2FF"))
                    : ThemeBrush("SecondaryTextBrush", "#94A3B8")
            });
        }

        var actionsPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            VerticalAlignment = VerticalAlignment.Center
        };

        // isDonate is passed on to the button factory for both action buttons.
        var openButton = CreateIconActionButton("open_in_new_24", isDonate);
        openButton.ToolTip = hasUri ? "Open link" : "No link configured";
        openButton.IsEnabled = hasUri;
        openButton.Click += (_, _) =>
        {
            // Repeats the disabled state, so a click without a link does nothing.
            if (!hasUri)
            {
                return;
            }

            // On failure the link is copied with a message. Unlike the support buttons, nothing is
            // logged on success.
            if (!OpenExternal(uri))
            {
                CopyToClipboard(uri, "Could not open browser. Link copied to clipboard.");
            }
        };

        var copyButton = CreateIconActionButton("content_copy_24", isDonate);
        copyButton.ToolTip = hasUri ? "Copy link" : "No link configured";
        copyButton.IsEnabled = hasUri;
        copyButton.Click += (_, _) =>
        {
            // Repeats the disabled state, so a click without a link copies nothing.
            if (!hasUri)
            {
                return;
            }

            CopyToClipboard(uri, "Link copied to clipboard.");
        };

        actionsPanel.Children.Add(openButton);
        actionsPanel.Children.Add(copyButton);

        Grid.SetColumn(iconHost, 0);
        Grid.SetColumn(textPanel, 1);
        Grid.SetColumn(actionsPanel, 2);

        row.Children.Add(iconHost);
        row.Children.Add(textPanel);
        row.Children.Add(actionsPanel);

        border.Child = row;
        // A left click anywhere on the card opens the link, unless the click came from inside one
        // of its buttons.
        border.MouseLeftButtonUp += (_, e) =>
        {
            if (!hasUri)
            {
                return;
            }

            // Walks the visual tree upward from the element actually clicked. A Button found
            // anywhere above it means the open or copy button got the click, so the card does not
            // open the link a second time.
            if (e.OriginalSource is DependencyObject source)
            {
                var parent = source;
                while (parent is not null)
                {
                    if (parent is Button)
                    {
                        return;
                    }

                    parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
                }
            }

            if (!OpenExternal(uri))
            {
                CopyToClipboard(uri, "Could not open browser. Link copied to clipboard.");
            }
        };
        // Shows the hand cursor only when the card has a link to open.
        border.Cursor = hasUri ? System.Windows.Input.Cursors.Hand : System.Windows.Input.Cursors.Arrow;

        return border;
    }
}
