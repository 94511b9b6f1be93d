// Stand-in for Plugin.FilePicker, Plugin.Media and Plugin.MediaManager(.Forms): the phone is given the file that was picked, photographed or filmed.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.FilePicker.Abstractions;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace StandIn
{
    static class PhoneFiles
    {
        internal static string Ask(string kind, string prompt)
        {
            var path = Phone.Ask(kind, prompt)?.Trim().Trim('"');
            if (string.IsNullOrEmpty(path)) return null;
            if (File.Exists(path)) return Path.GetFullPath(path);
            Phone.Show("toast", "File non trovato: " + path);
            return null;
        }
    }
}

namespace Plugin.FilePicker.Abstractions
{
    public class FileData : IDisposable
    {
        readonly Func<Stream> open;
        byte[] data;
        public FileData(string filePath, string fileName, Func<Stream> streamGetter) { FilePath = filePath; FileName = fileName; open = streamGetter; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public byte[] DataArray
        {
            get
            {
                if (data != null) return data;
                using var s = open(); using var m = new MemoryStream(); s.CopyTo(m);
                return data = m.ToArray();
            }
        }
        public void Dispose() { data = null; }
    }

    public interface IFilePicker
    {
        Task<FileData> PickFile(string[] allowedTypes = null);
    }
}

namespace Plugin.FilePicker
{
    public static class CrossFilePicker
    {
        public static IFilePicker Current { get; } = new PhoneFilePicker();
    }

    class PhoneFilePicker : IFilePicker
    {
        public Task<FileData> PickFile(string[] allowedTypes = null)
        {
            var types = allowedTypes == null || allowedTypes.Length == 0 ? "" : " (" + string.Join(", ", allowedTypes) + ")";
            var path = StandIn.PhoneFiles.Ask("pickfile", "Scegli un file" + types);
            return Task.FromResult(path == null ? null : new FileData(path, Path.GetFileName(path), () => File.OpenRead(path)));
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public class StoreMediaOptions
    {
        public string Directory { get; set; }
        public string Name { get; set; }
    }
    public class StoreCameraMediaOptions : StoreMediaOptions { }
    public class StoreVideoOptions : StoreCameraMediaOptions { }

    public class MediaPermissionException : Exception
    {
        public MediaPermissionException(string permission) : base(permission + " permission(s) are required.") { }
    }

    public class MediaFile : IDisposable
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public Stream GetStream() => File.OpenRead(Path);
        public void Dispose() { }
    }

    public interface IMedia
    {
        Task<bool> Initialize();
        bool IsCameraAvailable { get; }
        bool IsTakePhotoSupported { get; }
        bool IsTakeVideoSupported { get; }
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
        Task<MediaFile> TakeVideoAsync(StoreVideoOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new PhoneCamera();
    }

    class PhoneCamera : IMedia
    {
        public Task<bool> Initialize() => Task.FromResult(true);
        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsTakeVideoSupported => true;
        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Take("camera-photo", "Scatta una foto: percorso dell'immagine", "Pictures", options);
        public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options) => Take("camera-video", "Registra un video: percorso del video", "Movies", options);

        static async Task<MediaFile> Take(string kind, string prompt, string folder, StoreMediaOptions options)
        {
            if (await Xamarin.Essentials.Permissions.RequestAsync<Xamarin.Essentials.Permissions.Camera>() != Xamarin.Essentials.PermissionStatus.Granted)
                throw new MediaPermissionException("Camera");
            var source = StandIn.PhoneFiles.Ask(kind, prompt);
            if (source == null) return null;
            var dir = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, folder, options?.Directory ?? "");
            System.IO.Directory.CreateDirectory(dir);
            var name = string.IsNullOrWhiteSpace(options?.Name) ? Path.GetFileNameWithoutExtension(source) + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + Path.GetExtension(source) : options.Name;
            var target = Path.Combine(dir, name);
            File.Copy(source, target, true);
            return new MediaFile(target);
        }
    }
}

namespace MediaManager
{
    public interface IMediaManager
    {
        Task Play(FileInfo file);
        Task Stop();
    }

    public static class CrossMediaManager
    {
        public static IMediaManager Current { get; } = new PhonePlayer();
    }

    class PhonePlayer : IMediaManager
    {
        public string Playing { get; private set; }
        public Task Play(FileInfo file)
        {
            if (!file.Exists) throw new FileNotFoundException("File non trovato", file.FullName);
            return Play(file.FullName);
        }
        public Task Play(string uri)
        {
            Playing = uri;
            StandIn.Phone.Show("media", "riproduzione: " + uri);
            return Task.CompletedTask;
        }
        public Task Stop()
        {
            if (Playing != null) StandIn.Phone.Show("media", "stop: " + Playing);
            Playing = null;
            return Task.CompletedTask;
        }
    }
}

namespace MediaManager.Forms
{
    public class VideoView : View
    {
        public static readonly BindableProperty ShowControlsProperty = BindableProperty.Create(nameof(ShowControls), typeof(bool), typeof(VideoView), false);
        public bool ShowControls { get => (bool)GetValue(ShowControlsProperty); set => SetValue(ShowControlsProperty, value); }
    }
}
