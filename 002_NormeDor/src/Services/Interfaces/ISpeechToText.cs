/*
 * Declares speech recognition that reports text through a callback, plus calls to stop or cancel
 * recording.
 */
using System;
using System.Threading.Tasks;

namespace NormeDor.Services.Interfaces
{
    public interface ISpeechToText
    {
        Task SpeechRecognizerAsync(Action<string> callback);
        Task StopRecording();
        Task CancelRecording();
    }
}
