namespace SpeechService.Web.Controllers
{
    /// <summary>
    /// Rest controller for HealthControllerImpl
    /// </summary>
    public class HealthController : Impl.RestControllers.Health.HealthControllerImpl
    {
    }
}
