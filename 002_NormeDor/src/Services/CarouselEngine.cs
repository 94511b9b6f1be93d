/*
 * Advances a carousel on a fixed interval: a BackgroundWorker loops, sleeping and then reporting
 * progress, and each progress report moves the carousel one position forward, wrapping back to the
 * first item. Construct it with a delay, call Start with the carousel and its item count, and call
 * Stop or Destroy to cancel the loop.
 */
using System.ComponentModel;
using System.Threading;
using CarouselView.FormsPlugin.Abstractions;

namespace NormeDor.Services
{
    public class CarouselEngine
    {
        private BackgroundWorker bgWorkerRollImgs;
        /// <summary>
        /// Kept so that Start can unhook the handler from an earlier call; without this, each Start
        /// would add another handler and the carousel would advance several steps per tick.
        /// </summary>
        private ProgressChangedEventHandler rollImgsHandler;

        public CarouselEngine()
        {
            bgWorkerRollImgs = new BackgroundWorker()
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };

            bgWorkerRollImgs.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                BackgroundWorker worker = sender as BackgroundWorker;

                while (true)
                {
                    // Cancellation is checked only before each sleep, so the loop ends up to one
                    // interval after Stop.
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    Thread.Sleep(5000);
                    worker.ReportProgress(1);
                }
            };
        }

        public CarouselEngine(int aSecondsRollImags)
        {
            bgWorkerRollImgs = new BackgroundWorker()
            {
                WorkerReportsProgress = true,
                WorkerSupportsCancellation = true
            };

            bgWorkerRollImgs.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                BackgroundWorker worker = sender as BackgroundWorker;

                while (true)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        break;
                    }

                    // The argument is in seconds; for example, 3 gives a 3000 ms pause between
                    // steps.
                    Thread.Sleep(aSecondsRollImags * 1000);
                    worker.ReportProgress(1);
                }
            };
        }

        public void Start(CarouselViewControl aCarousel, int carouselMaxItem)
        {
            bgWorkerRollImgs.ProgressChanged -= rollImgsHandler;
            bgWorkerRollImgs.ProgressChanged += rollImgsHandler = (object sender, ProgressChangedEventArgs e) =>
            {
                try
                {
                    if (aCarousel != null)
                    {
                        // With carouselMaxItem 3 the positions run 0, 1, 2, 0; a position already
                        // at or past the last index also resets to 0.
                        if (aCarousel.Position >= carouselMaxItem - 1)
                        {
                            aCarousel.Position = 0;
                        }
                        else
                        {
                            ++aCarousel.Position;
                        }
                    }
                }
                catch
                {

                }
            };

            // RunWorkerAsync throws if the worker is already running, so a repeat Start only swaps
            // the handler.
            if (!bgWorkerRollImgs.IsBusy)
            {
                bgWorkerRollImgs.RunWorkerAsync();
            }
        }

        public void Stop()
        {
            if (bgWorkerRollImgs != null && bgWorkerRollImgs.WorkerSupportsCancellation)
            {
                bgWorkerRollImgs.CancelAsync();
            }
        }

        public void Destroy()
        {
            if (bgWorkerRollImgs != null)
            {
                if (bgWorkerRollImgs.WorkerSupportsCancellation)
                {
                    bgWorkerRollImgs.CancelAsync();
                }

                bgWorkerRollImgs.Dispose();
            }
        }
    }
}
