/*
 * Renders the SVG file named first to the PNG path named second, using system fonts, and prints
 * the SVG's size.
 */
using System;
using System.IO;
using ResvgNet;

if (args.Length != 2)
{
  Console.Error.WriteLine("usage: ConvertSvg input.svg output.png");
  return 1;
}

using var options = new SvgOptions(null);
options.SetupSystemFonts();
var size = Interop.ConvertFile(args[0], args[1], options);
Console.WriteLine($"SVG size {size.Width}x{size.Height}; PNG written to {Path.GetFullPath(args[1])}");
return 0;
