namespace SpeechService.Web.Controllers
{
    /// <summary>
    /// Rest controller for EmailTestsControllerImpl
    /// </summary>
    public class EmailTestsController : Impl.RestControllers.Settings.Testing.EmailTestsControllerImpl
    {
    }
}
