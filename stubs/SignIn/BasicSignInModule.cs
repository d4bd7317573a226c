// A stand-in for Active Directory / Windows sign-in under IIS: checks HTTP Basic credentials against
// a users file (app setting SignIn.UsersFile, JSON: [{"user": "DOMAIN\\name", "password": "...",
// "displayName": "...", "groups": ["DOMAIN\\group", ...]}]) and signs the user in with those groups
// (IsInRole) and the display name (claim "displayName"). Requests without credentials stay anonymous;
// every 401 answer gets a Basic challenge.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;

namespace SignIn
{
    /// <summary>
    /// Hooks AuthenticateRequest and EndRequest. A Basic header is decoded as base64 UTF-8 and
    /// split at its first colon. The users file is reread on every request and matched by user name
    /// ignoring case and by exact password. Bad base64, no colon or no match ends the request with
    /// 401, while a match becomes a ClaimsPrincipal set on both the context and the thread.
    /// EndRequest adds the challenge.
    /// </summary>
    public class BasicSignInModule : IHttpModule
    {
        private const string Realm = "SpeechService";

        public void Init(HttpApplication application)
        {
            application.AuthenticateRequest += (sender, e) => Authenticate(((HttpApplication)sender).Context);
            application.EndRequest += (sender, e) => Challenge(((HttpApplication)sender).Context);
        }

        public void Dispose()
        {
        }

        private static void Authenticate(HttpContext context)
        {
            string header = context.Request.Headers["Authorization"];
            if (header == null || !header.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            string userName = null;
            string password = null;
            try
            {
                string credentials = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6).Trim()));
                int colon = credentials.IndexOf(':');
                if (colon > 0)
                {
                    userName = credentials.Substring(0, colon);
                    password = credentials.Substring(colon + 1);
                }
            }
            catch (FormatException)
            {
            }

            UserEntry user = userName == null ? null : LoadUsers().FirstOrDefault(u =>
                string.Equals(u.user, userName, StringComparison.OrdinalIgnoreCase) && u.password == password);
            if (user == null)
            {
                context.Response.StatusCode = 401;
                context.Response.Write("Invalid user name or password.");
                context.ApplicationInstance.CompleteRequest();
                return;
            }

            var identity = new ClaimsIdentity("Basic", ClaimTypes.Name, ClaimTypes.Role);
            identity.AddClaim(new Claim(ClaimTypes.Name, user.user));
            identity.AddClaim(new Claim("displayName", user.displayName ?? user.user));
            foreach (string group in user.groups ?? new List<string>())
            {
                identity.AddClaim(new Claim(ClaimTypes.Role, group));
            }

            var principal = new ClaimsPrincipal(identity);
            context.User = principal;
            Thread.CurrentPrincipal = principal;
        }

        private static void Challenge(HttpContext context)
        {
            if (context.Response.StatusCode == 401)
            {
                context.Response.AppendHeader("WWW-Authenticate", "Basic realm=\"" + Realm + "\"");
            }
        }

        private static List<UserEntry> LoadUsers()
        {
            string path = ConfigurationManager.AppSettings["SignIn.UsersFile"];
            if (string.IsNullOrEmpty(path))
            {
                return new List<UserEntry>();
            }

            if (!Path.IsPathRooted(path))
            {
                path = Path.Combine(HttpRuntime.AppDomainAppPath, path);
            }

            return new JavaScriptSerializer().Deserialize<List<UserEntry>>(File.ReadAllText(path)) ?? new List<UserEntry>();
        }

        private class UserEntry
        {
            public string user { get; set; }
            public string password { get; set; }
            public string displayName { get; set; }
            public List<string> groups { get; set; }
        }
    }
}
