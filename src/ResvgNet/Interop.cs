/*
 * Declares the entry points of the native resvg_net library and wraps its file conversion in two
 * managed calls. The options functions all take the native pointer that SvgOptions creates and
 * owns. TryConvertFile encodes both paths as UTF-16 bytes and passes them with that pointer and
 * the size limits held by SvgOptions. It returns the native status together with the SVG size.
 * ConvertFile calls it and turns each non-Ok status into an exception.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;

// ReSharper disable InconsistentNaming

namespace ResvgNet
{
  public static class Interop
  {
    public const string NativeLib = "resvg_net.dll";

    /// <summary>
    /// Returns a pointer to a new native options object, which SvgOptions takes over and later
    /// releases through DestroyOptions.
    /// </summary>
    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CreateOptions(
      string resourcesDirectory,
      double dpi,
      string defaultFontFamily,
      double defaultFontSize,
      ShapeRenderingMethods defaultShapeRenderingMethod,
      TextRenderingMethods defaultTextRenderingMethod,
      ImageRenderingMethods defaultImageRenderingMethod,
      bool keepNamedGroups
    );

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void DestroyOptions(IntPtr options);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetupFonts(IntPtr options);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void ClearLanguages(IntPtr options);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void AddLanguage(IntPtr options, string language);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void LoadFontsDirectory(IntPtr options, string directory);

    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetDefaultFontFamily(
      IntPtr options,
      string family,
      DefaultFontTypes fontType
    );

    /// <summary>
    /// Paths travel as byte buffers with explicit byte lengths rather than as marshaled strings,
    /// and the result struct comes back by value.
    /// </summary>
    [DllImport(NativeLib, CallingConvention = CallingConvention.Cdecl)]
    public static extern ConversionResult ConvertFile(
      ref byte inFile,
      uint inFileLength,
      ref byte outFile,
      uint outFileLength,
      IntPtr options,
      double maxSize,
      double minSize
    );

    public static ConvertFileResult TryConvertFile(
      string inFile,
      string outFile,
      SvgOptions options,
      out Size svgSize
    )
    {
      // With default settings UnicodeEncoding is little-endian UTF-16 and GetBytes adds no byte
      // order mark, so a 5-character path such as a.svg becomes 10 bytes.
      var encoding = new UnicodeEncoding();

      var inFileBytes = encoding.GetBytes(inFile);
      var outFileBytes = encoding.GetBytes(outFile);

      // A ref to element 0 passes the address of the array's first byte for the duration of the
      // call, and the lengths count bytes, not characters. An empty path yields an empty array, so
      // element 0 throws IndexOutOfRangeException before the native call.
      var result = ConvertFile(
        ref inFileBytes[0],
        (uint)inFileBytes.Length,
        ref outFileBytes[0],
        (uint)outFileBytes.Length,
        options.Options,
        options.MaxSize,
        options.MinSize
      );

      // Width and height are used only on success; any other status leaves the out size as an
      // empty Size of 0 by 0.
      svgSize = result.ResultCategory == ConvertFileResult.Ok
        ? new Size((int)result.SvgWidth, (int)result.SvgHeight)
        : new Size();

      return result.ResultCategory;
    }

    public static Size ConvertFile(string inFile, string outFile, SvgOptions options)
    {
      var result = TryConvertFile(inFile, outFile, options, out var size);

      // Ok falls through to return the size, and any status value not named in ConvertFileResult
      // reaches the default branch.
      switch (result)
      {
        case ConvertFileResult.NullArgumentError:
          throw new ArgumentNullException();
        case ConvertFileResult.FileSystemError:
          throw new System.IO.IOException("Unknown file system error");
        case ConvertFileResult.SvgProcessingError:
          throw new Exception("svg processing error");
        case ConvertFileResult.PixmapConstructionError:
          throw new Exception("pixmap construction error");
        case ConvertFileResult.SvgRenderingError:
          throw new Exception("svg rendering error");
        case ConvertFileResult.UndefinedError:
          throw new Exception("undefined error");
        case ConvertFileResult.FileNotFoundError:
          throw new System.IO.FileNotFoundException();
        case ConvertFileResult.PermissionDeniedError:
          throw new UnauthorizedAccessException();
        case ConvertFileResult.AlreadyExistsError:
          throw new System.IO.IOException("File already exists");
        case ConvertFileResult.PngFormattingError:
          throw new Exception("png formatting error");
        case ConvertFileResult.Ok:
          break;
        default:
          throw new Exception("unknown error");
      }

      return size;
    }
  }

  /// <summary>
  /// Carries a typed error value, and the message embeds that value's ToString, such as an enum
  /// member name.
  /// </summary>
  public class InteropException<T> : Exception
  {
    public T Error { get; private set; }

    public InteropException(T error) : base($"Something went wrong: {error}") => Error = error;
  }
}
