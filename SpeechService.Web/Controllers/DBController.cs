namespace SpeechService.Web.Controllers
{
    /// <summary>
    /// Rest controller for DBControllerImpl
    /// </summary>
    public class DBController : Impl.RestControllers.Settings.DBControllerImpl
    {
    }
}
