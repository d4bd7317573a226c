/*
 * Web API authorization filter: the constructor stores an app setting key, and each request check
 * reads that setting, splits it into group names and admits the authenticated principal only if
 * IsInRole matches one of them. A denial by group is logged as a warning.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Controllers;
using Zentevik.GALNENIA.SpeechExec;

namespace Enterprise.ServiceCommon.Authentication
{
    /// <summary>
    /// Lets a request through only when its user is in one of the AD groups that the named app setting
    /// lists (separated by ',' or ';'). No group configured means nobody is authorized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = true)]
    public class AuthorizeWithGroupNames : AuthorizeAttribute
    {
        /// <summary>
        /// Holds the setting key, not the group list; the list is looked up on every request.
        /// </summary>
        private readonly string _groupsAppSettingName;

        public AuthorizeWithGroupNames(string groupsAppSettingName)
        {
            _groupsAppSettingName = groupsAppSettingName;
        }

        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            Trace.LogEnter(nameof(AuthorizeWithGroupNames), nameof(IsAuthorized), "setting: {0}", _groupsAppSettingName);

            var principal = actionContext.ControllerContext.RequestContext.Principal;
            // Missing or unauthenticated principals are rejected before the setting is read, and
            // without a warning.
            if (principal == null || principal.Identity == null || !principal.Identity.IsAuthenticated)
            {
                return false;
            }

            // Example: "GroupA; GroupB,, " gives ["GroupA","GroupB"]; entries of only spaces
            // survive the split but fail the length check after Trim.
            string[] groups = (ConfigurationManager.AppSettings[_groupsAppSettingName] ?? string.Empty)
                .Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(g => g.Trim())
                .Where(g => g.Length > 0)
                .ToArray();

            // Any stops at the first matching group.
            bool isAuthorized = groups.Any(principal.IsInRole);
            if (!isAuthorized)
            {
                Trace.LogWarning($"User {principal.Identity.Name} is in none of the groups of {_groupsAppSettingName}.");
            }

            return isAuthorized;
        }
    }
}
