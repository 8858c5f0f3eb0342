// Stands in for FFImageLoading.Forms (namespaces FFImageLoading, FFImageLoading.Forms,
// FFImageLoading.Cache): CachedImage is a plain view that keeps its Source and Transformations;
// nothing is decoded or drawn.
using System.Collections.Generic;
using Xamarin.Forms;

namespace FFImageLoading
{
    /// <summary>A change applied to an image after loading; Key names it in the image cache.</summary>
    public interface ITransformation
    {
        string Key { get; }
    }
}

namespace FFImageLoading.Cache
{
    /// <summary>Which caches an image may be kept in.</summary>
    public enum CacheType { Memory, Disk, All, None }
}

namespace FFImageLoading.Forms
{
    public class CachedImage : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(ImageSource), typeof(CachedImage));
        public static readonly BindableProperty TransformationsProperty =
            BindableProperty.Create(nameof(Transformations), typeof(List<ITransformation>), typeof(CachedImage),
                defaultValueCreator: _ => new List<ITransformation>());

        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }

        /// <summary>The transformations applied in order; XAML adds to this list.</summary>
        public List<ITransformation> Transformations
        {
            get => (List<ITransformation>)GetValue(TransformationsProperty);
            set => SetValue(TransformationsProperty, value);
        }
    }
}
