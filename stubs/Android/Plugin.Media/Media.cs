// Stand-in for Plugin.Media: CrossMedia.Current.PickPhotoAsync lets the device's user pick a picture from the
// gallery (Android.StandIn.Phone) and hands it over as a MediaFile copied to the app's cache.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class PickMediaOptions
    {
    }

    public interface IMedia
    {
        bool IsPickPhotoSupported { get; }

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default);
    }

    public sealed class MediaFile : IDisposable
    {
        private readonly Func<Stream> _streamGetter;

        public MediaFile(string path, Func<Stream> streamGetter, string albumPath = null)
        {
            Path = path;
            AlbumPath = albumPath;
            _streamGetter = streamGetter;
        }

        public string Path { get; }

        public string AlbumPath { get; }

        public Stream GetStream() => _streamGetter();

        public void Dispose()
        {
        }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
#if NET
        private static readonly Lazy<IMedia> s_current = new Lazy<IMedia>(() => new Gallery());

        public static IMedia Current => s_current.Value;

        private sealed class Gallery : IMedia
        {
            public bool IsPickPhotoSupported => true;

            public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null, CancellationToken token = default)
            {
                var picked = new TaskCompletionSource<Android.Net.Uri>();
                new Android.OS.Handler(Android.OS.Looper.MainLooper).Post(async () =>
                {
                    try
                    {
                        picked.SetResult(await Android.StandIn.Phone.PickPictureAsync("Выбор фото"));
                    }
                    catch (Exception ex)
                    {
                        picked.SetException(ex);
                    }
                });
                var uri = await picked.Task;
                if (uri == null)
                    return null;
                var directory = Directory.CreateDirectory(Path.Combine(Android.StandIn.Phone.CacheDirectory, "Pictures")).FullName;
                var path = Path.Combine(directory, $"IMG_{DateTime.Now:yyyyMMdd_HHmmss_fff}.png");
                using (var input = Android.StandIn.Phone.ContentResolver.OpenInputStream(uri))
                using (var output = File.Create(path))
                    await input.CopyToAsync(output);
                return new MediaFile(path, () => File.OpenRead(path), uri.ToString());
            }
        }
#else
        public static IMedia Current =>
            throw new NotImplementedException("This functionality is not implemented in the portable version of this assembly. You should reference the NuGet package from your main application project in order to reference the platform-specific implementation.");
#endif
    }
}
