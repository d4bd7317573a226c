namespace SpeechService.Web.Controllers
{
    /// <summary>
    /// Rest controller for LiveAccountsControllerImpl
    /// </summary>
    public class LiveAccountsController : Impl.RestControllers.Settings.LiveAccountsControllerImpl
    {
    }
}
