/*
 * Builds a 1200×1200 WPF visual of a diagnostic listing and saves it as a JPEG. RenderPagesToJpeg
 * picks either one combined page, or a spec page plus a storage and battery page. RenderPageToJpeg
 * gets a tree from the layout engine that already passes its size and pixel checks, renders it
 * again and checks that bitmap. It then writes the image through a temporary file and checks the
 * decoded JPEG. The layout engine calls BuildVisualTree back with each candidate set of
 * compression options, and the card builders take their font sizes, gaps and padding from those
 * options, so shrinking the options shrinks the page. The root background colour here must match
 * the colour the engine treats as empty.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace PelreNix.FleaMarket;

internal static class FleaMarketListingImageRenderer
{
   /// <summary>
   /// Pixel width and height of every page; the layout engine's pixel checks expect the same 1200
   /// through its own ImageSize.
   /// </summary>
   public const int Size = 1200;

   /// <summary>
   /// Without a battery block, everything goes on one combined page at imagePathPage1 and
   /// imagePathPage2 is not used. With a battery block, page 1 gets status and specs and page 2
   /// gets storage, battery and footer. A null or empty imagePathPage2 skips page 2.
   /// </summary>
   public static void RenderPagesToJpeg(FleaMarketListingModel model, string imagePathPage1, string imagePathPage2)
   {
      if (!model.ShowBatteryBlock)
      {
         RenderPageToJpeg(model, FleaMarketListingImagePage.SingleCombined, imagePathPage1);
         return;
      }

      RenderPageToJpeg(model, FleaMarketListingImagePage.SpecOverview, imagePathPage1);
      if (!string.IsNullOrEmpty(imagePathPage2))
         RenderPageToJpeg(model, FleaMarketListingImagePage.StorageBattery, imagePathPage2);
   }

   public static void RenderPageToJpeg(FleaMarketListingModel model, FleaMarketListingImagePage page, string outputPath)
   {
      // The returned root has already been measured, arranged and rendered once during validation;
      // it is rendered again here at 96 DPI, so one layout unit equals one pixel.
      var root = FleaMarketListingLayoutEngine.BuildValidatedVisual(model, page);
      var bitmap = new RenderTargetBitmap(Size, Size, 96, 96, PixelFormats.Pbgra32);
      bitmap.Render(root);
      bitmap.Freeze();
      // Throws if content reaches below row 1140 or the bottom 50 rows hold anything but
      // background; no file has been touched at this point.
      FleaMarketListingLayoutEngine.ValidateRenderedBitmap(bitmap);

      var encoder = new JpegBitmapEncoder { QualityLevel = 85 };
      encoder.Frames.Add(BitmapFrame.Create(bitmap));
      var directory = System.IO.Path.GetDirectoryName(outputPath);
      if (!string.IsNullOrEmpty(directory))
         Directory.CreateDirectory(directory);
      // Encoding goes to outputPath.tmp first, so an encoder failure leaves no half-written file
      // at outputPath; any existing file is deleted just before the move.
      var tempPath = outputPath + ".tmp";
      try
      {
         using (var fs = File.Create(tempPath))
            encoder.Save(fs);

         if (File.Exists(outputPath))
            File.Delete(outputPath);
         File.Move(tempPath, outputPath);
      }
      catch
      {
         if (File.Exists(tempPath))
         {
            // Errors during cleanup are swallowed so that the rethrown exception is the original
            // one.
            try { File.Delete(tempPath); } catch { }
         }
         throw;
      }

      // Runs after the move, so if the decoded JPEG fails the size or margin check, the exception
      // is thrown with the new file already at outputPath.
      FleaMarketListingLayoutEngine.ValidateJpegFile(outputPath);
   }

   /// <summary>
   /// Builds a fixed 1200-square Grid whose first and only child is the content StackPanel.
   /// GetContentPanel in the layout engine casts to exactly that shape, so inserting another child
   /// before it or changing either type breaks the fitting loop. Sizes come from options, so the
   /// engine can rebuild the tree at each tier and scale.
   /// </summary>
   internal static FrameworkElement BuildVisualTree(FleaMarketListingModel model, CompressionOptions options, FleaMarketListingImagePage page)
   {
      // #0D1117 is the RGB 13,17,23 that the engine treats as background; changing one without the
      // other makes every pixel check fail.
      var root = new Grid { Width = Size, Height = Size, Background = Brush("#0D1117") };
      // Vertically centred, so spare height is split between top and bottom; the width is the
      // engine's ContentWidth used for measuring.
      var content = new StackPanel { VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Stretch, Margin = new Thickness(FleaMarketListingLayoutEngine.MarginHorizontal, FleaMarketListingLayoutEngine.MarginTop, FleaMarketListingLayoutEngine.MarginHorizontal, 40), Width = FleaMarketListingLayoutEngine.ContentWidth };

      // SingleCombined falls to the default arm and shares the SpecOverview title.
      var pageTitle = page switch
      {
         FleaMarketListingImagePage.SpecOverview => "CALRIVAN PC Inspector 診断結果",
         FleaMarketListingImagePage.StorageBattery => "CALRIVAN PC Inspector 診断結果（詳細）",
         _ => "CALRIVAN PC Inspector 診断結果"
      };
      content.Children.Add(MakeText(pageTitle, options.FontTitle, FontWeights.SemiBold, "#00E5FF", options));
      content.Children.Add(MakeText($"{model.DiagnosedAt:yyyy年M月d日} 診断", options.FontBody, FontWeights.Normal, "#8AA0B0", options));
      content.Children.Add(Spacer(options.CardGap));

      // SingleCombined passes both this test and the next, so it stacks status, spec, storage, an
      // optional battery card and the footer.
      if (page is FleaMarketListingImagePage.SpecOverview or FleaMarketListingImagePage.SingleCombined)
      {
         content.Children.Add(BuildStatusCard(model, options));
         content.Children.Add(Spacer(options.CardGap));
         content.Children.Add(BuildSpecCard(model, options));
      }

      if (page is FleaMarketListingImagePage.StorageBattery or FleaMarketListingImagePage.SingleCombined)
      {
         // Only the combined page needs a gap here, because on the storage page the storage card
         // follows the date gap directly.
         if (page == FleaMarketListingImagePage.SingleCombined)
            content.Children.Add(Spacer(options.CardGap));
         content.Children.Add(BuildStorageCard(model, options));
         if (model.ShowBatteryBlock)
         {
            content.Children.Add(Spacer(options.CardGap));
            content.Children.Add(BuildBatteryCard(model, options));
         }
         // The footer closes only pages that show storage, so the SpecOverview page has none.
         content.Children.Add(Spacer(options.CardGap));
         content.Children.Add(BuildFooter(model, options));
      }

      root.Children.Add(content);
      return root;
   }

   /// <summary>
   /// Shows the headline first, then an optional secondary line, then an amber checklist when
   /// ActionRequiredNotes has entries. The secondary line is amber whenever notes exist and grey
   /// otherwise, and the options can drop it entirely to save height.
   /// </summary>
   private static UIElement BuildStatusCard(FleaMarketListingModel model, CompressionOptions options)
   {
      var children = new List<UIElement>
      {
         MakeSectionHeader("診断ステータス", "✓", options),
         MakeText(model.HeadlinePrimary, options.FontSection, FontWeights.SemiBold, model.HeadlineColor, options)
      };
      var warnColor = model.ActionRequiredNotes.Count > 0 ? "#EFC27A" : "#8AA0B0";
      if (!options.OmitHeadlineSecondary && !string.IsNullOrWhiteSpace(model.HeadlineSecondary))
         children.Add(MakeText(model.HeadlineSecondary, options.FontBody, FontWeights.Normal, warnColor, options));
      if (model.ActionRequiredNotes.Count > 0)
      {
         children.Add(Spacer(8));
         children.Add(MakeText("購入前に確認してほしい項目", options.FontSection, FontWeights.SemiBold, "#EF9F27", options));
         foreach (var note in model.ActionRequiredNotes)
            children.Add(MakeBullet(note, "#EFC27A", options));
      }
      return MakeCard(children, options);
   }

   /// <summary>
   /// Skips each line whose model value is null, so a model with no values yields a card with only
   /// its header. The onboard memory note is the one line here that the options can remove.
   /// </summary>
   private static UIElement BuildSpecCard(FleaMarketListingModel model, CompressionOptions options)
   {
      var children = new List<UIElement>
      {
         MakeSectionHeader("基本スペック", "CPU", options)
      };

      if (model.CpuLine != null)
         children.Add(MakeIconLine("CPU", model.CpuLine, "#FFFFFF", options));

      if (model.CpuMetaLine != null)
         children.Add(MakeText(model.CpuMetaLine, options.FontBody, FontWeights.Normal, "#8AA0B0", options));

      if (model.GpuMemoryLine != null)
         children.Add(MakeIconLine("GPU", model.GpuMemoryLine, "#FFFFFF", options));

      if (model.OsLicenseLine != null)
         children.Add(MakeIconLine("OS", model.OsLicenseLine, "#FFFFFF", options));

      if (model.OsPreviewWarning != null)
         children.Add(MakeText(model.OsPreviewWarning, options.FontBody, FontWeights.Medium, "#EF9F27", options));

      if (!options.OmitMemoryUpgradeNote && model.OnboardMemoryNote != null)
         children.Add(MakeIconLine("MEM", model.OnboardMemoryNote, "#8AA0B0", options));

      return MakeCard(children, options);
   }

   private static UIElement BuildStorageCard(FleaMarketListingModel model, CompressionOptions options)
   {
      var children = new List<UIElement>
      {
         MakeSectionHeader("ストレージ", "SSD", options)
      };

      if (model.StorageCapacityLine != null)
         children.Add(MakeText(model.StorageCapacityLine, options.FontBody, FontWeights.Medium, "#FFFFFF", options));

      if (model.StorageFreeLine != null)
         children.Add(MakeText(model.StorageFreeLine, options.FontBody, FontWeights.Medium, "#5DCAA5", options));

      if (model.StorageWearLine != null)
      {
         // Amber when the wear text contains either marker; otherwise green. The comparison is
         // ordinal, so the exact characters must appear.
         var wearColor = model.StorageWearLine.Contains("要確認", StringComparison.Ordinal)
                         || model.StorageWearLine.Contains("注意", StringComparison.Ordinal)
            ? "#EF9F27"
            : "#5DCAA5";
         children.Add(MakeText(model.StorageWearLine, options.FontBody, FontWeights.Medium, wearColor, options));
      }

      if (model.StorageWarningLine != null)
      {
         // Only text containing 異常警告：なし keeps the neutral colour; any other warning line is amber.
         var warnColor = model.StorageWarningLine.Contains("異常警告：なし", StringComparison.Ordinal)
            ? "#C0D8E8"
            : "#EF9F27";
         children.Add(MakeText(model.StorageWarningLine, options.FontBody, FontWeights.Medium, warnColor, options));
      }

      return MakeCard(children, options);
   }

   private static UIElement BuildBatteryCard(FleaMarketListingModel model, CompressionOptions options)
   {
      var children = new List<UIElement>
      {
         MakeSectionHeader("バッテリー", "BAT", options)
      };

      if (model.BatteryLine1 != null)
      {
         // Amber only when the first battery line contains 要確認; otherwise white.
         var color = model.BatteryLine1.Contains("要確認", StringComparison.Ordinal) ? "#EF9F27" : "#FFFFFF";
         children.Add(MakeText(model.BatteryLine1, options.FontBody, FontWeights.Medium, color, options));
      }

      // The second battery line is the one battery line that the options can drop.
      if (!options.OmitBatteryLine2 && model.BatteryLine2 != null)
         children.Add(MakeText(model.BatteryLine2, options.FontBody, FontWeights.Normal, "#C0D8E8", options));

      if (model.BatteryLine3 != null)
         children.Add(MakeText(model.BatteryLine3, options.FontBody, FontWeights.Normal, "#8AA0B0", options));

      return MakeCard(children, options);
   }

   private static UIElement BuildFooter(FleaMarketListingModel model, CompressionOptions options)
   {
      return MakeText(model.FooterLine, options.FontBody, FontWeights.Normal, "#8AA0B0", options);
   }

   /// <summary>
   /// Draws a large 40-pixel badge followed by the title; the 6-pixel bottom margin is fixed and
   /// does not shrink with the options.
   /// </summary>
   private static UIElement MakeSectionHeader(string title, string iconLabel, CompressionOptions options)
   {
      var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 6) };
      row.Children.Add(MakeIconBadge(iconLabel, options));
      row.Children.Add(MakeText(title, options.FontSection, FontWeights.SemiBold, "#00E5FF", options));
      return row;
   }

   private static UIElement MakeIconLine(string iconLabel, string text, string color, CompressionOptions options)
   {
      var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 2) };
      row.Children.Add(MakeIconBadge(iconLabel, options, small: true));
      // 1028 leaves room for the 34-pixel small badge and its 10-pixel right margin: 34 + 10 +
      // 1028 = 1072.
      row.Children.Add(MakeText(text, options.FontBody, FontWeights.Medium, color, options, wrapWidth: 1028));
      return row;
   }

   /// <summary>
   /// Draws a circle with a short centred label. Its size (40, or 34 when small) and label font (12
   /// or 11) are constants, so badges keep the same size at every tier and scale.
   /// </summary>
   private static UIElement MakeIconBadge(string label, CompressionOptions options, bool small = false)
   {
      var size = small ? 34d : 40d;
      var fontSize = small ? 11d : 12d;
      var grid = new Grid { Width = size, Height = size, Margin = new Thickness(0, 0, 10, 0) };
      grid.Children.Add(new Ellipse { Width = size, Height = size, Fill = Brush("#1A2A3A"), Stroke = Brush("#00E5FF"), StrokeThickness = 1.5 });
      grid.Children.Add(new TextBlock
      {
         Text = label,
         FontSize = fontSize,
         FontWeight = FontWeights.SemiBold,
         Foreground = Brush("#00E5FF"),
         HorizontalAlignment = HorizontalAlignment.Center,
         VerticalAlignment = VerticalAlignment.Center,
         FontFamily = new FontFamily("Segoe UI, Meiryo UI, Yu Gothic UI, sans-serif")
      });
      return grid;
   }

   /// <summary>
   /// Wraps the children in a rounded card 1100 wide. Only the padding comes from the options;
   /// border and corner radius are fixed.
   /// </summary>
   private static UIElement MakeCard(IReadOnlyList<UIElement> children, CompressionOptions options)
   {
      var inner = new StackPanel();
      foreach (var child in children)
         inner.Children.Add(child);
      return new Border
      {
         Background = Brush("#121A24"),
         BorderBrush = Brush("#243444"),
         BorderThickness = new Thickness(1),
         CornerRadius = new CornerRadius(10),
         Padding = new Thickness(options.CardPaddingHorizontal, options.CardPaddingVertical, options.CardPaddingHorizontal, options.CardPaddingVertical),
         Width = FleaMarketListingLayoutEngine.ContentWidth,
         Child = inner
      };
   }

   /// <summary>
   /// Draws a bullet glyph followed by wrapping text capped at 1064, both in the same colour.
   /// </summary>
   private static UIElement MakeBullet(string text, string color, CompressionOptions options)
   {
      var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 2, 0, 0) };
      row.Children.Add(MakeText("・", options.FontBody, FontWeights.Normal, color, options));
      row.Children.Add(MakeText(text, options.FontBody, FontWeights.Normal, color, options, wrapWidth: 1064));
      return row;
   }

   /// <summary>
   /// An empty Border of fixed height that draws nothing, so it never counts as content in the
   /// pixel checks.
   /// </summary>
   private static UIElement Spacer(double h) => new Border { Height = h };

   /// <summary>
   /// Each text block wraps and caps its width at 1060 unless a wrapWidth is given. Line height is
   /// 1.2 times the font size, e.g. a 20-pixel font gives 24-pixel lines, so line height shrinks
   /// together with the font.
   /// </summary>
   private static TextBlock MakeText(string text, double size, FontWeight weight, string color, CompressionOptions options, double? wrapWidth = null)
   {
      return new TextBlock
      {
         Text = text,
         FontSize = size,
         FontWeight = weight,
         Foreground = Brush(color),
         TextWrapping = TextWrapping.Wrap,
         MaxWidth = wrapWidth ?? 1060,
         Margin = new Thickness(0, 1, 0, 1),
         FontFamily = new FontFamily("Segoe UI, Meiryo UI, Yu Gothic UI, sans-serif"),
         LineHeight = size * 1.2
      };
   }

   /// <summary>
   /// Parses a #RRGGBB string through BrushConverter and freezes the result so it is read-only;
   /// each call creates a new brush.
   /// </summary>
   private static SolidColorBrush Brush(string hex)
   {
      var brush = (SolidColorBrush)new BrushConverter().ConvertFromString(hex)!;
      brush.Freeze();
      return brush;
   }
}
