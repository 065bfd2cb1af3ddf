/*
 * Builds a listing model from the diagnosis and, unless the model blocks export, composes the
 * paste text, renders the JPEG pages and writes the text file as UTF-8. It returns a result
 * holding either the written paths or an error message. File names come from the diagnosis time,
 * so exporting the same diagnosis again reuses the same names. Any exception is caught and
 * reported as a failed result.
 */
using System.IO;
using System.Text;
using PelreNix.Assessment;

namespace PelreNix.FleaMarket;

public static class FleaMarketListingPackExporter
{
    public static FleaMarketListingPackResult Export(
        SystemInfo info,
        ScanAssessmentContext context,
        RulePackEvaluation eval,
        DiagnosticProfile profile,
        string outputDirectory,
        DateTimeOffset diagnosedAt)
    {
        try
        {
            // CreateDirectory also creates any missing parent folders.
            if (!Directory.Exists(outputDirectory))
                Directory.CreateDirectory(outputDirectory);

            // Uses the diagnosis time, not the export time, so names are stable for one diagnosis.
            var stamp = diagnosedAt.ToString("yyyyMMdd_HHmmss");
            var baseName = $"HG_出品用_{stamp}";
            var textPath = Path.Combine(outputDirectory, $"{baseName}.txt");

            var model = FleaMarketListingFormatter.Build(info, context, eval, profile, diagnosedAt);
            // The block check runs before any file is written, so a refused export leaves no files
            // behind. The fallback message is used only when the model gives no reason.
            if (model.BlockExport)
            {
                return new FleaMarketListingPackResult
                {
                    IsSuccess = false,
                    ErrorMessage = model.BlockReason
                        ?? "重大な異常が疑われるため、出品用画像は作成できません。"
                };
            }

            var primaryPath = Path.Combine(outputDirectory, $"{baseName}_1.jpg");
            // The second page path exists only when the battery block is shown, and null is passed
            // on to the renderer and returned as is.
            var secondaryPath = model.ShowBatteryBlock
                ? Path.Combine(outputDirectory, $"{baseName}_2.jpg")
                : null;

            var listingText = FleaMarketListingTextComposer.Compose(info, model, context, eval, profile, diagnosedAt);

            FleaMarketListingImageRenderer.RenderPagesToJpeg(model, primaryPath, secondaryPath);
            // The text file is written after the images, so if rendering throws, no text file is
            // written.
            File.WriteAllText(textPath, listingText, Encoding.UTF8);

            return new FleaMarketListingPackResult
            {
                IsSuccess = true,
                ImagePath = primaryPath,
                ImagePathSecondary = secondaryPath,
                TextPath = textPath
            };
        }
        catch (Exception ex)
        {
            // Files that were already written before the exception are not removed.
            return new FleaMarketListingPackResult { IsSuccess = false, ErrorMessage = ex.Message };
        }
    }
}
