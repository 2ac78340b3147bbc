/*
 * Pairs a list of signature details with one overall status.
 */
using System.Collections.Generic;

namespace MeldeRio.Windows.Office.Signatures;

public sealed record SignatureReport(
    IReadOnlyList<SignatureInfo> Signatures,
    SignatureStatus Overall);
