namespace SpeechService.Web.Controllers
{
    /// <summary>
    /// Rest controller for SEERootControllerImpl
    /// </summary>
    public class SEERootController : Impl.RestControllers.Settings.SEERootControllerImpl
    {
    }
}
