// Stand-in for Xamarin.Agora.Full.Forms: a plain video session; the phone shows when the room is joined, left, muted or the camera switched.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Xamarin.Agora.Full.Forms
{
    public enum VideoDisplayMode { Hidden = 1, Fit = 2, Adaptive = 3 }
    public enum VideoAgoraProfile { Portrait_360x640 = 0, Landscape_640x360 = 1, Hd_1280x720E_1 = 50, FullHd_1920x1080 = 60 }

    public class AgoraVideoView : View
    {
        public static readonly BindableProperty ModeProperty = BindableProperty.Create(nameof(Mode), typeof(VideoDisplayMode), typeof(AgoraVideoView), VideoDisplayMode.Hidden);
        public static readonly BindableProperty IsStaticProperty = BindableProperty.Create(nameof(IsStatic), typeof(bool), typeof(AgoraVideoView), false);
        public static readonly BindableProperty StreamUIDProperty = BindableProperty.Create(nameof(StreamUID), typeof(uint), typeof(AgoraVideoView), 0u);
        public static readonly BindableProperty IsAudioMutedProperty = BindableProperty.Create(nameof(IsAudioMuted), typeof(bool), typeof(AgoraVideoView), false);
        public static readonly BindableProperty IsVideoMutedProperty = BindableProperty.Create(nameof(IsVideoMuted), typeof(bool), typeof(AgoraVideoView), false);
        public static readonly BindableProperty IsOfflineProperty = BindableProperty.Create(nameof(IsOffline), typeof(bool), typeof(AgoraVideoView), true);

        public AgoraVideoView() { lock (AgoraService.Views) AgoraService.Views.Add(new WeakReference<AgoraVideoView>(this)); }

        public VideoDisplayMode Mode { get => (VideoDisplayMode)GetValue(ModeProperty); set => SetValue(ModeProperty, value); }
        public bool IsStatic { get => (bool)GetValue(IsStaticProperty); set => SetValue(IsStaticProperty, value); }
        public uint StreamUID { get => (uint)GetValue(StreamUIDProperty); set => SetValue(StreamUIDProperty, value); }
        public bool IsAudioMuted { get => (bool)GetValue(IsAudioMutedProperty); set => SetValue(IsAudioMutedProperty, value); }
        public bool IsVideoMuted { get => (bool)GetValue(IsVideoMutedProperty); set => SetValue(IsVideoMutedProperty, value); }
        public bool IsOffline { get => (bool)GetValue(IsOfflineProperty); set => SetValue(IsOfflineProperty, value); }
    }

    public interface IAgoraService
    {
        event Action<uint> JoinChannelSuccess;
        event Action<uint> OnDisconnected;
        event Action<uint, int, int> OnNewStream;
        void StartSession(string sessionId, string agoraAPIKey, string token, VideoAgoraProfile profile = VideoAgoraProfile.Portrait_360x640, bool swapWidthAndHeight = false, bool webSdkInteroperability = false);
        void EndSession();
        void ToggleCamera();
        void SetAudioMute(bool isMuted);
        void SetVideoMute(bool isMuted);
    }

    public class AgoraService : IAgoraService
    {
        public static IAgoraService Current { get; } = new AgoraService();
        internal static readonly List<WeakReference<AgoraVideoView>> Views = new List<WeakReference<AgoraVideoView>>();

        public event Action<uint> JoinChannelSuccess;
        public event Action<uint> OnDisconnected;
        public event Action<uint, int, int> OnNewStream;

        public string Room { get; private set; }
        public uint LocalUid { get; private set; }
        public bool AudioMuted { get; private set; }
        public bool VideoMuted { get; private set; }
        public bool FrontCamera { get; private set; } = true;

        public void StartSession(string sessionId, string agoraAPIKey, string token, VideoAgoraProfile profile = VideoAgoraProfile.Portrait_360x640, bool swapWidthAndHeight = false, bool webSdkInteroperability = false)
        {
            if (string.IsNullOrEmpty(agoraAPIKey)) throw new ArgumentException("Agora app id mancante", nameof(agoraAPIKey));
            if (Room != null) EndSession();
            Room = sessionId;
            LocalUid = (uint)new Random().Next(1, int.MaxValue);
            AudioMuted = VideoMuted = false;
            ForLocalViews(v => { v.IsOffline = false; v.IsAudioMuted = false; v.IsVideoMuted = false; });
            Show("room joined " + sessionId + " (" + profile + ")");
            JoinChannelSuccess?.Invoke(LocalUid);
        }

        public void EndSession()
        {
            if (Room == null) return;
            var room = Room;
            Room = null;
            ForLocalViews(v => v.IsOffline = true);
            Show("room left " + room);
            OnDisconnected?.Invoke(LocalUid);
        }

        public void ToggleCamera()
        {
            FrontCamera = !FrontCamera;
            Show("camera " + (FrontCamera ? "front" : "back"));
        }

        public void SetAudioMute(bool isMuted)
        {
            AudioMuted = isMuted;
            ForLocalViews(v => v.IsAudioMuted = isMuted);
            Show("audio " + (isMuted ? "muted" : "unmuted"));
        }

        public void SetVideoMute(bool isMuted)
        {
            VideoMuted = isMuted;
            ForLocalViews(v => v.IsVideoMuted = isMuted);
            Show("video " + (isMuted ? "muted" : "unmuted"));
        }

        void Show(string what) => StandIn.Phone.Show("video", what + (Room != null ? " [room " + Room + ", audio " + (AudioMuted ? "muted" : "on") + ", video " + (VideoMuted ? "muted" : "on") + "]" : ""));

        static void ForLocalViews(Action<AgoraVideoView> a)
        {
            lock (Views)
            {
                Views.RemoveAll(w => !w.TryGetTarget(out _));
                foreach (var w in Views)
                    if (w.TryGetTarget(out var v) && v.StreamUID == 0 && v.IsSet(AgoraVideoView.StreamUIDProperty))
                        StandIn.UiThread.InvokeAsync(() => a(v));
            }
        }
    }
}
