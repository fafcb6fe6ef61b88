// Stand-in for Plugin.Media (Xam.Plugin.Media): picking a photo opens the host's picker, answered with a file path (FormsHost.Pick).
using System.Threading.Tasks;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new Media();

        class Media : IMedia
        {
            public bool IsPickPhotoSupported => true;

            public Task<bool> Initialize() => Task.FromResult(true);

            // The picked file is handed on as it is: the stand-in does not scale it to the options' size.
            public async Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            {
                var path = await FormsHost.AskPhoto();
                return path == null ? null : new MediaFile(path);
            }
        }
    }
}

namespace Plugin.Media.Abstractions
{
    public interface IMedia
    {
        bool IsPickPhotoSupported { get; }
        Task<bool> Initialize();
        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }

    public enum PhotoSize { Full, MaxWidthHeight }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int? MaxWidthHeight { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
    }
}
