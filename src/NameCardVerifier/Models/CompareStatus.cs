/*
 * Enumerates five outcomes a comparison can report; it carries no behavior.
 */
namespace NameCardVerifier.Models;

public enum CompareStatus
{
    Match,
    Mismatch,
    FrontOnly,
    BackOnly,
    Missing,
}
