/* Stand-in for the Rust resvg_net library, whose resvg crate no registry here serves:
   the exports that src/ResvgNet/Interop.cs declares, written in C over librsvg, fontconfig and pango. */
#include <librsvg/rsvg.h>
#include <pango/pangocairo.h>
#include <pango/pangofc-fontmap.h>
#include <math.h>
#include <string.h>

enum { Ok, NullArgumentError, FileNotFoundError, PermissionDeniedError, AlreadyExistsError, FileSystemError,
  SvgProcessingError, PixmapConstructionError, PngFormattingError, SvgRenderingError, UndefinedError };

typedef struct { int ResultCategory; guint32 SvgWidth, SvgHeight; } ConversionResult;
typedef struct { GFile *resources; double dpi; char *css; FcConfig *fonts; GString *languages; } Options;

static const char *shapes[] = { "optimizeSpeed", "crispEdges", "geometricPrecision" };
static const char *texts[] = { "optimizeSpeed", "optimizeLegibility", "geometricPrecision" };
static const char *images[] = { "optimizeQuality", "optimizeSpeed" };
static const char *generics[] = { "serif", "sans-serif", "cursive", "fantasy", "monospace" };

Options *CreateOptions(const char *resourcesDirectory, double dpi, const char *defaultFontFamily,
  double defaultFontSize, int shape, int text, int image, int keepNamedGroups)
{
  Options *o = g_new0(Options, 1);
  o->resources = resourcesDirectory ? g_file_new_for_path(resourcesDirectory) : NULL;
  o->dpi = dpi;
  o->fonts = FcConfigCreate();
  o->languages = g_string_new("en");
  /* defaults for what the SVG does not set on its root, so that its own attributes win */
  o->css = g_strdup_printf("svg:not([font-family]) { font-family: \"%s\" } svg:not([font-size]) { font-size: %gpx }"
    " svg:not([shape-rendering]) { shape-rendering: %s } svg:not([text-rendering]) { text-rendering: %s }"
    " svg:not([image-rendering]) { image-rendering: %s }",
    defaultFontFamily, defaultFontSize, shapes[shape], texts[text], images[image]);
  return o;
}

void DestroyOptions(Options *o)
{
  g_clear_object(&o->resources);
  g_free(o->css);
  FcConfigDestroy(o->fonts);
  g_string_free(o->languages, TRUE);
  g_free(o);
}

void SetupFonts(Options *o)
{
  FcConfigParseAndLoad(o->fonts, NULL, FcTrue);
  FcConfigBuildFonts(o->fonts);
}

void LoadFontsDirectory(Options *o, const char *directory)
{
  FcConfigAppFontAddDir(o->fonts, (const FcChar8 *)directory);
}

void SetDefaultFontFamily(Options *o, const char *family, int fontType)
{
  char *rule = g_markup_printf_escaped("<fontconfig><match><test name=\"family\"><string>%s</string></test>"
    "<edit name=\"family\" mode=\"prepend_first\"><string>%s</string></edit></match></fontconfig>",
    generics[fontType], family);
  FcConfigParseAndLoadFromMemory(o->fonts, (const FcChar8 *)rule, FcTrue);
  g_free(rule);
}

void ClearLanguages(Options *o)
{
  g_string_truncate(o->languages, 0);
}

void AddLanguage(Options *o, const char *language)
{
  if (o->languages->len) g_string_append_c(o->languages, ':');
  g_string_append(o->languages, language);
}

static GFile *file_from_utf16(const guint8 *path, guint32 length)
{
  char *utf8 = g_utf16_to_utf8((const gunichar2 *)path, length / 2, NULL, NULL, NULL);
  GFile *file = g_file_new_for_path(utf8);
  g_free(utf8);
  return file;
}

static int file_error(GError *e)
{
  return g_error_matches(e, G_IO_ERROR, G_IO_ERROR_NOT_FOUND) ? FileNotFoundError
    : g_error_matches(e, G_IO_ERROR, G_IO_ERROR_PERMISSION_DENIED) ? PermissionDeniedError : FileSystemError;
}

static cairo_status_t write_png(void *stream, const unsigned char *data, unsigned int length)
{
  return g_output_stream_write_all(stream, data, length, NULL, NULL, NULL) ? CAIRO_STATUS_SUCCESS : CAIRO_STATUS_WRITE_ERROR;
}

ConversionResult ConvertFile(const guint8 *inFile, guint32 inFileLength, const guint8 *outFile, guint32 outFileLength,
  Options *o, double maxSize, double minSize)
{
  ConversionResult r = { NullArgumentError, 0, 0 };
  if (!inFile || !inFileLength || !outFile || !outFileLength || !o) return r;
  /* librsvg renders text with pango's default font map and matches systemLanguage against LANGUAGE */
  PangoFcFontMap *fonts = PANGO_FC_FONT_MAP(pango_cairo_font_map_get_default());
  pango_fc_font_map_set_config(fonts, o->fonts);
  pango_fc_font_map_config_changed(fonts);
  char *language = g_strdup(g_getenv("LANGUAGE"));
  g_setenv("LANGUAGE", o->languages->len ? o->languages->str : "C", TRUE);
  GError *e = NULL;
  GFile *in = file_from_utf16(inFile, inFileLength), *out = file_from_utf16(outFile, outFileLength);
  RsvgHandle *h = rsvg_handle_new_with_flags(RSVG_HANDLE_FLAGS_NONE);
  GFileInputStream *is = NULL;
  GFileOutputStream *os = NULL;
  cairo_surface_t *s = NULL;
  double w, ht;
  if (!(is = g_file_read(in, NULL, &e))) { r.ResultCategory = file_error(e); goto done; }
  /* relative hrefs resolve against the folder of the base file */
  GFile *base = o->resources ? g_file_get_child(o->resources, "base.svg") : g_object_ref(in);
  rsvg_handle_set_base_gfile(h, base);
  g_object_unref(base);
  rsvg_handle_set_dpi(h, o->dpi);
  r.ResultCategory = SvgProcessingError;
  if (!rsvg_handle_read_stream_sync(h, G_INPUT_STREAM(is), NULL, &e)
    || !rsvg_handle_set_stylesheet(h, (const guint8 *)o->css, strlen(o->css), &e)) goto done;
  if (!rsvg_handle_get_intrinsic_size_in_pixels(h, &w, &ht))
  {
    gboolean has_box;
    RsvgRectangle box;
    rsvg_handle_get_intrinsic_dimensions(h, NULL, NULL, NULL, NULL, &has_box, &box);
    w = has_box ? box.width : 0;
    ht = has_box ? box.height : 0;
  }
  r.SvgWidth = ceil(w);
  r.SvgHeight = ceil(ht);
  r.ResultCategory = PixmapConstructionError;
  if (!(w > 0 && ht > 0)) goto done;
  double longer = MAX(w, ht), scale = longer > maxSize ? maxSize / longer : longer < minSize ? minSize / longer : 1;
  RsvgRectangle viewport = { 0, 0, ceil(w * scale), ceil(ht * scale) };
  s = cairo_image_surface_create(CAIRO_FORMAT_ARGB32, viewport.width, viewport.height);
  if (cairo_surface_status(s)) goto done;
  cairo_t *cr = cairo_create(s);
  gboolean rendered = rsvg_handle_render_document(h, cr, &viewport, &e);
  cairo_destroy(cr);
  r.ResultCategory = SvgRenderingError;
  if (!rendered) goto done;
  if (!(os = g_file_replace(out, NULL, FALSE, G_FILE_CREATE_NONE, NULL, &e))) { r.ResultCategory = file_error(e); goto done; }
  cairo_status_t written = cairo_surface_write_to_png_stream(s, write_png, os);
  r.ResultCategory = written == CAIRO_STATUS_WRITE_ERROR || !g_output_stream_close(G_OUTPUT_STREAM(os), NULL, NULL)
    ? FileSystemError : written ? PngFormattingError : Ok;
done:
  if (language) g_setenv("LANGUAGE", language, TRUE);
  else g_unsetenv("LANGUAGE");
  g_free(language);
  g_clear_error(&e);
  g_clear_object(&in);
  g_clear_object(&out);
  g_clear_object(&is);
  g_clear_object(&os);
  g_clear_object(&h);
  g_clear_pointer(&s, cairo_surface_destroy);
  return r;
}
