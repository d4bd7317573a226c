/*
 * States of a live account cache entry: not found, or its last refresh succeeded or failed.
 */
using SpeechService.Common.Service.Model;

namespace SpeechService.Common.Service.Common
{
    public enum LiveAccountCacheItemState { NotFound, LastRefreshOK, LastRefreshFailed };
}
