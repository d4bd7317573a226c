using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using SpeechService.Common.Communication.Responses;
using SpeechService.Common.Service.DataAccess.Repositories;
using SpeechService.Common.Service.Model;
using SpeechService.Common.Service.Model.Data;
using SpeechService.Common.Settings;
using SpeechService.Common.Settings.Validation;

namespace SpeechService.Tests.Configuration
{
    /// <summary>
    /// Shared pieces of the configuration tests: reading settings back and reading sink mails.
    /// </summary>
    public static class ConfigSupport
    {
        /// <summary>
        /// What clients send (and GET /config gives) in place of an unchanged password.
        /// </summary>
        public const string Placeholder = "\n\n\n\n\n\n\n\n\n\n\n\n\n\n\n";

        public static ESSSettings GetConfig()
        {
            HttpResponseMessage response = Stack.Send(HttpMethod.Get, "config");
            return JsonConvert.DeserializeObject<ESSSettings>(JsonConvert.DeserializeObject<SpeechServiceResponse>(response.Body()).JsonPayload);
        }

        /// <summary>
        /// The step results of a 200 validation answer or a 466 validation error, as "Step:result" texts.
        /// </summary>
        public static string[] Steps(HttpResponseMessage response)
        {
            ValidationResult result = JsonConvert.DeserializeAnonymousType(response.Body(), new { ValidationResult = (ValidationResult)null }).ValidationResult;
            return result.ValidationStepResults.Select(r => r.ValidationStep + ":" + r.ValidationStepResult).ToArray();
        }

        public static string Setting(string name)
        {
            using (Entities entities = new ModelHelper().GetDBContext())
            {
                return new SettingRepository(entities).GetSettingValue(name);
            }
        }

        public static void SetSetting(string name, string value)
        {
            using (Entities entities = new ModelHelper().GetDBContext())
            {
                SettingRepository repository = new SettingRepository(entities);
                repository.SetSettingValue(name, value);
                repository.SaveChanges();
            }
        }

        /// <summary>
        /// The decoded subject of a raw mail (encoded words in Q or B form).
        /// </summary>
        public static string Subject(string rawMail)
        {
            string header = Regex.Match(rawMail.Replace("\r\n ", " ").Replace("\r\n\t", " "), @"^Subject: (.*)$", RegexOptions.Multiline).Groups[1].Value.TrimEnd('\r');
            return Regex.Replace(Regex.Replace(header, @"\?=\s+=\?", "?==?"), @"=\?utf-8\?([QB])\?([^?]*)\?=", m => Encoding.UTF8.GetString(m.Groups[1].Value.ToUpper() == "B"
                ? Convert.FromBase64String(m.Groups[2].Value)
                : Regex.Split(m.Groups[2].Value.Replace('_', ' '), "(=[0-9A-F]{2})").Where(p => p.Length > 0).SelectMany(p => p[0] == '=' ? new[] { Convert.ToByte(p.Substring(1), 16) } : Encoding.ASCII.GetBytes(p)).ToArray()),
                RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The text of a raw mail's first base64 part (Mono's SmtpClient sends text as base64).
        /// </summary>
        public static string Body(string rawMail)
        {
            Match part = Regex.Match(rawMail, @"content-transfer-encoding: base64\r\n(?:.+\r\n)*\r\n((?:.+\r\n)+)", RegexOptions.IgnoreCase);
            return Encoding.UTF8.GetString(Convert.FromBase64String(part.Groups[1].Value.Replace("\r\n", "")));
        }
    }
}
