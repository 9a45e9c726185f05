/*
 * Runs Interop.ConvertFile and TryConvertFile end to end on real files in a temporary directory
 * for each test. Each test writes SVG markup to in.svg and converts it to out.png. It then checks
 * the returned SVG size, the PNG header's dimensions, an error code or exception, or whether two
 * renders differ byte for byte. Font and language tests change the shared SvgOptions between
 * renders, so call order within a test matters.
 */
using System;
using System.Buffers.Binary;
using System.Drawing;
using System.IO;
using Xunit;

namespace ResvgNet.Tests
{
  // One class, so that its tests run one at a time: the native library sets LANGUAGE for each conversion
  public class ConvertFileTests : IDisposable
  {
    private const string Svg = "<svg xmlns='http://www.w3.org/2000/svg' ";
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own directory, which
    /// Dispose deletes afterwards.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    private readonly SvgOptions _options = new SvgOptions(null);

    private string Png => Path.Combine(_dir, "out.png");

    private string Write(string svg)
    {
      var path = Path.Combine(_dir, "in.svg");
      File.WriteAllText(path, svg);
      return path;
    }

    private static string Text(string family) =>
      $"{Svg}width='60' height='20'><text y='15' font-family='{family}'>Ab</text></svg>";

    /// <summary>
    /// Every call overwrites the same in.svg and out.png, so keep the returned bytes before
    /// rendering again.
    /// </summary>
    private byte[] Render(string svg, SvgOptions options)
    {
      Interop.ConvertFile(Write(svg), Png, options);
      return File.ReadAllBytes(Png);
    }

    private Size PngSize()
    {
      var png = File.ReadAllBytes(Png);
      // Width and height sit at bytes 16 and 20, after the 8-byte PNG signature and the IHDR
      // chunk's length and type fields.
      return new Size(BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
    }

    [Fact]
    public void ConvertsSvgToPngOfItsSize()
    {
      var svg = Write(Svg + "width='600' height='300'><rect width='9' height='9'/></svg>");
      Assert.Equal(new Size(600, 300), Interop.ConvertFile(svg, Png, _options));
      Assert.Equal(new Size(600, 300), PngSize());
    }

    [Theory]
    [InlineData("viewBox='0 0 100 50'", 100, 50, 512, 256)]
    [InlineData("width='1000' height='4096'", 1000, 4096, 500, 2048)]
    public void BringsLongerSideBetweenMinAndMax(string size, int svgWidth, int svgHeight, int pngWidth, int pngHeight)
    {
      // A viewBox of 100x50 has its longer side raised to 512, and the height follows at 256. For
      // 1000x4096 the height is lowered to 2048 and the width to 500, so the ratio is kept.
      var svg = Write($"{Svg}{size}/>");
      Assert.Equal(new Size(svgWidth, svgHeight), Interop.ConvertFile(svg, Png, _options));
      Assert.Equal(new Size(pngWidth, pngHeight), PngSize());
    }

    [Fact]
    public void ReportsErrors()
    {
      var missing = Path.Combine(_dir, "missing", "in.svg");
      Assert.Equal(ConvertFileResult.FileNotFoundError, Interop.TryConvertFile(missing, Png, _options, out _));
      Assert.Throws<FileNotFoundException>(() => Interop.ConvertFile(missing, Png, _options));
      var svg = Write(Svg + "width='9' height='9'/>");
      // A missing output directory gives the same code as a missing input file.
      Assert.Equal(ConvertFileResult.FileNotFoundError, Interop.TryConvertFile(svg, missing, _options, out _));
      Assert.Equal(ConvertFileResult.SvgProcessingError, Interop.TryConvertFile(Write("no svg"), Png, _options, out _));
    }

    [Fact]
    public void RendersTextWithLoadedFontsOnly()
    {
      using var folder = new SvgOptions(null);
      var none = Render(Text("DejaVu Serif"), folder);
      folder.LoadFontsDirectory("/usr/share/fonts/truetype/dejavu");
      _options.SetupSystemFonts();
      var system = Render(Text("DejaVu Serif"), _options);
      Assert.NotEqual(none, system);
      // Loading only the DejaVu folder produces bytes identical to the system-font render.
      Assert.Equal(system, Render(Text("DejaVu Serif"), folder));
      Assert.Throws<DirectoryNotFoundException>(() => folder.LoadFontsDirectory(Path.Combine(_dir, "missing")));
    }

    [Fact]
    public void SetsFamilyOfGenericFontType()
    {
      _options.SetupSystemFonts();
      var serif = Render(Text("serif"), _options);
      // Maps the generic serif keyword to a monospace family, which must change the output.
      _options.SetDefaultFontFamily("DejaVu Sans Mono", DefaultFontTypes.Serif);
      Assert.NotEqual(serif, Render(Text("serif"), _options));
    }

    [Fact]
    public void MatchesSystemLanguageAgainstLanguages()
    {
      const string svg = Svg + "width='9' height='9'><switch>"
        + "<rect systemLanguage='en' width='9' height='9'/><circle systemLanguage='de' r='9'/></switch></svg>";
      var english = Render(svg, _options);
      _options.ClearLanguages();
      var none = Render(svg, _options);
      // A switch renders its first child whose systemLanguage matches, so adding German should
      // select the circle.
      _options.AddLanguage("de");
      var german = Render(svg, _options);
      Assert.NotEqual(english, german);
      Assert.NotEqual(none, german);
    }

    public void Dispose()
    {
      _options.Dispose();
      Directory.Delete(_dir, true);
    }
  }
}
