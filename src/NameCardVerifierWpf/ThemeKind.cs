/*
 * Public enum of three theme choices, with White first and so the default.
 */
namespace NameCardVerifierWpf;

public enum ThemeKind
{
    White,
    Ivory,
    Dark,
}
