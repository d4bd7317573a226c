using System.Security.Claims;
using System.Security.Principal;
using System.Threading;
using System.Web;
using Zentevik.GALNENIA.SpeechExec;

namespace Enterprise.ServiceCommon.Authentication
{
    /// <summary>
    /// Reads the Windows (AD) user that the host signed in for the current request.
    /// </summary>
    public class ADAuthenticationHelper
    {
        /// <summary>
        /// Claim type of the AD display name.
        /// </summary>
        public const string DisplayNameClaimType = "displayName";

        private static IPrincipal CurrentPrincipal => HttpContext.Current?.User ?? Thread.CurrentPrincipal;

        /// <summary>
        /// True when the request carries a signed in user.
        /// </summary>
        public bool AuthenticateUser()
        {
            Trace.LogEnter(nameof(ADAuthenticationHelper), nameof(AuthenticateUser));

            IIdentity identity = CurrentPrincipal?.Identity;
            return identity != null && identity.IsAuthenticated && !string.IsNullOrEmpty(identity.Name);
        }

        /// <summary>
        /// The login (DOMAIN\user) of the signed in user.
        /// </summary>
        public string GetWindowsUserName()
        {
            return CurrentPrincipal?.Identity?.Name;
        }

        /// <summary>
        /// The display name of the signed in user, or the login when it has none.
        /// </summary>
        public string GetFriendlyNameFromUserPrincipal()
        {
            Trace.LogEnter(nameof(ADAuthenticationHelper), nameof(GetFriendlyNameFromUserPrincipal));

            string displayName = (CurrentPrincipal as ClaimsPrincipal)?.FindFirst(DisplayNameClaimType)?.Value;
            return string.IsNullOrEmpty(displayName) ? GetWindowsUserName() : displayName;
        }
    }
}
