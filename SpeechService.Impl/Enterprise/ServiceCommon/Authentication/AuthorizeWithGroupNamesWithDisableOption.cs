/*
 * Reads the named disable setting on every request; when it parses as true the request passes, and
 * otherwise the group check of AuthorizeWithGroupNames decides.
 */
using System.Configuration;
using System.Web.Http.Controllers;
using Zentevik.GALNENIA.SpeechExec;

namespace Enterprise.ServiceCommon.Authentication
{
    /// <summary>
    /// As <see cref="AuthorizeWithGroupNames"/>, but every request is let through while the named
    /// disable app setting is "true".
    /// </summary>
    public class AuthorizeWithGroupNamesWithDisableOption : AuthorizeWithGroupNames
    {
        private readonly string _disableAppSettingName;

        public AuthorizeWithGroupNamesWithDisableOption(string groupsAppSettingName, string disableAppSettingName)
            : base(groupsAppSettingName)
        {
            _disableAppSettingName = disableAppSettingName;
        }

        protected override bool IsAuthorized(HttpActionContext actionContext)
        {
            Trace.LogEnter(nameof(AuthorizeWithGroupNamesWithDisableOption), nameof(IsAuthorized));

            // TryParse ignores case and surrounding whitespace, and a missing, empty or other
            // value leaves isDisabled false, so only "true" disables the check.
            bool.TryParse(ConfigurationManager.AppSettings[_disableAppSettingName], out bool isDisabled);
            // Short-circuits: when the check is disabled, the base group check is never called.
            return isDisabled || base.IsAuthorized(actionContext);
        }
    }
}
