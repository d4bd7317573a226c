namespace SpeechService.Web.Controllers
{
    /// <summary>
    /// Rest controller for DBTestsControllerImpl
    /// </summary>
    public class DBTestsController : Impl.RestControllers.Settings.Testing.DBTestsControllerImpl
    {
    }
}
