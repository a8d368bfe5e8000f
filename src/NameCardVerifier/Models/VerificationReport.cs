/*
 * Holds one PDF's verification tally: page and set counts, per-set CardSetResult entries, the
 * OrgCheckLabel text and the OutlineDetected flag.
 */
using System.Collections.Generic;
using System.IO;

namespace NameCardVerifier.Models;

public class VerificationReport
{
    public string PdfPath { get; set; } = string.Empty;
    public string FileName => Path.GetFileName(PdfPath);

    public int TotalPages { get; set; }
    public int TotalSets { get; set; }
    public int PassedSets { get; set; }
    public int FailedSets { get; set; }

    public string OrgCheckLabel { get; set; } = string.Empty;

    public List<CardSetResult> Sets { get; set; } = new();

    /// <summary>
    /// A file with zero sets never counts as passed, even though FailedSets is then 0.
    /// </summary>
    public bool IsAllPassed => FailedSets == 0 && TotalSets > 0;

    public bool OutlineDetected { get; set; }
}
