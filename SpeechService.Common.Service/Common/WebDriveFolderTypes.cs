/*
 * Folder types with fixed explicit values 1 to 6, so zero matches no member.
 */
namespace SpeechService.Common.Service.Common
{
    public enum WebDriveFolderTypes { Suspended = 1, Finished = 2, Pending = 3, General = 4, Archive = 5, Todo = 6 };
}
