/*
 * Immutable description of one certificate in a signature's chain, including its validity window.
 */
using System;

namespace MeldeRio.Windows.Office.Signatures;

public sealed record SignatureCertificate(
    string Subject,
    string Issuer,
    DateTimeOffset NotBefore,
    DateTimeOffset NotAfter,
    string SerialNumber,
    string Thumbprint);
