namespace SpeechService.Common.Service.Controllers
{
    /// <summary>
    /// The role a user acts in at SpeechLive; the number is what the broker's role argument takes.
    /// </summary>
    public enum UserRole { Author = 1 };
}
