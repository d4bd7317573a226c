namespace SpeechService.Web.Controllers
{
    /// <summary>
    /// Rest controller for DictationsControllerImpl
    /// </summary>
    public class DictationsController : Impl.RestControllers.Dictations.DictationsControllerImpl
    {
    }
}
