namespace SpeechService.Web.Controllers
{
    /// <summary>
    /// Rest controller for TestControllerImpl
    /// </summary>
    public class TestController : Impl.Testing.TestControllerImpl
    {
    }
}
