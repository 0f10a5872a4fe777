// Stand-in for FFImageLoading.Forms: CachedImage, an Image that a phone would download, cache and downsample.
// Nothing draws here, so it is an Image that keeps these settings.
using System;
using FFImageLoading.Cache;
using FFImageLoading.Work;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class CachedImage : Image
    {
        public static new readonly BindableProperty SourceProperty = Image.SourceProperty;

        public CacheType? CacheType { get; set; }

        public TimeSpan? CacheDuration { get; set; }

        public double DownsampleHeight { get; set; }

        public bool DownsampleToViewSize { get; set; }

        public ImageSource ErrorPlaceholder { get; set; }

        public ImageSource LoadingPlaceholder { get; set; }

        public bool? FadeAnimationEnabled { get; set; }

        public LoadingPriority LoadingPriority { get; set; }

        public int RetryCount { get; set; }

        public int RetryDelay { get; set; }
    }

    public class ImageSourceConverter : Xamarin.Forms.ImageSourceConverter
    {
    }
}

namespace FFImageLoading.Cache
{
    public enum CacheType
    {
        Disk
    }
}

namespace FFImageLoading.Work
{
    public enum LoadingPriority
    {
        Normal,
        Highest
    }
}
