/*
 * Asks whether to restart with administrator rights, with German or English text chosen once in
 * the constructor. The restart button sets ShouldRestartAsAdmin and DialogResult to true, and
 * cancel or close sets both to false. Setting DialogResult throws unless the window was opened
 * with ShowDialog.
 */
using System.Windows;
using System.Windows.Input;

namespace WinSightCs.Views;

public partial class ElevationPromptWindow : Window
{
    public bool ShouldRestartAsAdmin { get; private set; }

    /// <summary>
    /// actionTitle is put into the body text inside quotes without being translated.
    /// </summary>
    public ElevationPromptWindow(string actionTitle, bool isGerman)
    {
        InitializeComponent();

        if (isGerman)
        {
            TitleText.Text = "Als Administrator neu starten?";
            SubtitleText.Text = "Diese Aktion benötigt erhöhte Rechte.";
            BodyText.Text = $"WinSight benötigt Administratorrechte für „{actionTitle}“.";
            WhatHappensHeader.Text = "Was passiert:";
            Bullet1.Text = "• WinSight startet neu mit Administratorrechten";
            Bullet2.Text = "• Windows zeigt ggf. eine UAC-Bestätigung an";
            CancelButton.Content = "Nicht jetzt";
            RestartButton.Content = "Als Admin neu starten";
        }
        else
        {
            TitleText.Text = "Run as administrator?";
            SubtitleText.Text = "This action needs elevated permissions.";
            BodyText.Text = $"WinSight needs administrator permission for “{actionTitle}”.";
            WhatHappensHeader.Text = "What will happen:";
            Bullet1.Text = "• WinSight will restart with elevated privileges";
            Bullet2.Text = "• Windows may show a UAC confirmation prompt";
            CancelButton.Content = "Not now";
            RestartButton.Content = "Restart as admin";
        }
    }

    private void RestartAsAdmin_Click(object sender, RoutedEventArgs e)
    {
        ShouldRestartAsAdmin = true;
        DialogResult = true;
        Close();
    }

    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        ShouldRestartAsAdmin = false;
        DialogResult = false;
        Close();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        ShouldRestartAsAdmin = false;
        DialogResult = false;
        Close();
    }

    private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // DragMove throws unless the left button is down, so the press is checked first. This lets
        // the window be dragged by its border.
        if (e.LeftButton == MouseButtonState.Pressed)
        {
            DragMove();
        }
    }
}
