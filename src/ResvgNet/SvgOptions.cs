/*
 * Owns one native options object per instance and exposes calls that change it in place. The
 * pointer sits in a private SafeHandle, so Dispose or finalization destroys it once. MinSize and
 * MaxSize stay managed and are read at each conversion.
 */
using System;
using System.IO;
using Microsoft.Win32.SafeHandles;

namespace ResvgNet
{
  public sealed class SvgOptions : IDisposable
  {
    private readonly SvgOptionsHandle _options;
    
    /// <summary>
    /// Passed to every Interop call; this read does not raise the SafeHandle's reference count.
    /// </summary>
    internal IntPtr Options => _options.DangerousGetHandle();
    
    public double MinSize { get; set; }
    public double MaxSize { get; set; }

    public SvgOptions(
      string resourcesDirectory,
      double dpi = 96.0,
      string defaultFontFamily = "Times New Roman",
      double defaultFontSize = 12.0,
      ShapeRenderingMethods shapeRenderingMethod = ShapeRenderingMethods.GeometricPrecision,
      TextRenderingMethods textRenderingMethod = TextRenderingMethods.OptimizeLegibility,
      ImageRenderingMethods imageRenderingMethod = ImageRenderingMethods.OptimizeQuality,
      bool keepNamedGroups = true,
      double minSize = 512.0,
      double maxSize = 2048.0
    )
    {
      // A zero or -1 return counts as invalid for this handle type, so DestroyOptions is not
      // called for it.
      _options = new SvgOptionsHandle(Interop.CreateOptions(
        resourcesDirectory,
        dpi,
        defaultFontFamily,
        defaultFontSize,
        shapeRenderingMethod,
        textRenderingMethod,
        imageRenderingMethod,
        keepNamedGroups
      ));
      // These limits are not sent at creation, so changing them affects only later conversions.
      MinSize = minSize;
      MaxSize = maxSize;
    }

    public void SetupSystemFonts() => Interop.SetupFonts(Options);

    public void ClearLanguages() => Interop.ClearLanguages(Options);

    public void AddLanguage(string languageCode)
    {
      languageCode = languageCode ?? throw new ArgumentNullException(nameof(languageCode));
      Interop.AddLanguage(Options, languageCode);
    }

    public void LoadFontsDirectory(string directory)
    {
      directory = directory ?? throw new ArgumentNullException(nameof(directory));

      // A missing directory raises DirectoryNotFoundException here instead of reaching the native
      // loader.
      if (!Directory.Exists(directory)) throw new DirectoryNotFoundException(nameof(directory));
      
      Interop.LoadFontsDirectory(Options, directory);
    }

    public void SetDefaultFontFamily(string family, DefaultFontTypes fontType)
    {
      family = family ?? throw new ArgumentNullException(nameof(family));
      Interop.SetDefaultFontFamily(Options, family, fontType);
    }

    public void Dispose() => _options.Dispose();

    private sealed class SvgOptionsHandle : SafeHandleZeroOrMinusOneIsInvalid
    {
      public SvgOptionsHandle(IntPtr handle) : base(true) => SetHandle(handle);

      /// <summary>
      /// Runs once for a valid handle, and returning true reports the release as successful.
      /// </summary>
      protected override bool ReleaseHandle()
      {
        Interop.DestroyOptions(handle);
        return true; 
      }
    }
  }
}
