namespace SpeechService.Common.Service.Controllers
{
    /// <summary>
    /// The SpeechLive user a regional service call is made for. Password holds the stored,
    /// encrypted form.
    /// </summary>
    public class UserAccount
    {
        public UserAccount(int accountID, string email, string password, UserRole role)
        {
            AccountID = accountID;
            Email = email;
            Password = password;
            Role = role;
        }

        public int AccountID { get; private set; }
        public string Email { get; private set; }
        public string Password { get; private set; }
        public UserRole Role { get; private set; }
    }
}
