using System;
using System.Globalization;
using System.Windows.Forms;

namespace drasaTro
{
    /// <summary>
    /// Registration gate for features until <see cref="REGISTERED_FEATURE_EXPIRATION_DATE"/>.
    /// <see cref="RegistrationGrantKind"/> defines how a registered grant was obtained.
    /// </summary>
    internal static class FeatureGate
    {
        /// <summary>After this date, registered-only features are locked.</summary>
        public static readonly DateTime REGISTERED_FEATURE_EXPIRATION_DATE = new DateTime(2027, 9, 4);

        /// <summary>
        /// This length is also used when ApplyGrant gets fewer than 1 day.
        /// </summary>
        public const int GrantDurationDays = 30;

        /// <summary>
        /// These are stored value names, so renaming them stops existing grants from being read.
        /// </summary>
        private const string RegUntilUtc = "registeredUntilUtc";
        private const string RegGrantKind = "registeredGrantKind";

        /// <summary>
        /// Development override: when <see langword="true"/>, every user is treated as registered.
        /// </summary>
        internal static bool DummyTreatAsRegistered = true;

        /// <summary>True while the stored grant is still in the future (UTC clock vs expiry).</summary>
        public static bool HasActiveGrant()
        {
            // This returns before the registry is read. TryUseRegisteredFeature still applies the
            // expiry date check first.
            if (DummyTreatAsRegistered)
            {
                return true;
            }

            string raw = vxFormUtil.ReadOneItemFromRegistry(RegUntilUtc, null);
            if (string.IsNullOrEmpty(raw))
            {
                return false;
            }

            // The first parse treats text without an offset as UTC. The fallback keeps whatever
            // kind round-trip parsing yields. ApplyGrant writes "o" text ending in Z, which the
            // first parse reads as UTC.
            if (!DateTime.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime until)
                && !DateTime.TryParse(raw, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out until))
            {
                return false;
            }

            // SpecifyKind relabels the value without shifting the clock time.
            if (until.Kind != DateTimeKind.Utc)
            {
                until = DateTime.SpecifyKind(until, DateTimeKind.Utc);
            }

            // A grant whose end equals the current instant counts as expired.
            return DateTime.UtcNow < until;
        }

        /// <summary>
        /// Applies a new grant of <paramref name="days"/> from <see cref="DateTime.UtcNow"/>.
        /// </summary>
        public static void ApplyGrant(RegistrationGrantKind kind, int days = GrantDurationDays)
        {
            // None writes nothing, so any stored grant is left as it was.
            if (kind == RegistrationGrantKind.None)
            {
                return;
            }

            if (days < 1)
            {
                days = GrantDurationDays;
            }

            // For example, 30 days from the current UTC instant, stored to the tick.
            DateTime until = DateTime.UtcNow.AddDays(days);
            vxFormUtil.WriteOneItemToRegistry(RegUntilUtc, until.ToString("o", CultureInfo.InvariantCulture));
            // The kind is stored as its integer value, so renumbering RegistrationGrantKind
            // changes the meaning of stored values.
            vxFormUtil.WriteOneItemToRegistry(RegGrantKind, ((int)kind).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// This always shows a notice and returns false. No grant is written.
        /// </summary>
        public static bool TryGrantFromEmailOtp(IWin32Window owner, string email, string otp)
        {
            ShowNotWiredDialog(owner, "Email + OTP registration is not implemented yet.");
            return false;
        }

        public static bool TryGrantFromSocialShare(IWin32Window owner, string shareUrl)
        {
            ShowNotWiredDialog(owner, "Social-share registration is not implemented yet.");
            return false;
        }

        /// <summary>
        /// Feature gate by date and grant (see <see cref="HasActiveGrant"/>).
        /// </summary>
        /// <param name="owner">Parent window for the dialog; use <c>this</c> from forms, or <see langword="null"/> for a ownerless dialog.</param>
        /// <param name="featureId">Optional id (menu name) for the message; may be <see langword="null"/> or empty.</param>
        /// <returns>True if the feature may run now; false if locked.</returns>
        public static bool TryUseRegisteredFeature(IWin32Window owner, string featureId)
        {
            // Expiration date for registered-only features (date-only calendar compare).
            DateTime exp = REGISTERED_FEATURE_EXPIRATION_DATE.Date;
            // This counts local calendar days. The day before expiry gives 1, and the expiry day
            // gives 0, so the feature still runs that day. The following day gives -1 and locks
            // it.
            int daysUntilExpiry = (exp - DateTime.Today).Days;

            // Past the gate date: no feature unlock — warn and lock.
            if (daysUntilExpiry < 0)
            {
                string expS = exp.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                MessageBox.Show(
                    owner,
                    "This feature has been expired on "
                    + expS
                    + "\n\nTính năng này đã hết hạn vào "
                    + expS,
                    "Feature requiring registration | Tính năng cần đăng ký",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
                return false;
            }

            // Date still valid but no grant yet — tell the user to register.
            if (!HasActiveGrant())
            {
                ShowRegistrationRequiredDialog(owner, featureId);
                return false;
            }

            // Registered and within the date window: informational banner (not a prompt) and proceed.
            string expF = exp.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // Every successful call shows this modal box before returning true, so callers block
            // until it is dismissed.
            MessageBox.Show(
                owner,
                "This feature will expire on "
                + expF
                + " ("
                + daysUntilExpiry.ToString()
                + " days left)"
                + "\n\nTính năng này sẽ hết hạn vào "
                + expF
                + " (còn "
                + daysUntilExpiry.ToString()
                + " ngày)",
                "Feature requiring registration | Tính năng cần đăng ký",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
            return true;
        }

        /// <summary>
        /// Tells the user how to obtain a registered grant.
        /// </summary>
        /// <param name="owner">Owner for modal; <see langword="null"/> is fine.</param>
        /// <param name="featureId">When non-empty, shown as the feature name in the body text.</param>
        public static void ShowRegistrationRequiredDialog(IWin32Window owner, string featureId = null)
        {
            string target = string.IsNullOrEmpty(featureId)
                ? "This feature"
                : ("This feature (" + featureId + ")");

            MessageBox.Show(
                owner,
                target
                + " (*) requires a Registered grant ("
                + GrantDurationDays.ToString()
                + " days)."
                + "\n\nPlanned ways to register:"
                + "\n1. Email + one-time password (OTP)."
                + "\n2. Share a link of our choosing on Facebook or Zalo, send back that post URL; we will check that the share is valid, then grant access."
                + "\n\nRegistration is not wired yet. See Help → Register."
                + "\n\n"
                + "Tính năng (*) cần quyền Đăng ký ("
                + GrantDurationDays.ToString()
                + " ngày)."
                + "\nDự kiến: (1) email + OTP, hoặc (2) chia sẻ link trên Facebook/Zalo rồi gửi URL bài đăng để xác nhận."
                + "\nChưa kết nối đăng ký. Xem Help → Register.",
                "Register (*)",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        private static void ShowNotWiredDialog(IWin32Window owner, string detail)
        {
            MessageBox.Show(
                owner,
                detail
                + "\n\n"
                + "See Help → Register."
                + "\n\n"
                + detail
                + " Xem Help → Register.",
                "Register (*)",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }
    }

    /// <summary>How a registered grant was obtained. Stored as its int value (registeredGrantKind).</summary>
    internal enum RegistrationGrantKind
    {
        None = 0
    }
}
