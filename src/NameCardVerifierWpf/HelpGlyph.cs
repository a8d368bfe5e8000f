/*
 * Internal enum of four glyph choices, with None first and so the default.
 */
namespace NameCardVerifierWpf;

internal enum HelpGlyph { None, PdfImport, ExcelImport, ExcelExport }
