/*
 * Finds compression options under which a listing page fits, and checks rendered pixels for an
 * empty bottom margin. BuildValidatedVisual tries tiers 0 to 4, each at scales from 2.0 down to
 * 1.0. It rebuilds the tree through the renderer each time and returns the first tree that
 * measures short enough and renders with clear bottom rows. The same pixel check runs on the raw
 * bitmap with zero colour tolerance and on the saved JPEG with tolerance 24. MeasureMaxBottom
 * instead measures the bottom from element bounds in the visual tree.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace PelreNix.FleaMarket;

internal sealed class FleaMarketListingLayoutEngine
{
   public const int ImageSize = 1200;
   public const double MarginTop = 40;
   public const double MarginHorizontal = 50;
   /// <summary>
   /// Content may reach row 1140 at most.
   /// </summary>
   public const double MaxBottomY = 1140;
   /// <summary>
   /// The last 50 rows, 1150 to 1199, must contain only background.
   /// </summary>
   public const double MinBottomClearance = 50;
   /// <summary>
   /// Width at which the content panel is measured; the renderer gives the panel and its cards
   /// this same width.
   /// </summary>
   public const double ContentWidth = 1100;

   /// <summary>
   /// Same colour as the renderer's #0D1117 root background.
   /// </summary>
   private static readonly System.Windows.Media.Color BackgroundColor =
      System.Windows.Media.Color.FromRgb(13, 17, 23);

   public static FrameworkElement BuildValidatedVisual(FleaMarketListingModel model, FleaMarketListingImagePage page)
   {
      Exception? lastError = null;
      // The outer loop runs over tiers and the inner loop over scales, so every scale of a tier is
      // tried before the next tier; that is at most 5 × 21 = 105 builds.
      for (var tier = 0; tier <= 4; tier++)
      {
         for (var scaleStep = 0; scaleStep <= 20; scaleStep++)
         {
            // Steps of 0.05: step 0 gives 2.0, step 10 gives 1.5 and step 20 gives 1.0; the break
            // stops any value below 1.0.
            var scale = 2.0 - scaleStep * 0.05;
            if (scale < 1.0)
               break;

            var options = SplitCompressionOptions.ForTier(tier).Scale(scale);
            var root = FleaMarketListingImageRenderer.BuildVisualTree(model, options, page);
            var content = (UIElement)GetContentPanel(root);
            // Measured with unbounded height, so DesiredSize reports the full stacked height
            // rather than a clipped one.
            content.Measure(new Size(ContentWidth, double.PositiveInfinity));
            var measuredHeight = content.DesiredSize.Height;
            // A candidate taller than 1100 units is rejected without rendering; its error is kept
            // only in case no later attempt succeeds.
            if (measuredHeight > ContentWidth)
            {
               lastError = new InvalidOperationException($"FleaMarketImageLayoutOverflow:tier={tier}:scale={scale:F2}:height={measuredHeight:F1}");
               continue;
            }

            if (!TryValidateRenderedLayout(root, out var failure))
            {
               lastError = failure;
               continue;
            }

            return root;
         }
      }

      // The thrown exception comes from the last failed attempt.
      throw lastError ?? new InvalidOperationException("FleaMarketImageLayoutOverflow");
   }

   /// <summary>
   /// Decodes with OnLoad so the stream can close, and requires 1200 square. Pixels are copied as 4
   /// bytes each in B, G, R, A order. Tolerance is 24 because lossy JPEG encoding shifts background
   /// values slightly.
   /// </summary>
   public static void ValidateJpegFile(string imagePath)
   {
      using var fs = File.OpenRead(imagePath);
      var frame = BitmapDecoder.Create(fs, BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
      if (frame.PixelWidth != ImageSize || frame.PixelHeight != ImageSize)
         throw new InvalidOperationException($"FleaMarketImageSizeMismatch:{frame.PixelWidth}x{frame.PixelHeight}");

      var width = frame.PixelWidth;
      var height = frame.PixelHeight;
      var stride = width * 4;
      var pixels = new byte[stride * height];
      new FormatConvertedBitmap(frame, PixelFormats.Bgra32, null, 0).CopyPixels(pixels, stride, 0);
      ValidatePixelBuffer(pixels, width, height, stride, backgroundTolerance: 24);
   }

   /// <summary>
   /// Zero tolerance: a rendered background pixel must be exactly RGB 13,17,23, or have alpha below
   /// 16.
   /// </summary>
   public static void ValidateRenderedBitmap(RenderTargetBitmap bitmap)
   {
      if (bitmap.PixelWidth != ImageSize || bitmap.PixelHeight != ImageSize)
         throw new InvalidOperationException($"FleaMarketImageSizeMismatch:{bitmap.PixelWidth}x{bitmap.PixelHeight}");

      var width = bitmap.PixelWidth;
      var height = bitmap.PixelHeight;
      var stride = width * 4;
      var pixels = new byte[stride * height];
      bitmap.CopyPixels(pixels, stride, 0);
      ValidatePixelBuffer(pixels, width, height, stride, backgroundTolerance: 0);
   }

   /// <summary>
   /// Two checks in order: the last row holding any non-background pixel must not exceed 1140, then
   /// the bottom 50 rows must be all background.
   /// </summary>
   private static void ValidatePixelBuffer(byte[] pixels, int width, int height, int stride, int backgroundTolerance)
   {
      var maxContentRow = FindMaxContentRow(pixels, width, height, stride, backgroundTolerance);
      if (maxContentRow > MaxBottomY)
         throw new InvalidOperationException($"FleaMarketImagePixelOverflow:bottom={maxContentRow}");

      if (!IsBottomMarginClear(pixels, width, height, stride, backgroundTolerance))
         throw new InvalidOperationException("FleaMarketImageBottomMarginViolated");
   }

   /// <summary>
   /// The root is not hosted in a window, so it is measured and arranged at 1200 square before
   /// rendering. Only an InvalidOperationException from the pixel check becomes a false result; any
   /// other exception propagates.
   /// </summary>
   private static bool TryValidateRenderedLayout(FrameworkElement root, out Exception? failure)
   {
      failure = null;
      root.Measure(new Size(ImageSize, ImageSize));
      root.Arrange(new Rect(0, 0, ImageSize, ImageSize));
      root.UpdateLayout();

      var bitmap = new RenderTargetBitmap(ImageSize, ImageSize, 96, 96, PixelFormats.Pbgra32);
      bitmap.Render(root);
      bitmap.Freeze();
      try
      {
         ValidateRenderedBitmap(bitmap);
         return true;
      }
      catch (InvalidOperationException ex)
      {
         failure = ex;
         return false;
      }
   }

   /// <summary>
   /// Relies on BuildVisualTree placing the content StackPanel as the Grid's first child.
   /// </summary>
   private static StackPanel GetContentPanel(FrameworkElement root)
      => (StackPanel)((Grid)root).Children[0];

   /// <summary>
   /// Returns the lowest bottom edge, in root coordinates, of any visible element with non-zero
   /// size, or 0 when none qualifies. The tree must already be laid out, because ActualWidth and
   /// ActualHeight are zero before layout.
   /// </summary>
   internal static double MeasureMaxBottom(DependencyObject root)
   {
      var maxBottom = 0.0;
      WalkVisual(root, ref maxBottom);
      return maxBottom;
   }

   private static void WalkVisual(DependencyObject node, ref double maxBottom)
   {
      if (node is FrameworkElement fe && fe.Visibility == Visibility.Visible && fe.ActualWidth > 0 && fe.ActualHeight > 0)
      {
         try
         {
            // Maps the element's bottom-left corner into its topmost FrameworkElement ancestor; an
            // element whose transform throws is skipped.
            var bottom = fe.TransformToAncestor(GetRoot(fe)).Transform(new Point(0, fe.ActualHeight)).Y;
            if (bottom > maxBottom)
               maxBottom = bottom;
         }
         catch
         {
         }
      }

      for (var i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
         WalkVisual(VisualTreeHelper.GetChild(node, i), ref maxBottom);
   }

   /// <summary>
   /// Climbs while the parent is a FrameworkElement and stops below the first parent that is not
   /// one.
   /// </summary>
   private static FrameworkElement GetRoot(FrameworkElement element)
   {
      FrameworkElement current = element;
      while (VisualTreeHelper.GetParent(current) is FrameworkElement parent)
         current = parent;
      return current;
   }

   /// <summary>
   /// Scans every row, stopping within each row at its first non-background pixel; the result is
   /// the last row holding content, or 0 for an all-background image. For example, text ending at
   /// row 1100 returns 1100 and passes, while 1141 fails.
   /// </summary>
   private static int FindMaxContentRow(byte[] pixels, int width, int height, int stride, int backgroundTolerance)
   {
      var maxRow = 0;
      for (var y = 0; y < height; y++)
      {
         var rowOffset = y * stride;
         for (var x = 0; x < width; x++)
         {
            var offset = rowOffset + x * 4;
            // The buffer is B, G, R, A, so red is at offset + 2 and alpha at offset + 3.
            if (IsBackgroundPixel(pixels[offset + 2], pixels[offset + 1], pixels[offset], pixels[offset + 3], backgroundTolerance))
               continue;
            maxRow = y;
            break;
         }
      }

      return maxRow;
   }

   private static bool IsBottomMarginClear(byte[] pixels, int width, int height, int stride, int backgroundTolerance)
   {
      // With a height of 1200 this starts the scan at row 1150.
      var marginStart = height - (int)MinBottomClearance;
      if (marginStart < 0)
         marginStart = 0;

      for (var y = marginStart; y < height; y++)
      {
         var rowOffset = y * stride;
         for (var x = 0; x < width; x++)
         {
            var offset = rowOffset + x * 4;
            if (!IsBackgroundPixel(pixels[offset + 2], pixels[offset + 1], pixels[offset], pixels[offset + 3], backgroundTolerance))
               return false;
         }
      }

      return true;
   }

   private static bool IsBackgroundPixel(byte r, byte g, byte b, byte a, int tolerance)
   {
      // A pixel with alpha below 16 counts as background whatever its colour.
      if (a < 16)
         return true;

      return Math.Abs(r - BackgroundColor.R) <= tolerance
             && Math.Abs(g - BackgroundColor.G) <= tolerance
             && Math.Abs(b - BackgroundColor.B) <= tolerance;
   }
}
