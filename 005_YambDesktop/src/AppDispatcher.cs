/*
 * Keeps a process-wide cache of image brushes keyed by absolute image path, so each distinct path
 * is decoded once and later calls get the same ImageBrush instance back. GetSkin builds a brush on
 * the first request for a path through ConcurrentDictionary.GetOrAdd.
 */
using System.Windows.Threading;
using System.Collections.Concurrent;
using Common;
using System.Windows.Shapes;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;

namespace YambDesktop
{
    public static class AppDispatcher
    {
        
        private static ConcurrentDictionary<int, Ellipse> boardDictionary = new ConcurrentDictionary<int, Ellipse>();

        private static ConcurrentDictionary<string, ImageBrush> mapaSlika = new ConcurrentDictionary<string, ImageBrush>();
   

        public static ImageBrush GetSkin(string path)
        {
            // Under concurrent first calls the factory may run more than once, but only one brush
            // is stored and every caller receives that stored one; if the factory throws, nothing
            // is cached for the path.
            return mapaSlika.GetOrAdd(path, p =>
            {
                var brush = new ImageBrush();
                var img = new System.Windows.Media.Imaging.BitmapImage();
                img.BeginInit();
                // The path must be an absolute URI; a relative one makes the Uri constructor
                // throw.
                img.UriSource = new Uri(p, UriKind.Absolute);
                // OnLoad reads the whole image at EndInit, so the source is not held open
                // afterwards.
                img.CacheOption = System.Windows.Media.Imaging.BitmapCacheOption.OnLoad;
                img.EndInit();
                brush.ImageSource = img;

                // With relative units, only the sub-rectangle starting at x 0.009 and spanning
                // 0.04 of the image's width and height is painted, not the whole image.
                brush.Viewbox = new Rect(0.009, 0, 0.04, 0.04);
                brush.ViewboxUnits = BrushMappingMode.RelativeToBoundingBox;

                return brush;
            });
        }
        public static void OnScoreboardCounterChanged(Guid id, EventArgs args)
        {


        }

     
    }
}
