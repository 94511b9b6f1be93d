/*
 * Watches network access on a background worker and shows a toast whenever it changes. The worker
 * loop sleeps, then reports progress. Each report runs the ProgressChanged handler that Start
 * attaches. That handler compares the current Connectivity.NetworkAccess with the stored state,
 * shows a short toast when internet returns or a long one otherwise, and saves the new state.
 * IsConnected reads that stored state.
 */
using System.Threading;
using System.ComponentModel;

using NormeDor.Services.Interfaces;

using Xamarin.Forms;
using Xamarin.Essentials;

namespace NormeDor.Services
{
    public class ConnectionWatcher
    {
        #region variables

        private BackgroundWorker bgWorkerConn;

        /// <summary>
        /// Captured when the object is built, so a toast appears only for a change after
        /// construction.
        /// </summary>
        private NetworkAccess connectionState = Connectivity.NetworkAccess;

        #endregion variables

        #region constructors and starters/stoppers/destroyer/status

        public ConnectionWatcher()
        {
            bgWorkerConn = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            bgWorkerConn.DoWork += (sender, e) =>
            {
                BackgroundWorker worker = sender as BackgroundWorker;

                while (true)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;

                        break;
                    }

                    // Cancellation is checked only at the top of the loop, so Stop can take up to
                    // this 5.5 s interval to end the worker.
                    Thread.Sleep(5500);

                    // The value 1 is ignored by the handler; each report only triggers a new
                    // connectivity check.
                    worker.ReportProgress(1);
                }
            };
        }

        public ConnectionWatcher(int aSecondsConnControl)
        {
            bgWorkerConn = new BackgroundWorker() { WorkerReportsProgress = true, WorkerSupportsCancellation = true };
            bgWorkerConn.DoWork += (sender, e) =>
            {
                BackgroundWorker worker = sender as BackgroundWorker;

                while (true)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;

                        break;
                    }

                    // Seconds are converted to milliseconds: an argument of 3 gives a 3000 ms
                    // pause.
                    Thread.Sleep(aSecondsConnControl * 1000);

                    worker.ReportProgress(1);
                }
            };
        }

        public void Start()
        {
            bgWorkerConn.ProgressChanged += (sender, e) =>
            {
                NetworkAccess aLocalConnState = Connectivity.NetworkAccess;

                if (aLocalConnState != connectionState)
                {
                    if (aLocalConnState == NetworkAccess.Internet)
                    {
                        DependencyService.Get<IToast>().ShortAlert("Connessione ad internet recuperata");
                    }
                    else
                    {
                        DependencyService.Get<IToast>().LongAlert("Connessione ad internet persa: l'esperienza d'utilizzo dell'app potrebbe risultare ridotta/peggiorata");
                    }

                    connectionState = aLocalConnState;
                }
            };

            // Guards against RunWorkerAsync throwing when the worker is already running.
            if (!bgWorkerConn.IsBusy)
            {
                bgWorkerConn.RunWorkerAsync();
            }
        }

        public void Stop()
        {
            if (bgWorkerConn != null && bgWorkerConn.WorkerSupportsCancellation)
            {
                bgWorkerConn.CancelAsync();
            }
        }

        public void Destroy()
        {
            if (bgWorkerConn != null)
            {
                if (bgWorkerConn.WorkerSupportsCancellation)
                {
                    bgWorkerConn.CancelAsync();
                }

                bgWorkerConn.Dispose();
            }
        }
        #endregion constructors and starters/stoppers/destroyer/status

        public bool IsConnected()
        {
            // Only NetworkAccess.Internet counts as connected, so states such as Local or
            // ConstrainedInternet return false.
            return (connectionState == NetworkAccess.Internet);
        }
    }
}
