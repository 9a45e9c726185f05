/*
 * Defines the value types exchanged with the native library: conversion status codes, the by-value
 * conversion result, and the rendering and font-category selectors passed to the options calls.
 */
using System;

// ReSharper disable InconsistentNaming
namespace ResvgNet
{
  /// <summary>
  /// Values run from 0 to 10 in declaration order and are compared directly against the native
  /// status.
  /// </summary>
  public enum ConvertFileResult
  {
    Ok = 0,
    NullArgumentError,
    FileNotFoundError,
    PermissionDeniedError,
    AlreadyExistsError,
    FileSystemError,
    SvgProcessingError,
    PixmapConstructionError,
    PngFormattingError,
    SvgRenderingError,
    UndefinedError
  }

  /// <summary>
  /// Field order sets the default sequential layout used to read the native return value.
  /// </summary>
  [Serializable]
  public struct ConversionResult
  {
    public ConvertFileResult ResultCategory;
    public uint SvgWidth;
    public uint SvgHeight;
  }

  public enum DefaultFontTypes
  {
    Serif = 0,
    SansSerif,
    Cursive,
    Fantasy,
    Monospace
  }

  public enum ImageRenderingMethods
  {
    OptimizeQuality = 0,
    OptimizeSpeed = 1
  }

  public enum ShapeRenderingMethods
  {
    OptimizeSpeed = 0,
    CrispEdges,
    GeometricPrecision
  }

  public enum TextRenderingMethods
  {
    OptimizeSpeed = 0,
    OptimizeLegibility,
    GeometricPrecision
  }
}
