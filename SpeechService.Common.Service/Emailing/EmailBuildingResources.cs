/*
 * Holds what is needed to build one email: a sender address, resource IDs for subject and body,
 * optional placeholder values and an optional attachment. The two query methods report whether an
 * attachment is set and whether any placeholder values exist.
 */
using System.Collections.Generic;
using System.Linq;

using Zentevik.GALNENIA.SpeechExec.Core;

namespace SpeechService.Common.Service.Emailing
{
    public class EmailBuildingResources
    {
        public string SenderAddress { get; set; }
        public string SubjectResourceID { get; set; }
        public string BodyResourceID { get; set; }
        public Dictionary<string, EmailPlaceholderItem> PlaceholderNameToReplaceValueMapping { get; set; }
        public EmailAttachment Attachment { get; set; }

        /// <summary>
        /// Leaves every property null, so both query methods return false until the properties are
        /// set.
        /// </summary>
        public EmailBuildingResources() { }
        /// <summary>
        /// The placeholder values are taken as plain text, not as resource IDs.
        /// </summary>
        public EmailBuildingResources(string senderAddress, string emailSubjectResourceID, string emailBodyResourceID, Dictionary<string, string> placeholderNameToReplaceValueMapping = null, EmailAttachment emailAttachment = null)
        {
            SenderAddress = senderAddress;
            // With no mapping given, ?. leaves this null. Otherwise ToDictionary builds a new
            // dictionary with the default key comparer, so later edits to the caller's dictionary
            // do not reach this object.
            PlaceholderNameToReplaceValueMapping = placeholderNameToReplaceValueMapping?.ToDictionary(p => p.Key, p => new EmailPlaceholderItem(p.Value, false));
            SubjectResourceID = emailSubjectResourceID;
            BodyResourceID = emailBodyResourceID;
            Attachment = emailAttachment;
        }

        public bool HasAttachment()
        {
            if(Attachment != null)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// An empty mapping counts the same as null, so resource strings are then sent unformatted.
        /// </summary>
        public bool NeedToReplacePlaceholders()
        {
            if (PlaceholderNameToReplaceValueMapping != null && PlaceholderNameToReplaceValueMapping.Count > 0)
            {
                return true;
            }
            return false;
        }
    }
}
