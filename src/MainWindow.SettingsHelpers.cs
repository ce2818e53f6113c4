/*
 * Builds the settings page's themed combo box and handles its selections and toggle clicks, plus
 * small context objects for the About popup and two layouts that react to width. Each preference
 * handler writes one field on owner and saves it with SaveUiPreferences. Handlers whose change
 * alters what the page shows also call RefreshCurrentPage, and theme or mode changes restyle the
 * window before that. The selection handlers return early when the chosen item is not a string or
 * already matches the stored value, so picking the current entry again saves nothing. The popup
 * and layout classes keep their targets in public fields, which must be assigned before any of
 * their methods run.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace WinSightCs;

public partial class MainWindow : Window
{
    private sealed partial class SettingsPageContext
    {
        /// <summary>
        /// Returns a combo box that shows the selected text in a read-only edit area and closes its
        /// list when editing starts. The closed box, its list rows, the hover and selected states
        /// and the item text each get their own brush. The readability helper runs last, so it sees
        /// the combo with all of these brushes already set.
        /// </summary>
        internal ComboBox CreateSettingsCombo()
        {
            // Parses a hex colour string through ColorConverter into a new brush on every call.
            // The cast throws if the string is not a valid colour.
            static SolidColorBrush BrushOf(string hex) => new SolidColorBrush((Color)ColorConverter.ConvertFromString(hex));

            // The closed box keeps the same light colours in both themes. Only the drop-down list
            // below follows owner._isDarkMode.
            var closedForeground = BrushOf("#111827");
            var closedBackground = BrushOf("#EEF2F7");
            var closedBorder = BrushOf("#C7CFDC");
            // Only these four list brushes depend on the theme flag, and it is read once, when the
            // combo is built. A combo made before a theme change keeps its old list colours until
            // it is built again.
            var dropBackground = owner._isDarkMode ? BrushOf("#141B2C") : BrushOf("#FFFFFF");
            var dropForeground = owner._isDarkMode ? BrushOf("#E7ECF7") : BrushOf("#111827");
            var hoverBackground = owner._isDarkMode ? BrushOf("#22304B") : BrushOf("#E8EEF9");
            var selectedBackground = owner._isDarkMode ? BrushOf("#2B3C60") : BrushOf("#DCE7FF");

            var combo = new ComboBox
            {
                MinWidth = 120,
                MaxWidth = 160,
                Height = 28,
                Margin = new Thickness(0, 6, 0, 6),
                Padding = new Thickness(8, 1, 8, 1),
                FontSize = 12,
                Background = closedBackground,
                Foreground = closedForeground,
                BorderBrush = closedBorder,
                BorderThickness = new Thickness(1),
                HorizontalContentAlignment = HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Center,
                IsEditable = true,
                IsReadOnly = true,
                StaysOpenOnEdit = false
            };

            // Overrides the system brush keys inside the combo's own resource scope, so default
            // template parts that look up these keys use the colours above. The Control keys
            // colour the closed box, the Window keys the drop-down and the Highlight keys the
            // selected row.
            combo.Resources[SystemColors.ControlBrushKey] = closedBackground;
            combo.Resources[SystemColors.ControlTextBrushKey] = closedForeground;
            combo.Resources[SystemColors.WindowBrushKey] = dropBackground;
            combo.Resources[SystemColors.WindowTextBrushKey] = dropForeground;
            combo.Resources[SystemColors.HighlightBrushKey] = selectedBackground;
            combo.Resources[SystemColors.HighlightTextBrushKey] = dropForeground;
            // TextElement.Foreground is inherited, so text hosted inside the closed box takes the
            // light foreground even when the drop-down is dark.
            combo.SetValue(TextElement.ForegroundProperty, closedForeground);
            combo.SetValue(TextElement.BackgroundProperty, closedBackground);

            var itemStyle = new Style(typeof(ComboBoxItem));
            itemStyle.Setters.Add(new Setter(Control.ForegroundProperty, dropForeground));
            itemStyle.Setters.Add(new Setter(TextElement.ForegroundProperty, dropForeground));
            itemStyle.Setters.Add(new Setter(Control.BackgroundProperty, dropBackground));
            itemStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(10, 6, 10, 6)));
            itemStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0)));
            itemStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Left));

            // When an item is both highlighted and selected, the selected trigger wins for
            // Background because it is added after the highlight trigger, and the later trigger
            // takes precedence.
            var highlightTrigger = new Trigger { Property = ComboBoxItem.IsHighlightedProperty, Value = true };
            highlightTrigger.Setters.Add(new Setter(Control.BackgroundProperty, hoverBackground));
            highlightTrigger.Setters.Add(new Setter(Control.ForegroundProperty, dropForeground));
            highlightTrigger.Setters.Add(new Setter(TextElement.ForegroundProperty, dropForeground));

            var selectedTrigger = new Trigger { Property = ListBoxItem.IsSelectedProperty, Value = true };
            selectedTrigger.Setters.Add(new Setter(Control.BackgroundProperty, selectedBackground));
            selectedTrigger.Setters.Add(new Setter(Control.ForegroundProperty, dropForeground));
            selectedTrigger.Setters.Add(new Setter(TextElement.ForegroundProperty, dropForeground));

            itemStyle.Triggers.Add(highlightTrigger);
            itemStyle.Triggers.Add(selectedTrigger);
            combo.ItemContainerStyle = itemStyle;

            // Binding "." binds each TextBlock to the item itself, so a string item shows as it
            // is. Character-ellipsis trimming cuts long entries to fit within the combo's width
            // limit.
            var textFactory = new FrameworkElementFactory(typeof(TextBlock));
            textFactory.SetBinding(TextBlock.TextProperty, new Binding("."));
            textFactory.SetValue(TextBlock.ForegroundProperty, dropForeground);
            textFactory.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            textFactory.SetValue(TextBlock.TextTrimmingProperty, TextTrimming.CharacterEllipsis);
            combo.ItemTemplate = new DataTemplate { VisualTree = textFactory };

            owner.EnsureComboSelectionReadability(combo, closedForeground, closedBackground, closedBorder);
            return combo;
        }

        internal void ThemeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores the event when the selection is cleared or the item is not a string.
            if (themeCombo.SelectedItem is not string selected)
            {
                return;
            }

            // Accepts the localized dark label or either literal name, compared without regard to
            // case, so "dunkel" also turns dark mode on. Any other string means light mode.
            var dark = string.Equals(selected, darkText, StringComparison.OrdinalIgnoreCase)
                || string.Equals(selected, "Dark", StringComparison.OrdinalIgnoreCase)
                || string.Equals(selected, "Dunkel", StringComparison.OrdinalIgnoreCase);
            // Skips the work when the mode is unchanged, so setting the current value again, for
            // example from code, does not restyle, save or refresh.
            if (owner._isDarkMode == dark)
            {
                return;
            }

            // The flag is set first because ApplyTheme and SaveUiPreferences both act on the new
            // value. The page is refreshed last so it is rebuilt in the new theme.
            owner._isDarkMode = dark;
            owner.ApplyTheme();
            owner.SaveUiPreferences();
            owner.RefreshCurrentPage();
        }

        internal void ModeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (modeCombo.SelectedItem is not string selected)
            {
                return;
            }

            // Same matching as the theme handler: the localized label, "Advanced" or "Erweitert"
            // turn advanced mode on, and anything else turns it off.
            var advanced = string.Equals(selected, advText, StringComparison.OrdinalIgnoreCase)
                || string.Equals(selected, "Advanced", StringComparison.OrdinalIgnoreCase)
                || string.Equals(selected, "Erweitert", StringComparison.OrdinalIgnoreCase);
            if (owner._isProMode == advanced)
            {
                return;
            }

            owner._isProMode = advanced;
            owner.ApplyModeUX();
            owner.SaveUiPreferences();
            owner.RefreshCurrentPage();
        }

        internal void LanguageCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (langCombo.SelectedItem is not string selected)
            {
                return;
            }

            // Any item that starts with "Deutsch" maps to "Deutsch", for example "Deutsch (DE)",
            // and every other item maps to "English".
            var language = selected.StartsWith("Deutsch", StringComparison.OrdinalIgnoreCase) ? "Deutsch" : "English";
            if (string.Equals(owner._language, language, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            owner._language = language;
            // Unlike the theme and mode handlers, this one saves before applying the change.
            // RefreshCurrentPage still runs last.
            owner.SaveUiPreferences();
            owner.ApplyLanguage();
            owner.RefreshCurrentPage();
        }

        internal void DryRunOn_Click(object sender, RoutedEventArgs e)
        {
            // Dry-run and risky-action confirmation only change behaviour, so these handlers save
            // without refreshing the page.
            owner._dryRunMode = true;
            owner.SaveUiPreferences();
        }

        internal void DryRunOff_Click(object sender, RoutedEventArgs e)
        {
            owner._dryRunMode = false;
            owner.SaveUiPreferences();
        }

        internal void ConfirmRiskyOn_Click(object sender, RoutedEventArgs e)
        {
            owner._confirmRiskyActions = true;
            owner.SaveUiPreferences();
        }

        internal void ConfirmRiskyOff_Click(object sender, RoutedEventArgs e)
        {
            owner._confirmRiskyActions = false;
            owner.SaveUiPreferences();
        }

        internal void ShowAdminChecksOn_Click(object sender, RoutedEventArgs e)
        {
            // Showing or hiding admin checks changes what the page lists, so these handlers
            // refresh after saving.
            owner._showAdminChecks = true;
            owner.SaveUiPreferences();
            owner.RefreshCurrentPage();
        }

        internal void ShowAdminChecksOff_Click(object sender, RoutedEventArgs e)
        {
            owner._showAdminChecks = false;
            owner.SaveUiPreferences();
            owner.RefreshCurrentPage();
        }

        internal void ShowRiskyActionsOn_Click(object sender, RoutedEventArgs e)
        {
            owner._showRiskyActions = true;
            owner.SaveUiPreferences();
            owner.RefreshCurrentPage();
        }

        internal void ShowRiskyActionsOff_Click(object sender, RoutedEventArgs e)
        {
            owner._showRiskyActions = false;
            owner.SaveUiPreferences();
            owner.RefreshCurrentPage();
        }

        internal void Mail_Click(object sender, RoutedEventArgs e)
        {
            // The subject's space is written as %20 in the mailto URI. If OpenExternal reports
            // failure, the address is copied instead and the given message is passed along.
            if (!owner.OpenExternal($"mailto:{supportEmail}?subject=WinSight%20Support"))
            {
                owner.CopyToClipboard(supportEmail, "Could not open mail app. Address copied to clipboard.");
            }
        }

        internal void Discord_Click(object sender, RoutedEventArgs e)
        {
            // A blank Discord URL makes the click do nothing. The mail handler has no such check.
            if (string.IsNullOrWhiteSpace(discordUrl))
            {
                return;
            }

            if (!owner.OpenExternal(discordUrl))
            {
                owner.CopyToClipboard(discordUrl, "Could not open Discord link. Link copied to clipboard.");
            }
        }

        internal void CopyEmail_Click(object sender, RoutedEventArgs e)
        {
            owner.CopyToClipboard(supportEmail, "Support email copied to clipboard.");
        }

        internal void RelaunchAsAdmin_Click(object sender, RoutedEventArgs e)
        {
            // Always passes the same action title to the elevation prompt.
            owner.PromptAdminRelaunch("advanced checks");
        }
    }

    /// <summary>
    /// Holds the About popup and its owner window. Both fields must be set before any handler runs,
    /// and each close path calls popup.Close.
    /// </summary>
    private sealed class AboutPopupContext
    {
        public Window popup = null!;
        public MainWindow owner = null!;

        internal void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            popup.Close();
        }

        /// <summary>
        /// Builds one wrapped paragraph of a semibold heading followed by body text. Both go
        /// through owner.T, and ": " is added after the heading's translation, so the separator
        /// itself is never translated.
        /// </summary>
        internal TextBlock DetailLine(string heading, string body)
        {
            var line = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 4, 0, 10),
                Foreground = owner.ThemeBrush("SecondaryTextBrush", "#B8C3DA"),
                LineHeight = 21
            };
            line.Inlines.Add(new Run($"{owner.T(heading)}: ")
            {
                FontWeight = FontWeights.SemiBold,
                Foreground = owner.ThemeBrush("PrimaryTextBrush", "#E7ECF7")
            });
            line.Inlines.Add(new Run(owner.T(body)));
            return line;
        }

        internal void FooterCloseButton_Click(object sender, RoutedEventArgs e)
        {
            popup.Close();
        }

        /// <summary>
        /// Escape closes the popup, and other keys pass through unhandled.
        /// </summary>
        internal void Popup_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                popup.Close();
            }
        }
    }

    /// <summary>
    /// Keeps the grid's column count in step with owner.GetResponsiveSafetyColumns. The count is
    /// read again on each size change.
    /// </summary>
    private sealed class SafetyGridLayout
    {
        public UniformGrid safetyGrid = null!;
        public MainWindow owner = null!;
        public SizeChangedEventHandler? handler;

        internal void UpdateColumns()
        {
            safetyGrid.Columns = owner.GetResponsiveSafetyColumns();
        }

        internal void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateColumns();
        }
    }

    private sealed class SupportRowLayout
    {
        public MainWindow owner = null!;
        public Grid supportRow = null!;
        public FrameworkElement supportLeft = null!;
        public FrameworkElement supportActions = null!;
        public SizeChangedEventHandler? handler;

        /// <summary>
        /// Rebuilds the row from scratch on each call. Clearing the definitions first stops
        /// repeated size changes from stacking extra columns or rows.
        /// </summary>
        internal void ApplyLayout()
        {
            // The breakpoint uses the owner window's width, not the row's, and it is inclusive. A
            // width of 1040 stacks the actions below the text, while 1041 puts them side by side.
            var compact = owner.ActualWidth <= 1040;
            supportRow.ColumnDefinitions.Clear();
            supportRow.RowDefinitions.Clear();

            if (compact)
            {
                supportRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                supportRow.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                supportRow.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                Grid.SetColumn(supportLeft, 0);
                Grid.SetRow(supportLeft, 0);
                Grid.SetColumn(supportActions, 0);
                Grid.SetRow(supportActions, 1);
                // The gap moves with the layout: it sits above the actions when they are stacked
                // and to their left when they share a row.
                supportActions.Margin = new Thickness(0, 10, 0, 0);
                supportActions.HorizontalAlignment = HorizontalAlignment.Left;
                return;
            }

            supportRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            supportRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            supportRow.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            Grid.SetColumn(supportLeft, 0);
            Grid.SetRow(supportLeft, 0);
            Grid.SetColumn(supportActions, 1);
            Grid.SetRow(supportActions, 0);
            supportActions.Margin = new Thickness(12, 0, 0, 0);
            supportActions.HorizontalAlignment = HorizontalAlignment.Right;
        }

        internal void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            ApplyLayout();
        }
    }
}
