namespace SpeechService.Web.Controllers
{
    /// <summary>
    /// Rest controller for ConfigControllerImpl
    /// </summary>
    public class ConfigController : Impl.RestControllers.Settings.ConfigControllerImpl
    {
    }
}
