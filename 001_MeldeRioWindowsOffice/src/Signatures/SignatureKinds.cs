/*
 * Signature status values, reasons a signature is invalid, and sources of signing time.
 */
namespace MeldeRio.Windows.Office.Signatures;

public enum InvalidReason { Digest, Cms, ByteRange, Unsupported }

public enum SignatureStatus { Valid, ChangedAfterSigning, Invalid, NotTrusted, None }

public enum TimeSource { Timestamp, Claimed }
