using System;
using Zentevik.GALNENIA.SpeechExec;

namespace Enterprise.ServiceCommon.Helper
{
    /// <summary>
    /// Creates incident numbers that tie an error answer to its log entry.
    /// </summary>
    public static class IncidentHelper
    {
        /// <summary>
        /// Creates a new incident number (UTC time stamp and a random part) and logs it.
        /// </summary>
        public static string CreateIncidentNumber()
        {
            Trace.LogEnter(nameof(IncidentHelper), nameof(CreateIncidentNumber));

            string incidentNumber = DateTime.UtcNow.ToString("yyyyMMddHHmmss") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8).ToUpperInvariant();
            Trace.LogError("Incident number: " + incidentNumber);
            return incidentNumber;
        }
    }
}
