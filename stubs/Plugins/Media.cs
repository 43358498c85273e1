// Stand-in for the Xam.Plugin.Media plugin (not served here): the phone's camera. It "takes" the file
// named by the setting HOLA_FOTO; without the setting no camera is available, and a file that isn't
// there gives no photo, as a cancelled one does.
using System;
using System.IO;
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    public enum CameraDevice
    {
        Front
    }

    public enum PhotoSize
    {
        Large
    }

    public class StoreCameraMediaOptions
    {
        public bool SaveToAlbum { get; set; }
        public CameraDevice DefaultCamera { get; set; }
        public int CompressionQuality { get; set; }
        public PhotoSize PhotoSize { get; set; }
    }

    public class MediaFile : IDisposable
    {
        readonly byte[] arrFoto;

        public MediaFile(byte[] arrFoto)
        {
            this.arrFoto = arrFoto;
        }

        public Stream GetStream()
        {
            return new MemoryStream(arrFoto);
        }

        public void Dispose()
        {
        }
    }

    public class clsCamara
    {
        static string strFoto => Environment.GetEnvironmentVariable("HOLA_FOTO");

        public bool IsCameraAvailable => strFoto != null;

        public bool IsTakePhotoSupported => strFoto != null;

        public Task<bool> Initialize()
        {
            return Task.FromResult(true);
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions objOpciones)
        {
            return Task.FromResult(File.Exists(strFoto) ? new MediaFile(File.ReadAllBytes(strFoto)) : null);
        }
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static Abstractions.clsCamara Current { get; } = new Abstractions.clsCamara();
    }
}
