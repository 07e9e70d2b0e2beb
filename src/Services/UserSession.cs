#nullable disable

namespace planet_tweaks.Services
{
    /// <summary>
    /// Identity model for a logged-in Planet Tweaks account.
    ///
    /// Guest-first by design: an unauthenticated user still owns a session
    /// (IsGuest = true) so the app never has a null-session code path. Firebase
    /// login upgrades the same object in place (IsGuest = false).
    /// </summary>
    public sealed class UserSession
    {
        /// <summary>True once a real (non-guest) Firebase account is authenticated.</summary>
        public bool IsLoggedIn { get; set; }

        /// <summary>True when running without an account (local-only, flows disabled).</summary>
        public bool IsGuest { get; set; } = true;

        /// <summary>True once the first-launch onboarding wizard has been completed.</summary>
        public bool HasCompletedOnboarding { get; set; }

        /// <summary>Display tag; also used as the competitive-team identifier.</summary>
        public string GamerTag { get; set; } = "PlanetGamer";

        /// <summary>Preset avatar id ("planet" default, or a built-in icon key).</summary>
        public string AvatarId { get; set; } = "planet";

        /// <summary>Absolute path to a copied custom avatar image, or empty when using a preset.</summary>
        public string CustomAvatarPath { get; set; } = string.Empty;

        /// <summary>Firebase account email (empty for guests).</summary>
        public string Email { get; set; } = string.Empty;

        /// <summary>Firebase UID (localId) — stable cloud identity for settings/presence.</summary>
        public string LocalId { get; set; } = string.Empty;

        /// <summary>Short-lived Firebase ID token; refreshed via <see cref="RefreshToken"/>.</summary>
        public string IdToken { get; set; } = string.Empty;

        /// <summary>Long-lived Firebase refresh token used to silently restore the session.</summary>
        public string RefreshToken { get; set; } = string.Empty;
    }

    /// <summary>
    /// Result of a login/registration attempt. Connector-safe errors:
    /// callers can show <see cref="ErrorMessage"/> verbatim without leaking internals.
    /// </summary>
    public sealed class AuthResult
    {
        /// <summary>
        /// Ok always carries a Session and a null ErrorMessage; Fail carries an ErrorMessage and a
        /// null Session, so callers check Success before using either.
        /// </summary>
        public bool Success { get; init; }
        public string ErrorMessage { get; init; }
        public UserSession Session { get; init; }

        public static AuthResult Ok(UserSession session) =>
            new AuthResult { Success = true, Session = session };

        /// <summary>
        /// The error text is stored as given, so callers must pass text that is fit to show to the
        /// user.
        /// </summary>
        public static AuthResult Fail(string error) =>
            new AuthResult { Success = false, ErrorMessage = error };
    }
}
