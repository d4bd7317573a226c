namespace SpeechService.Web.Controllers
{
    /// <summary>
    /// Rest controller for SpeechServiceControllerImpl
    /// </summary>
    public class SpeechServiceController : Impl.RestControllers.Settings.SpeechServiceControllerImpl
    {
    }
}
