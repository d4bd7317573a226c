namespace SpeechService.Web.Controllers
{
    /// <summary>
    /// Rest controller for SMTPServersControllerImpl
    /// </summary>
    public class SMTPServersController : Impl.RestControllers.Settings.SMTPServersControllerImpl
    {
    }
}
