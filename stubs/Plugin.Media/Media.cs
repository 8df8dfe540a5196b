// Stand-in for the Xam.Plugin.Media package (not served by any registry), that is, for the
// phone's camera. This machine has none: a photo taken is a blank placeholder picture, written
// under the name asked for in a temporary folder. There is no photo gallery to pick from.
using System;
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public bool SaveToAlbum { get; set; }
        public string Name { get; set; }
    }

    public class MediaFile
    {
        public MediaFile(string path)
        {
            Path = path;
        }

        public string Path { get; }

        public Stream GetStream() => File.OpenRead(Path);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static Camera Current { get; } = new Camera();
    }

    public class Camera
    {
        const string BlankJpeg = "/9j/4AAQSkZJRgABAQAAAQABAAD/2wBDAFA3PEY8MlBGQUZaVVBfeMiCeG5uePWvuZHI////////////////////////////////////////////////////wAALCAABAAEBAREA/8QAFAABAAAAAAAAAAAAAAAAAAAABP/EABQQAQAAAAAAAAAAAAAAAAAAAAD/2gAIAQEAAD8Aa//Z";

        public bool IsCameraAvailable => true;
        public bool IsTakePhotoSupported => true;
        public bool IsPickPhotoSupported => false;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
        {
            var folder = Path.Combine(Path.GetTempPath(), "Plugin.Media");
            Directory.CreateDirectory(folder);
            var path = Path.Combine(folder, options.Name);
            File.WriteAllBytes(path, Convert.FromBase64String(BlankJpeg));
            return Task.FromResult(new MediaFile(path));
        }

        public Task<MediaFile> PickPhotoAsync() => Task.FromResult<MediaFile>(null);
    }
}
