namespace SpeechService.Common.Service.Model
{
    /// <summary>
    /// A job a queue worker processor takes and hands to its action.
    /// </summary>
    public interface IWorkerObject
    {
    }
}
