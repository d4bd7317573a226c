using System.Collections.Generic;

namespace SpeechService.Common.Settings
{
    /// <summary>
    /// The connected SpeechLive accounts (setting "Accounts.SpeechLiveAccounts").
    /// </summary>
    public class AccountSettings
    {
        public const string PasswordPlaceholder = "\n\n\n\n\n\n\n\n\n\n\n\n\n\n\n";

        public List<SpeechLiveAccount> SpeechLiveAccounts { get; set; } = new List<SpeechLiveAccount>();

        /// <summary>
        /// Hides every stored password before the settings are sent out; empty ones stay empty.
        /// </summary>
        public void ReplacePasswordsWithPlaceholder()
        {
            foreach (SpeechLiveAccount account in SpeechLiveAccounts)
            {
                if (!string.IsNullOrEmpty(account.Password))
                {
                    account.Password = PasswordPlaceholder;
                }
            }
        }
    }
}
