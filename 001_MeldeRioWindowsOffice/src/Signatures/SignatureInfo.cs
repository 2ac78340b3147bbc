using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace MeldeRio.Windows.Office.Signatures;

public sealed record SignatureInfo
{
    public string FieldName { get; init; } = "";

    /// <summary>CN from the signing certificate — the person who signed.</summary>
    public string SignerName { get; init; } = "";

    public string Organization { get; init; } = "";

    /// <summary>Issuer DN of the signing certificate.</summary>
    public string Issuer { get; init; } = "";

    /// <summary>Signing time; from the RFC 3161 timestamp when present, else a declared /M only.</summary>
    public DateTimeOffset? SigningTime { get; init; }

    /// <summary>
    /// Defaults to Claimed, so a signing time is treated as declared unless a timestamp is shown to
    /// back it.
    /// </summary>
    public TimeSource TimeSource { get; init; } = TimeSource.Claimed;
    public bool TimestampProblem { get; init; }

    public string Reason { get; init; } = "";
    public string Location { get; init; } = "";
    public string ContactInfo { get; init; } = "";
    public string SubFilter { get; init; } = "";
    public string DigestAlgorithm { get; init; } = "";

    // ── status ──
    public SignatureStatus Status { get; init; } = SignatureStatus.Invalid;
    /// <summary>
    /// Null when no reason was recorded; Status still defaults to Invalid even then.
    /// </summary>
    public InvalidReason? InvalidReason { get; init; }
    /// <summary>
    /// Not for display; show InvalidReason to users instead.
    /// </summary>
    public string InvalidDetail { get; init; } = "";   // raw diagnostic, logs only

    // ── coverage: what changed after this signed ──
    public string ChangeDetail { get; init; } = "";
    /// <summary>
    /// When true, ChangedPages cannot be relied on as complete, even if empty.
    /// </summary>
    public bool LaterChangesUnknown { get; init; }
    /// <summary>
    /// Page 0 is the first page.
    /// </summary>
    public IReadOnlyList<int> ChangedPages { get; init; } = Array.Empty<int>();  // 0-based; empty = none
    public bool CoversWholeRevision { get; init; }

    // ── certificate chain ──
    public IReadOnlyList<SignatureCertificate> Certificates { get; init; } = Array.Empty<SignatureCertificate>();
    /// <summary>
    /// Raw certificate bytes; empty when no leaf certificate was captured.
    /// </summary>
    public byte[] LeafCertificate { get; init; } = Array.Empty<byte>();
    public IReadOnlyList<X509ChainStatusFlags> ChainStatus { get; init; } = Array.Empty<X509ChainStatusFlags>();

    // ── location: the signature widget on its drawn page ──
    public SignatureArea? Area { get; init; }
}

/// <summary>Where a signature's widget sits on the page it is drawn on — for navigation.</summary>
public sealed record SignatureArea(int Page, Pdf.PdfTextRect Rect);
