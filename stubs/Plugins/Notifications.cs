// Stand-in for Plugin.LocalNotification: scheduled notifications the phone lists and shows when their time comes.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.LocalNotification
{
    public class NotificationRequest
    {
        public int NotificationId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string ReturningData { get; set; }
        public DateTime? NotifyTime { get; set; }
    }

    public interface INotificationService
    {
        bool Show(NotificationRequest request);
        bool Cancel(params int[] notificationIdList);
        bool CancelAll();
    }

    public static class NotificationCenter
    {
        public static INotificationService Current { get; } = new PhoneNotifications();

        internal static readonly Dictionary<int, (NotificationRequest request, CancellationTokenSource cts)> pending = new();

        public static IReadOnlyList<NotificationRequest> Pending { get { lock (pending) return pending.Values.Select(p => p.request).OrderBy(r => r.NotifyTime).ToList(); } }

        // As Android keeps them when the app is closed: the scheduled ones in the phone's data folder.
        static string SavedFile => Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "notifications.json");
        internal static void Save() => File.WriteAllText(SavedFile, System.Text.Json.JsonSerializer.Serialize(pending.Values.Select(p => p.request).ToList()));

        // At the app's start: the ones of an earlier run scheduled again (those of another data folder dropped).
        public static void Rearm()
        {
            List<NotificationRequest> saved;
            lock (pending)
            {
                foreach (var p in pending.Values) p.cts.Cancel();
                pending.Clear();
                saved = File.Exists(SavedFile) ? System.Text.Json.JsonSerializer.Deserialize<List<NotificationRequest>>(File.ReadAllText(SavedFile)) : new List<NotificationRequest>();
            }
            foreach (var r in saved) Current.Show(r);
        }

        public static bool Fire(int notificationId)
        {
            NotificationRequest r;
            lock (pending)
            {
                if (!pending.TryGetValue(notificationId, out var p)) return false;
                pending.Remove(notificationId);
                p.cts.Cancel();
                r = p.request;
                Save();
            }
            StandIn.Phone.Show("notification", r.Title + ": " + r.Description);
            return true;
        }
    }

    class PhoneNotifications : INotificationService
    {
        public bool Show(NotificationRequest request)
        {
            if (request == null) return false;
            var cts = new CancellationTokenSource();
            lock (NotificationCenter.pending)
            {
                if (NotificationCenter.pending.TryGetValue(request.NotificationId, out var old)) old.cts.Cancel();
                NotificationCenter.pending[request.NotificationId] = (request, cts);
                NotificationCenter.Save();
            }
            _ = Wait(request, cts.Token);
            return true;
        }

        static async Task Wait(NotificationRequest request, CancellationToken token)
        {
            try
            {
                var when = request.NotifyTime ?? DateTime.Now;
                TimeSpan left;
                while ((left = when - DateTime.Now) > TimeSpan.Zero)
                    await Task.Delay(left.TotalMilliseconds > int.MaxValue - 1 ? TimeSpan.FromMilliseconds(int.MaxValue - 1) : left, token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) { return; }
            lock (NotificationCenter.pending)
            {
                if (!NotificationCenter.pending.TryGetValue(request.NotificationId, out var p) || p.request != request) return;
            }
            NotificationCenter.Fire(request.NotificationId);
        }

        public bool Cancel(params int[] notificationIdList)
        {
            var any = false;
            lock (NotificationCenter.pending)
            {
                foreach (var id in notificationIdList ?? new int[0])
                    if (NotificationCenter.pending.Remove(id, out var p)) { p.cts.Cancel(); any = true; }
                if (any) NotificationCenter.Save();
            }
            return any;
        }

        public bool CancelAll() => Cancel(NotificationCenter.Pending.Select(r => r.NotificationId).ToArray());
    }
}
