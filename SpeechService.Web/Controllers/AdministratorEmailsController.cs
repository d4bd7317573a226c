namespace SpeechService.Web.Controllers
{
    /// <summary>
    /// Rest controller for AdministratorEmailsControllerImpl
    /// </summary>
    public class AdministratorEmailsController : Impl.RestControllers.Settings.AdministratorEmailsControllerImpl
    {
    }
}
