/*
 * Attached through ClientEndpointBehavior, it runs on the client before each request and writes
 * the user's fields as SOAP headers. Replies pass through untouched.
 */
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;

namespace SpeechService.Common.Service.Controllers
{
    /// <summary>
    /// Adds the account header (account ID, e-mail, decrypted password, role) that the regional
    /// service checks to every request.
    /// </summary>
    public class ClientMessageInspector : IClientMessageInspector
    {
        public const string HeaderNamespace = "urn:SELive:UserAccount";
        public const string AccountIDHeader = "AccountID";
        public const string EmailHeader = "Email";
        public const string PasswordHeader = "Password";
        public const string RoleHeader = "Role";

        private readonly UserAccount _userAccount;

        public ClientMessageInspector(UserAccount userAccount)
        {
            _userAccount = userAccount;
        }

        public object BeforeSendRequest(ref Message request, IClientChannel channel)
        {
            request.Headers.Add(MessageHeader.CreateHeader(AccountIDHeader, HeaderNamespace, _userAccount.AccountID));
            request.Headers.Add(MessageHeader.CreateHeader(EmailHeader, HeaderNamespace, _userAccount.Email));
            // The stored Password goes through Encryption.I.DecryptString on each send rather than
            // once in the constructor, so the UserAccount keeps its stored value.
            request.Headers.Add(MessageHeader.CreateHeader(PasswordHeader, HeaderNamespace, Encryption.I.DecryptString(_userAccount.Password)));
            // Role is sent as its integer value, so the receiving side must use the same enum
            // numbering.
            request.Headers.Add(MessageHeader.CreateHeader(RoleHeader, HeaderNamespace, (int)_userAccount.Role));
            // Returning null means AfterReceiveReply gets no correlation state, which it does not
            // use.
            return null;
        }

        public void AfterReceiveReply(ref Message reply, object correlationState)
        {
        }
    }
}
