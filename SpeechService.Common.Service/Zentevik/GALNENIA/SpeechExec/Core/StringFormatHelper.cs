using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace Zentevik.GALNENIA.SpeechExec.Core
{
    /// <summary>
    /// Fills named placeholders written as {Name} in a text.
    /// </summary>
    public class StringFormatHelper
    {
        /// <summary>
        /// Replaces each {Name} with its item's value; a resource-ID item is looked up in the given
        /// culture first. Placeholders without an item stay as they are.
        /// </summary>
        public string Format(string text, Dictionary<string, EmailPlaceholderItem> placeholders, ResourceManager resourceManager, CultureInfo culture)
        {
            if (text == null || placeholders == null)
            {
                return text;
            }
            foreach (KeyValuePair<string, EmailPlaceholderItem> placeholder in placeholders)
            {
                string value = placeholder.Value?.Value ?? "";
                if (placeholder.Value != null && placeholder.Value.IsResourceID && resourceManager != null)
                {
                    value = resourceManager.GetString(value, culture) ?? value;
                }
                text = text.Replace("{" + placeholder.Key + "}", value);
            }
            return text;
        }
    }
}
