using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calvotec.Services;

namespace Calvotec.Windows;

/// <summary>
/// The settings, one page at a time: account and PRO, general, screenshots, video recording and
/// rulers. Log-in and log-out take effect at once; the other fields are written, saved and applied
/// by Save, and closing the window otherwise leaves them as they were.
/// </summary>
public class SettingsWindow : Window
{
    private readonly Action _applied;
    private readonly UpdateService _updates = new(App.Api, App.Settings);
    private readonly StackPanel _account = new();
    private readonly StackPanel _pending = new();
    private readonly ComboBox _language = new() { ItemsSource = Strings.Languages, Width = 120, HorizontalAlignment = HorizontalAlignment.Left };
    private readonly TextBox _hotkey, _serverUrl, _saveFolder, _pxPerUnit;
    private readonly CheckBox _runAtStartup, _sounds, _checkUpdates, _openInBrowser, _openVideoInBrowser;

    /// <param name="applied">Called once the saved settings are to take effect.</param>
    public SettingsWindow(Action applied)
    {
        _applied = applied;
        var s = Strings.Current;
        var d = App.Settings.Data;
        Title = s.SettingsTitle;
        Width = 520;
        Height = 540;
        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        _language.SelectedItem = d.Language;
        _hotkey = Box(d.Hotkey);
        _hotkey.IsReadOnly = true;
        var hotkeyWarn = Text(s.SettingsHotkeyWarn);
        void ShowHotkeyWarn() => hotkeyWarn.Visibility =
            Enum.TryParse<Key>(_hotkey.Text, true, out var k) && k == Key.PrintScreen ? Visibility.Visible : Visibility.Collapsed;
        ShowHotkeyWarn();
        // The box takes the next key pressed in it.
        _hotkey.PreviewKeyDown += (_, e) =>
        {
            e.Handled = true;
            _hotkey.Text = (e.Key == Key.System ? e.SystemKey : e.Key).ToString();
            ShowHotkeyWarn();
        };
        _runAtStartup = Check(s.SettingsRunAtStartup, d.RunAtStartup);
        _sounds = Check(s.SettingsSounds, d.Sounds);
        _serverUrl = Box(d.ServerUrl);
        _checkUpdates = Check(s.UpdatesCheckOnStartup, d.CheckUpdatesOnStartup);
        var checkResult = Text("");
        var checkNow = Act(s.UpdatesCheckNow, async () =>
        {
            // A found update asks by itself.
            var r = await _updates.CheckNowAsync();
            checkResult.Text = r switch
            {
                UpdateCheckResult.UpToDate => s.UpdatesUpToDate,
                UpdateCheckResult.Failed => s.UpdatesCheckFailed,
                _ => "",
            };
            ShowPending();
        });
        ShowPending();

        _openInBrowser = Check(s.SettingsOpenInBrowser, d.OpenInBrowser);
        _saveFolder = Box(d.SaveFolder);
        var browse = Act(s.SettingsBrowse, () =>
        {
            var dlg = new Microsoft.Win32.OpenFolderDialog { InitialDirectory = _saveFolder.Text };
            if (dlg.ShowDialog(this) == true) _saveFolder.Text = dlg.FolderName;
        });
        _openVideoInBrowser = Check(s.SettingsOpenVideoInBrowser, d.OpenVideoInBrowser);
        _pxPerUnit = Box(d.RulerPxPerUnit?.ToString(CultureInfo.CurrentCulture));

        var tabs = new TabControl();
        tabs.Items.Add(Page(s.SettingsNavAccount, _account));
        tabs.Items.Add(Page(s.SettingsNavGeneral,
            Text(s.SettingsLanguage), _language,
            Text(s.SettingsHotkey), _hotkey, hotkeyWarn,
            _runAtStartup, _sounds,
            Text(s.SettingsApiUrl), _serverUrl,
            Heading(s.SettingsUpdates), _checkUpdates,
            Text(string.Format(s.UpdatesCurrent, UpdateService.CurrentVersion)), _pending, checkNow, checkResult));
        tabs.Items.Add(Page(s.SettingsNavScreenshots,
            _openInBrowser, Text(s.SettingsSaveFolder), _saveFolder, browse));
        tabs.Items.Add(Page(s.SettingsNavVideo, _openVideoInBrowser));
        tabs.Items.Add(Page(s.SettingsNavRulers, Text(s.SettingsRulerPxPerUnit), _pxPerUnit));

        var save = Act(s.SettingsSave, Save);
        save.HorizontalAlignment = HorizontalAlignment.Right;
        save.IsDefault = true;
        var root = new DockPanel { Margin = new Thickness(10) };
        DockPanel.SetDock(save, Dock.Bottom);
        root.Children.Add(save);
        root.Children.Add(tabs);
        Content = root;

        _ = ShowAccountAsync();
    }

    /// <summary>The account page: a log-in form while logged out, else the account and its plan.</summary>
    private async Task ShowAccountAsync()
    {
        var s = Strings.Current;
        var d = App.Settings.Data;
        // Null while logged out or offline; a session the server no longer renews logs out here.
        var account = await App.Api.GetAccountAsync();
        _account.Children.Clear();
        _account.Children.Add(Heading(s.SettingsAccount));

        if (string.IsNullOrEmpty(d.AccessToken))
        {
            var email = Box("");
            var password = new PasswordBox { Margin = new Thickness(0, 2, 0, 8) };
            _account.Children.Add(Text(s.SettingsAnonymous));
            _account.Children.Add(Text(s.SettingsEmail));
            _account.Children.Add(email);
            _account.Children.Add(Text(s.SettingsPassword));
            _account.Children.Add(password);
            _account.Children.Add(Act(s.SettingsLogin, async () =>
            {
                if (await App.Api.LoginAsync(email.Text.Trim(), password.Password))
                {
                    App.ShowBalloon("Calvotec", s.SettingsLoggedIn);
                    await ShowAccountAsync();
                }
                else password.Clear();
            }));
            return;
        }

        _account.Children.Add(Text(string.Format(s.SettingsLoggedInAs, account?.Email)));
        if (account is not null)
            _account.Children.Add(Text(account.IsPro
                ? string.Format(s.SettingsProUntil, account.ActiveUntil?.ToShortDateString())
                : s.SettingsFreeAccount));
        _account.Children.Add(Act(s.SettingsLogout, () =>
        {
            d.AccessToken = d.RefreshToken = null;
            App.Settings.Save();
            _ = ShowAccountAsync();
        }));
    }

    /// <summary>The version waiting to be installed, with its button, while there is one.</summary>
    private void ShowPending()
    {
        _pending.Children.Clear();
        if (App.Settings.Data.PendingUpdateVersion is not { } version) return;
        _pending.Children.Add(Text(string.Format(Strings.Current.UpdatesNewFound, version)));
        _pending.Children.Add(Act(Strings.Current.UpdatesUpdateNow, () => _ = _updates.InstallLatestAsync()));
    }

    private void Save()
    {
        var d = App.Settings.Data;
        if (d.RunAtStartup && _runAtStartup.IsChecked != true && !d.StartupWarned
            && StartupWarnWindow.Ask(this) == StartupWarnChoice.KeepOn)
            _runAtStartup.IsChecked = true;

        d.Language = _language.SelectedItem as string ?? d.Language;
        d.Hotkey = _hotkey.Text;
        d.RunAtStartup = _runAtStartup.IsChecked == true;
        d.Sounds = _sounds.IsChecked == true;
        d.ServerUrl = _serverUrl.Text.Trim();
        d.CheckUpdatesOnStartup = _checkUpdates.IsChecked == true;
        d.OpenInBrowser = _openInBrowser.IsChecked == true;
        d.SaveFolder = string.IsNullOrWhiteSpace(_saveFolder.Text) ? null : _saveFolder.Text.Trim();
        d.OpenVideoInBrowser = _openVideoInBrowser.IsChecked == true;
        // Empty is "not set"; only a number above zero is taken, as calibration takes it.
        if (string.IsNullOrWhiteSpace(_pxPerUnit.Text)) d.RulerPxPerUnit = null;
        else if (double.TryParse(_pxPerUnit.Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var px) && px > 0)
            d.RulerPxPerUnit = px;

        App.Settings.Save();
        _applied();
        Close();
    }

    private static TabItem Page(string header, params UIElement[] items)
    {
        var panel = new StackPanel { Margin = new Thickness(12) };
        foreach (var item in items) panel.Children.Add(item);
        return new TabItem { Header = header, Content = new ScrollViewer { Content = panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto } };
    }

    private static TextBlock Heading(string text) => new() { Text = text, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 8, 0, 6) };

    private static TextBlock Text(string text) => new() { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 2, 0, 2) };

    private static TextBox Box(string? text) => new() { Text = text ?? "", Margin = new Thickness(0, 2, 0, 8) };

    private static CheckBox Check(string caption, bool on) => new() { Content = caption, IsChecked = on, Margin = new Thickness(0, 4, 0, 4) };

    private static Button Act(string caption, Action click)
    {
        var b = new Button { Content = caption, Padding = new Thickness(10, 3, 10, 3), Margin = new Thickness(0, 4, 0, 4), HorizontalAlignment = HorizontalAlignment.Left };
        b.Click += (_, _) => click();
        return b;
    }
}
