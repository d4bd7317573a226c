namespace SpeechService.Web.Controllers
{
    /// <summary>
    /// Rest controller for EmailSettingsControllerImpl
    /// </summary>
    public class EmailSettingsController : Impl.RestControllers.Settings.EmailSettingsControllerImpl
    {
    }
}
