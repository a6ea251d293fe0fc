// Stand-in for Aspose.Pdf.Devices (PngDevice, Resolution): a page is rendered to PNG by Debian's
// poppler-utils (the pdftoppm command), which must be installed; otherwise Process throws.
using System;
using System.Diagnostics;
using System.IO;

namespace Aspose.Pdf.Devices
{
    public sealed partial class Resolution
    {
        public Resolution(int value) { X = Y = value; }
        public Resolution(int valueX, int valueY) { X = valueX; Y = valueY; }
        public int X { get; }
        public int Y { get; }
    }

    public sealed partial class PngDevice
    {
        public PngDevice() : this(new Resolution(150)) { }
        public PngDevice(Resolution resolution) { Resolution = resolution ?? new Resolution(150); }

        public Resolution Resolution { get; }

        /// <summary>Writes the page as a PNG image to output.</summary>
        public void Process(Page page, Stream output)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (output == null) throw new ArgumentNullException(nameof(output));
            var dir = Path.Combine(Path.GetTempPath(), "aspose-pdf-stub-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                // The single page is copied into its own file, so the rest of the document is not rendered.
                var single = new Document();
                single.Pages.Add(page);
                var pdf = Path.Combine(dir, "page.pdf");
                single.Save(pdf);
                var prefix = Path.Combine(dir, "page");
                // Only Resolution.X reaches pdftoppm, so a different vertical resolution is
                // ignored; Aspose.Pdf renders the page itself without an external program.
                Run("pdftoppm", $"-png -r {Resolution.X} -singlefile \"{pdf}\" \"{prefix}\"");
                using (var fs = File.OpenRead(prefix + ".png")) fs.CopyTo(output);
            }
            finally
            {
                try { Directory.Delete(dir, true); } catch (Exception) { }
            }
        }

        internal static void Run(string exe, string args)
        {
            var psi = new ProcessStartInfo(exe, args)
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                RedirectStandardOutput = true,
                CreateNoWindow = true
            };
            System.Diagnostics.Process p;
            try
            {
                p = System.Diagnostics.Process.Start(psi);
            }
            catch (Exception e)
            {
                throw new InvalidOperationException($"'{exe}' could not be started (install poppler-utils).", e);
            }
            using (p)
            {
                var err = p.StandardError.ReadToEndAsync();
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                if (p.ExitCode != 0) throw new InvalidOperationException($"{exe} failed ({p.ExitCode}): {err.Result}");
            }
        }
    }
}
