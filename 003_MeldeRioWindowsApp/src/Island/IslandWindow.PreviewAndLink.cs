/*
 * Builds bookmark-card previews and cloud links for content handed to the island window.
 * LoadPreviewAsync asks the Windows shell for a thumbnail and turns it into a frozen WPF image.
 * MakeLinkAsync picks a route by input. Pasted PNG bytes go through a temporary file into the
 * image upload, as do image files. Videos need premium. Anything else is sent as a file and
 * recorded in _sentFiles and the sent badge.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Share;
using MeldeRio.Windows.Core.Share;
using Windows.Storage;
using Windows.Storage.FileProperties;
namespace MeldeRio.Windows.App.Island
{
    partial class IslandWindow
    {
        // A shell thumbnail for a bookmark card; null when the file has none
        // (or only an icon) or cannot be read.
        static async Task<ImageSource?> LoadPreviewAsync(string path)
        {
            try
            {
                var file = await StorageFile.GetFileFromPathAsync(path);
                using var thumb = await file.GetThumbnailAsync(ThumbnailMode.SingleItem, 256, ThumbnailOptions.ResizeThumbnail);
                // The shell returns an icon-type thumbnail when a file has no real preview, so
                // that case is treated as no preview.
                if (thumb is null || thumb.Type != ThumbnailType.Image) return null;
                using var source = thumb.AsStreamForRead();
                // The thumbnail is copied into memory and rewound to position 0 so the bitmap
                // decodes from the start.
                var buffer = new MemoryStream();
                await source.CopyToAsync(buffer);
                buffer.Position = 0;
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes everything at EndInit, and Freeze lets the image be used from
                // other threads.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.DecodePixelWidth = 320;
                image.StreamSource = buffer;
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        // A cloud link for a pasted image (png), or for a file or folder on disk:
        // images go up as pictures, videos need premium, everything else is sent.
        async Task<(CloudLink? Link, string? Error)> MakeLinkAsync(ShareClient share, byte[]? png, string? path, IProgress<double>? progress)
        {
            async Task<(CloudLink? Link, string? Error)> UploadImage(string file) =>
                await UploadImageCoreAsync(share, file, progress);

            if (png is not null)
            {
                DirectoryInfo? dir = null;
                try
                {
                    // A fresh temp subdirectory holds the written PNG, and the finally block
                    // deletes it recursively whether the upload succeeds or fails.
                    dir = Directory.CreateTempSubdirectory(pelbera.byw.aQJ());
                    var file = Path.Combine(dir.FullName, pelbera.byw.aQj());
                    await File.WriteAllBytesAsync(file, png);
                    return await UploadImage(file);
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
                {
                    return (null, Strings.Upload_Failed);
                }
                finally
                {
                    // Cleanup errors are swallowed so they cannot replace the upload result.
                    try { dir?.Delete(true); }
                    catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
                }
            }

            // Because && binds tighter than ||, this rejects a null path or one that is neither an
            // existing file nor an existing directory.
            if (path is null || !File.Exists(path) && !Directory.Exists(path))
                return (null, Strings.File_Unreadable);

            if (ImagePreparer.LooksLikeImage(path))
                return await UploadImage(path);

            // Images are checked first, so only non-image paths reach the video test.
            var video = FileTransfer.FirstVideo([path]);
            if (video is not null)
            {
                if (!Plan.IsPremium) return (null, Strings.Premium_VideoOnly);
                var (url, failure) = await UploadVideoCoreAsync(share, video, progress);
                if (url is null)
                    return (null, new UploadRow(new UploadResult(Path.GetFileName(video), null, failure, true)).Detail);
                ActivityCompleted?.Invoke(pelbera.byw.aQK());
                return (ToCloudLink(url), null);
            }

            var (sent, error) = await SendCoreAsync(share, path, progress, null);
            if (sent is null) return (null, error);
            _sentFiles.Add(sent);
            FillSentBadge();
            ActivityCompleted?.Invoke(pelbera.byw.aQk());
            return (new CloudLink(sent.Url, sent.ExpiresAt), null);
        }
    }
}
