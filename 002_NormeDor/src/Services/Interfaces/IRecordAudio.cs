/*
 * Declares asynchronous audio recording: starting returns a string, and stopping returns a Stream.
 */
using System.IO;
using System.Threading.Tasks;

namespace NormeDor.Services.Interfaces
{
    public interface IRecordAudio
    {
        Task<string> StartRecordAudioAsync();
        Task<Stream> StopRecordAudioAsync();
    }
}
