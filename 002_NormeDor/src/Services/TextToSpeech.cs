/*
 * Reads a question's title and answer descriptions aloud through Xamarin.Essentials at volume 0.75
 * and pitch 1.0. A single CancellationTokenSource covers every utterance of the current question
 * and is replaced on each call to SpeakQuestionAndAnswersAsync. A new question therefore cancels
 * the previous one first. Dispose cancels and then disposes that source.
 */
using NormeDor.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace NormeDor.Services
{
    class TextToSpeech : IDisposable
    {
        private SpeechOptions speechOptions = null;
        private CancellationTokenSource cancellationTokenSource = null;

        /// <summary>
        /// Constructor
        /// </summary>
        internal TextToSpeech()
        {
            speechOptions = new SpeechOptions()
            {
                Volume = (float?)0.75,
                Pitch = 1.0f
            };
        }

        #region Dispose design pattern

        public void Dispose()
        {
            try
            {
                CancelAllSpeaksAsync();
            }
            finally
            {
                cancellationTokenSource?.Dispose();
                cancellationTokenSource = null;
            }
        }
        #endregion

        #region CLASS_METHODS

        /// <summary>
        /// Speak the question and the possible answers
        /// </summary>
        internal async Task SpeakQuestionAndAnswersAsync(Question observableQuestion)
        {
            CancelAllSpeaksAsync();
            await Task.Delay(100);
            cancellationTokenSource = new CancellationTokenSource();

            List<Task> tasks = new List<Task>();

            // Every utterance is started before any is awaited, and all share one token, so a
            // single Cancel stops them together.
            tasks.Add(Xamarin.Essentials.TextToSpeech.SpeakAsync(observableQuestion.Title, speechOptions, cancellationTokenSource.Token));
            foreach (var answer in observableQuestion.Answers)
            {
                tasks.Add(Xamarin.Essentials.TextToSpeech.SpeakAsync(answer.Description, speechOptions, cancellationTokenSource.Token));
            }

            await Task.WhenAll(tasks);
        }

        internal void CancelAllSpeaksAsync()
        {
            // Returns when no source exists yet or it is already cancelled, so calling this
            // repeatedly does nothing more.
            if (cancellationTokenSource?.IsCancellationRequested ?? true)
                return;

            cancellationTokenSource.Cancel();
        }
        #endregion
    }
}
