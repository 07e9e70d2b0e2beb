using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using planet_tweaks.Services;

namespace planet_tweaks;

/// <summary>
/// The account: the sidebar card, and the sign-in / sign-up modal over the window.
/// </summary>
public partial class MainWindow
{
    /// <summary>
    /// The emoji of a preset avatar id (the ids the built-in profiles use); any other id shows the
    /// planet.
    /// </summary>
    private string GetAvatarEmoji(string id) => id switch
    {
        "fire" => "🔥",
        "gemini" => "♊",
        "brodie" => "😎",
        _ => "🪐"
    };

    /// <summary>
    /// Shows the session in the sidebar: the custom picture when its file loads, otherwise the
    /// preset emoji, then the gamer tag and whether the profile is synced.
    /// </summary>
    private void UpdateAccountSidebarUI()
    {
        var session = FirebaseAuthService.Instance.CurrentSession;
        SidebarAvatarImg.Visibility = Visibility.Collapsed;
        SidebarAvatarEmoji.Visibility = Visibility.Visible;
        SidebarAvatarEmoji.Text = GetAvatarEmoji(session.AvatarId);
        if (!string.IsNullOrWhiteSpace(session.CustomAvatarPath) && File.Exists(session.CustomAvatarPath))
        {
            try
            {
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad reads the file now and lets it go, so a later reset can replace it.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.UriSource = new Uri(session.CustomAvatarPath);
                bitmap.EndInit();
                SidebarAvatarImg.Source = bitmap;
                SidebarAvatarImg.Visibility = Visibility.Visible;
                SidebarAvatarEmoji.Visibility = Visibility.Collapsed;
            }
            catch
            {
                // An unreadable picture keeps the emoji.
            }
        }
        SidebarGamerTag.Text = string.IsNullOrWhiteSpace(session.GamerTag) ? "PlanetGamer" : session.GamerTag;
        SidebarAccountBadge.Text = session.IsLoggedIn ? "CLOUD SYNCED" : "GUEST";
    }

    private void OpenAccountModal(bool signUpMode)
    {
        isAuthSignUpMode = signUpMode;
        ApplyAuthModeTexts();

        var session = FirebaseAuthService.Instance.CurrentSession;
        ActiveProfileCardStack.Visibility = session.IsLoggedIn ? Visibility.Visible : Visibility.Collapsed;
        ModalActiveAvatarEmoji.Text = GetAvatarEmoji(session.AvatarId);
        ModalActiveGamerTag.Text = session.GamerTag;
        ModalActiveEmail.Text = session.IsLoggedIn ? session.Email : "Offline guest profile";
        ModalActiveSyncStatus.Text = session.IsLoggedIn ? "☁ CLOUD SYNCED" : "GUEST · NOT SYNCED";

        _isUpdatingAccountGamerTagUI = true;
        try
        {
            AccountGamerTagInput.Text = session.GamerTag;
        }
        finally
        {
            _isUpdatingAccountGamerTagUI = false;
        }
        AccountEmailInput.Text = session.Email;
        AccountPasswordInput.Clear();
        AccountPasswordVisibleInput.Text = string.Empty;
        AccountModalMessage.Text = string.Empty;
        AccountModalMessage.Visibility = Visibility.Collapsed;
        AccountProfileModal.Visibility = Visibility.Visible;
    }

    /// <summary>
    /// Sets the form's texts for isAuthSignUpMode; only sign-up asks for a gamer tag.
    /// </summary>
    private void ApplyAuthModeTexts()
    {
        AuthModalTitle.Text = isAuthSignUpMode ? "Create Account" : "Sign In";
        AuthModalSubtitle.Text = isAuthSignUpMode
            ? "Pick a gamer tag and sync your profile across every PC."
            : "Sign in to sync your gamer tag and avatar to the cloud.";
        AuthPrimarySubmitBtn.Content = isAuthSignUpMode ? "Create Account" : "Sign In";
        AuthSwitchPromptText.Text = isAuthSignUpMode ? "Already have an account?" : "No account yet?";
        AuthSwitchActionText.Text = isAuthSignUpMode ? "Sign in" : "Create one";
        AuthGamerTagGroup.Visibility = isAuthSignUpMode ? Visibility.Visible : Visibility.Collapsed;
    }

    private void ShowAccountModalMessage(string text, bool isError)
    {
        AccountModalMessage.Text = text;
        AccountModalMessage.Foreground = (Brush)FindResource(isError ? "ErrorBrush" : "AccentBrush");
        AccountModalMessage.Visibility = Visibility.Visible;
    }

    /// <summary>The password from whichever of the two boxes is showing.</summary>
    private string ReadAccountPassword() =>
        AccountPasswordVisibleInput.Visibility == Visibility.Visible ? AccountPasswordVisibleInput.Text : AccountPasswordInput.Password;

    private void CompleteAccountSignIn(AuthResult result)
    {
        if (!result.Success)
        {
            ShowAccountModalMessage(result.ErrorMessage, true);
            return;
        }
        AccountProfileModal.Visibility = Visibility.Collapsed;
        UpdateAccountSidebarUI();
        RenderSettings();
        ShowNotification($"✓ Signed in as {result.Session.GamerTag}. Profile synced to the cloud.", true);
    }

    private async void AuthPrimarySubmit_Click(object sender, RoutedEventArgs e)
    {
        var auth = FirebaseAuthService.Instance;
        string email = AccountEmailInput.Text;
        string password = ReadAccountPassword();
        AuthPrimarySubmitBtn.IsEnabled = false;
        ShowAccountModalMessage(isAuthSignUpMode ? "Creating your account..." : "Signing in...", false);
        try
        {
            AuthResult result;
            if (isAuthSignUpMode)
            {
                string tag = AccountGamerTagInput.Text.Trim();
                if (string.IsNullOrWhiteSpace(tag)) tag = auth.CurrentSession.GamerTag;
                result = await auth.SignUpAsync(email, password, tag, auth.CurrentSession.AvatarId);
            }
            else
            {
                result = await auth.SignInAsync(email, password);
            }
            CompleteAccountSignIn(result);
        }
        finally
        {
            AuthPrimarySubmitBtn.IsEnabled = true;
        }
    }

    private async void AccountGoogleSignIn_Click(object sender, RoutedEventArgs e)
    {
        AccountGoogleSignInBtn.IsEnabled = false;
        ShowAccountModalMessage("Finish signing in with Google in your browser...", false);
        try
        {
            CompleteAccountSignIn(await FirebaseAuthService.Instance.SignInWithGoogleBrowserAsync());
        }
        finally
        {
            AccountGoogleSignInBtn.IsEnabled = true;
        }
    }

    private async void AccountForgotPassword_Click(object sender, RoutedEventArgs e)
    {
        string email = AccountEmailInput.Text.Trim();
        if (string.IsNullOrWhiteSpace(email) || !email.Contains('@'))
        {
            ShowAccountModalMessage("Enter your account email first, then ask for the reset link.", true);
            return;
        }
        AccountForgotPasswordBtn.IsEnabled = false;
        bool sent = await FirebaseAuthService.Instance.SendPasswordResetAsync(email);
        AccountForgotPasswordBtn.IsEnabled = true;
        ShowAccountModalMessage(sent ? $"Password reset link sent to {email}." : "Could not send the reset link. Check your connection and try again.", !sent);
    }

    private void AuthSwitchMode_Click(object sender, RoutedEventArgs e)
    {
        isAuthSignUpMode = !isAuthSignUpMode;
        ApplyAuthModeTexts();
        AccountModalMessage.Visibility = Visibility.Collapsed;
    }

    private void TogglePasswordVisibility_Click(object sender, RoutedEventArgs e)
    {
        // The two boxes share one cell; the text moves over to the one being shown.
        if (AccountPasswordInput.Visibility == Visibility.Visible)
        {
            AccountPasswordVisibleInput.Text = AccountPasswordInput.Password;
            AccountPasswordInput.Visibility = Visibility.Collapsed;
            AccountPasswordVisibleInput.Visibility = Visibility.Visible;
        }
        else
        {
            AccountPasswordInput.Password = AccountPasswordVisibleInput.Text;
            AccountPasswordVisibleInput.Visibility = Visibility.Collapsed;
            AccountPasswordInput.Visibility = Visibility.Visible;
        }
    }

    private void AccountContinueAsGuest_Click(object sender, RoutedEventArgs e)
    {
        FirebaseAuthService.Instance.ContinueAsGuest(AccountGamerTagInput.Text.Trim());
        AccountProfileModal.Visibility = Visibility.Collapsed;
        UpdateAccountSidebarUI();
        RenderSettings();
        ShowNotification("Continuing as an offline guest.", true);
    }

    private void CloseAccountModal_Click(object sender, RoutedEventArgs e) => AccountProfileModal.Visibility = Visibility.Collapsed;

    private void AccountGamerTagInput_TextChanged(object sender, TextChangedEventArgs e)
    {
        if (_isUpdatingAccountGamerTagUI) return;
        string tag = AccountGamerTagInput.Text.Trim();
        ModalActiveGamerTag.Text = string.IsNullOrWhiteSpace(tag) ? "PlanetGamer" : tag;
    }
}
