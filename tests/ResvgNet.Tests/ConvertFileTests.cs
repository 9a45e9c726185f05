using System;
using System.Buffers.Binary;
using System.Drawing;
using System.IO;
using Xunit;

namespace ResvgNet.Tests
{
  public class ConvertFileTests : IDisposable
  {
    private readonly string _dir = Directory.CreateTempSubdirectory().FullName;
    private readonly SvgOptions _options = new SvgOptions(null);

    private string Png => Path.Combine(_dir, "out.png");

    private string Write(string svg)
    {
      var path = Path.Combine(_dir, "in.svg");
      File.WriteAllText(path, svg);
      return path;
    }

    private Size PngSize()
    {
      var png = File.ReadAllBytes(Png);
      return new Size(BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(png.AsSpan(20)));
    }

    [Fact]
    public void ConvertsSvgToPngOfItsSize()
    {
      var svg = Write("<svg xmlns='http://www.w3.org/2000/svg' width='600' height='300'><rect width='9' height='9'/></svg>");
      Assert.Equal(new Size(600, 300), Interop.ConvertFile(svg, Png, _options));
      Assert.Equal(new Size(600, 300), PngSize());
    }

    [Theory]
    [InlineData("viewBox='0 0 100 50'", 100, 50, 512, 256)]
    [InlineData("width='1000' height='4096'", 1000, 4096, 500, 2048)]
    public void BringsLongerSideBetweenMinAndMax(string size, int svgWidth, int svgHeight, int pngWidth, int pngHeight)
    {
      var svg = Write($"<svg xmlns='http://www.w3.org/2000/svg' {size}/>");
      Assert.Equal(new Size(svgWidth, svgHeight), Interop.ConvertFile(svg, Png, _options));
      Assert.Equal(new Size(pngWidth, pngHeight), PngSize());
    }

    [Fact]
    public void ReportsErrors()
    {
      var missing = Path.Combine(_dir, "missing", "in.svg");
      Assert.Equal(ConvertFileResult.FileNotFoundError, Interop.TryConvertFile(missing, Png, _options, out _));
      Assert.Throws<FileNotFoundException>(() => Interop.ConvertFile(missing, Png, _options));
      var svg = Write("<svg xmlns='http://www.w3.org/2000/svg' width='9' height='9'/>");
      Assert.Equal(ConvertFileResult.FileNotFoundError, Interop.TryConvertFile(svg, missing, _options, out _));
      Assert.Equal(ConvertFileResult.SvgProcessingError, Interop.TryConvertFile(Write("no svg"), Png, _options, out _));
    }

    public void Dispose()
    {
      _options.Dispose();
      Directory.Delete(_dir, true);
    }
  }
}
