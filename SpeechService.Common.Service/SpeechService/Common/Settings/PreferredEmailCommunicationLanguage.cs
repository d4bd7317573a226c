using System.Globalization;

namespace SpeechService.Common.Settings
{
    /// <summary>
    /// Checks the language of an admin recipient; the mails are built with a CultureInfo of it.
    /// </summary>
    public static class PreferredEmailCommunicationLanguage
    {
        public static bool IsValidLanguage(string language)
        {
            if (string.IsNullOrWhiteSpace(language))
            {
                return false;
            }

            try
            {
                return !CultureInfo.GetCultureInfo(language).Equals(CultureInfo.InvariantCulture);
            }
            catch (CultureNotFoundException)
            {
                return false;
            }
        }
    }
}
