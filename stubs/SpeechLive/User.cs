// A stand-in for the SpeechLive cloud: one user of a subscription in the data file.
using SpeechService.Common.Service.WebDriveServer;
using System.Collections.Generic;

namespace SpeechLive.StandIn
{
    public class User
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public List<WebDriveFolder> Folders { get; set; } = new List<WebDriveFolder>();
    }
}
