/*
 * Holds app settings: a server address, a boolean flag and a table of voice commands keyed by
 * string.
 */
using System.Collections.Generic;

namespace NormeDor.Models
{
    public class Settings
    {
        public string SrvIPAddress { get; set; } = string.Empty;

        public bool DettVocInterpreter { get; set; }
        public Dictionary<string, string> VoiceCommands { get; set; }

        public Settings()
        {
            VoiceCommands = new Dictionary<string, string>();
        }

        /// <summary>
        /// Stores the given dictionary reference unchanged, so a null argument leaves VoiceCommands
        /// null, while the parameterless constructor always creates an empty one.
        /// </summary>
        public Settings(string srvIPAddress, bool dettVocInterpreter, Dictionary<string, string> voiceCommands)
        {
            SrvIPAddress = srvIPAddress;
            DettVocInterpreter = dettVocInterpreter;
            VoiceCommands = voiceCommands;
        }
    }
}
