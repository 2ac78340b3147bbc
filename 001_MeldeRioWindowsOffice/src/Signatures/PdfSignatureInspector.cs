/*
 * Checks the digital signatures in a PDF and reports, for each one, the signer, the time, the
 * certificate chain, whether its bytes verify, and whether the file was changed after it. Inspect
 * pairs signatures read by the native Pdfium document with signature fields found by walking the
 * PdfSharp AcroForm tree, adding any field that has no native counterpart. Each signature then
 * goes through the private Inspect steps: ByteRange and revision checks, CMS decoding, digest
 * comparison, timestamp and chain building, and finally a query to RevisionChanges for later
 * edits. The overall report status is the most severe status among the signatures.
 */
using System.Formats.Asn1;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.IO;

namespace MeldeRio.Windows.Office.Signatures;

public sealed class PdfSignatureInspector
{
    /// <summary>
    /// Optional hook run on each chain policy before Chain sets its own offline settings, so it can
    /// change trust setup but not the flags, revocation mode or downloads set after it.
    /// </summary>
    private readonly Action<X509ChainPolicy>? _configureChain;
    /// <summary>
    /// Files larger than this (64 &lt;&lt; 20 = 67,108,864 bytes by default) are not read into
    /// memory.
    /// </summary>
    internal long InMemoryLimit { get; init; } = 64L << 20;
    public PdfSignatureInspector() { }
    internal PdfSignatureInspector(Action<X509ChainPolicy>? configureChain)
    { _configureChain = configureChain; }

    public SignatureReport Inspect(string path, string? password = null)
    {
        // The native document is opened first because its signature list decides what happens to
        // oversized files.
        using var native = PdfiumDocument.Open(path, password);
        var signatures = native.ReadSignatures().ToList();
        // An oversized file with signatures throws Unsupported, and one without signatures reports
        // None without reading its bytes.
        if (new FileInfo(path).Length > InMemoryLimit)
        {
            if (signatures.Count != 0)
                throw new OfficeException(OfficeErrorKind.Unsupported, path,
                    null, "Signature inspection supports PDFs up to 64 MiB.");
            return new([], SignatureStatus.None);
        }
        var bytes = File.ReadAllBytes(path);
        // RevisionChanges is kept for the whole call: it supplies the parsed document here and
        // later judges what changed after each signed revision.
        using var revisions = new RevisionChanges(bytes, password);
        PdfDocument? document;
        try
        {
            // A parse failure leaves document null, so inspection goes on with the native
            // signatures only and with no fields or page map.
            document = revisions.Document(bytes.Length);
        }
        catch (Exception error) when (ParseFailure(error)) { document = null; }
        List<SignatureField> fields = [];
        try { if (document != null) fields = Fields(document); }
        catch (Exception error) when (ParseFailure(error)) { }
        // Each native signature may be claimed by one field only; removing the match means two
        // fields with the same ByteRange need two native signatures.
        var unmatched = signatures.ToList();
        foreach (var field in fields)
        {
            var range = Range(field.Signature);
            var index = unmatched.FindIndex(signature =>
                signature.ByteRange.AsSpan().SequenceEqual(range));
            if (index >= 0)
            {
                unmatched.RemoveAt(index);
                continue;
            }
            byte[] contents;
            try { contents = SignatureBytes.ReadContents(bytes, range); }
            catch (Exception error) when (ParseFailure(error)) { contents = []; }
            // A field the native reader did not report is added as an extra signature; if its
            // /Contents cannot be read, an empty array is used and later checks mark it invalid.
            signatures.Add(new PdfiumSignature(range, contents,
                Text("/SubFilter"), Text("/Reason"), Text("/M")));
            // Reads a text entry from the field's /V dictionary; names lose their leading slash,
            // and missing or other types give "".
            string Text(string key) => Resolve(field.Signature.Elements[key]) switch
            {
                PdfString text => text.Value,
                PdfStringObject text => text.Value,
                PdfName name => name.Value.TrimStart('/'),
                _ => "",
            };
        }
        if (signatures.Count == 0) return new([], SignatureStatus.None);
        // Maps both page object IDs and annotation object IDs to a page index; TryAdd keeps the
        // first page when an ID occurs twice.
        Dictionary<PdfObjectID, int> widgetPages = [];
        try
        {
            if (document != null)
                for (var page = 0; page < document.PageCount; page++)
                {
                    var pageReference = document.Pages[page].Reference;
                    if (pageReference != null)
                        widgetPages.TryAdd(pageReference.ObjectID, page);
                    foreach (PdfItem annotation in
                        document.Pages[page].Elements.GetArray("/Annots")?.Elements
                            ?? Enumerable.Empty<PdfItem>())
                        if (annotation is PdfReference reference)
                            widgetPages.TryAdd(reference.ObjectID, page);
                }
        }
        catch (Exception error) when (ParseFailure(error)) { }
        // Finds the field with the same ByteRange and removes it, so signatures with equal ranges
        // receive distinct fields; returns null when none matches or the comparison fails.
        SignatureField Field(PdfiumSignature signature)
        {
            try
            {
                var field = fields.FirstOrDefault(field =>
                    Range(field.Signature).SequenceEqual(signature.ByteRange));
                if (field != null) fields.Remove(field);
                return field!;
            }
            catch (Exception error) when (ParseFailure(error)) { return null!; }
        }
        (int Offset, SignatureInfo Info) Entry(PdfiumSignature signature)
        {
            var field = Field(signature);
            var entry = Inspect(bytes, signature, field, revisions);
            return (entry.Offset, entry.Info with
            {
                Area = Area(native, field, widgetPages),
            });
        }
        // Entries are ordered by the end of their signed revision; signatures that failed before
        // that offset was known keep int.MaxValue and come last.
        SignatureInfo[] infos = signatures.Select(Entry).OrderBy(entry => entry.Offset)
            .Select(entry => entry.Info).ToArray();
        // The report takes the worst status by Severity: for example, one Valid and one NotTrusted
        // signature give NotTrusted.
        return new(Array.AsReadOnly(infos), infos.MaxBy(info => Severity(info.Status))!.Status);
    }

    private (int Offset, SignatureInfo Info) Inspect(
        byte[] bytes, PdfiumSignature signature, SignatureField? field,
        RevisionChanges revisions)
    {
        // Starts from the native data, with the /M string as the signing time until a claimed or
        // timestamped time replaces it.
        var info = new SignatureInfo
        {
            FieldName = field?.Name ?? "",
            SubFilter = signature.SubFilter,
            Reason = signature.Reason,
            SigningTime = PdfTime(signature.Time),
        };
        // reason and step record the phase reached, so the catch at the end can say where and why
        // the signature failed.
        var revisionEnd = int.MaxValue;
        var reason = InvalidReason.ByteRange;
        var step = "ByteRange/dictionary validation";
        try
        {
            info = info with
            {
                Location = field?.Signature.Elements.GetString("/Location") ?? "",
                ContactInfo = field?.Signature.Elements.GetString("/ContactInfo") ?? "",
            };
            // Validate returns the offset where the signed revision ends; the field position is -1
            // when no field was matched.
            revisionEnd = SignatureBytes.Validate(
                bytes, field?.Position ?? -1, signature.ByteRange, signature.Contents);
            // The signed bytes must end at a startxref/%%EOF trailer, so the signature covers a
            // whole revision, not part of one.
            if (!RevisionEndsAt(bytes, revisionEnd))
                throw new InvalidDataException(
                    "Signature does not cover a complete revision.");
            info = info with { CoversWholeRevision = true };
            reason = InvalidReason.Unsupported;
            step = "SubFilter support";
            if (signature.SubFilter is not ("adbe.pkcs7.detached"
                or "ETSI.CAdES.detached" or "adbe.pkcs7.sha1"))
                throw new InvalidDataException("Unsupported signature encoding.");
            reason = InvalidReason.Cms;
            step = "CMS ASN.1 envelope/padding";
            // ReadEncodedValue takes only the first BER element; whatever follows in /Contents is
            // padding.
            var asn = new AsnReader(signature.Contents, AsnEncodingRules.BER);
            var envelope = asn.ReadEncodedValue();
            // The CMS body is bounded by the exact DER envelope; only zero bytes may
            // pad the fixed-size /Contents field.
            if (signature.Contents.AsSpan(envelope.Length).ContainsAnyExcept((byte)0))
                throw new CryptographicException(
                    "Nonzero bytes follow the CMS envelope.");
            SignedCms cms = new();
            step = "SignedCms.Decode (original Contents)";
            cms.Decode(envelope.Span);
            // Only the single signer is checked, so a CMS with several signers is rejected rather
            // than half-checked.
            if (cms.SignerInfos.Count != 1)
                throw new CryptographicException("Expected one signer per PDF signature.");
            var signer = cms.SignerInfos[0];
            step = "signer-certificate lookup";
            var certificate = signer.Certificate
                ?? throw new CryptographicException("Missing signer certificate.");
            step = "signer certificate name/details extraction";
            info = info with
            {
                SignerName = NamePart(certificate.SubjectName, "2.5.4.3"),
                Organization = NamePart(certificate.SubjectName, "2.5.4.10"),
                Issuer = NamePart(certificate.IssuerName, "2.5.4.3"),
                LeafCertificate = certificate.RawData,
                Certificates = Array.AsReadOnly([Certificate(certificate)]),
            };
            step = "claimed signingTime attribute";
            // A signed signingTime attribute overrides /M, but only as a claim; TimeSource is
            // changed only by a verified timestamp.
            info = info with { SigningTime = ClaimedTime(signer) ?? info.SigningTime };
            var algorithm = Algorithm(signer.DigestAlgorithm.Value!);
            // An unknown digest OID ends inspection here with Unsupported as the reason, without
            // setting a status.
            if (algorithm == default)
                return (revisionEnd, info with
                {
                    InvalidReason = InvalidReason.Unsupported,
                    InvalidDetail = "Digest algorithm support: unsupported algorithm OID.",
                });
            info = info with { DigestAlgorithm = algorithm.Name! };
            var ranges = signature.ByteRange;
            reason = InvalidReason.Digest;
            step = "ByteRange hashing";
            using IncrementalHash hash = IncrementalHash.CreateHash(
                signature.SubFilter == "adbe.pkcs7.sha1"
                ? HashAlgorithmName.SHA1 : algorithm);
            // Hashes the two signed segments: bytes 0 up to ranges[1], then ranges[3] bytes from
            // ranges[2], skipping the /Contents hole between them.
            hash.AppendData(bytes, 0, ranges[1]);
            hash.AppendData(bytes, ranges[2], ranges[3]);
            var literalDigest = hash.GetHashAndReset();
            SignedCms content;
            // adbe.pkcs7.sha1 always hashes with SHA-1 and expects that digest as the CMS
            // encapsulated content, which is then verified as is.
            if (signature.SubFilter == "adbe.pkcs7.sha1")
            {
                step = "encapsulated SHA-1 vs ByteRange digest";
                if (!CryptographicOperations.FixedTimeEquals(
                    cms.ContentInfo.Content, literalDigest))
                    throw new CryptographicException("Signed revision digest differs.");
                content = cms;
            }
            else
            {
                step = "detached messageDigest vs ByteRange hash";
                // Detached signatures must carry no content of their own; the signed content is
                // rebuilt from the file below.
                if (cms.ContentInfo.Content.Length != 0)
                    throw new CryptographicException(
                        "Detached signature contains embedded content.");
                var digests = signer.SignedAttributes.Cast<CryptographicAttributeObject>()
                    .Where(attribute => attribute.Oid.Value
                        == "1.2.840.113549.1.9.4").ToArray();
                // When signed attributes exist, exactly one messageDigest (1.2.840.113549.1.9.4)
                // with one value must be there; with no signed attributes there is nothing to
                // compare here, and the rebuilt content carries the check.
                if (signer.SignedAttributes.Count > 0 && (digests.Length != 1
                    || digests[0].Values.Count != 1))
                    throw new CryptographicException(
                        "Expected exactly one messageDigest attribute value.");
                if (signer.SignedAttributes.Count > 0)
                {
                    // The attribute value must be exactly one OCTET STRING, with nothing after it.
                    var digestReader = new AsnReader(digests[0].Values[0].RawData,
                        AsnEncodingRules.BER);
                    var digest = digestReader.ReadOctetString();
                    digestReader.ThrowIfNotEmpty();
                    if (!CryptographicOperations.FixedTimeEquals(digest, literalDigest))
                        throw new CryptographicException(
                            "Signed revision digest differs.");
                }
                // Concatenates the two segments as the detached content; checked throws
                // OverflowException if the lengths overflow, and that is reported as a CMS
                // failure.
                var detached = new byte[checked(ranges[1] + ranges[3])];
                bytes.AsSpan(0, ranges[1]).CopyTo(detached);
                bytes.AsSpan(ranges[2], ranges[3]).CopyTo(detached.AsSpan(ranges[1]));
                content = new SignedCms(new ContentInfo(detached), true);
                reason = InvalidReason.Cms;
                step = "SignedCms.Decode (ByteRange detached content)";
                // Decoding the same envelope again against the rebuilt content ties the signature
                // check to the file bytes.
                content.Decode(envelope.Span);
            }
            reason = InvalidReason.Cms;
            // step is passed by reference so the verifier's own phases show up in the failure
            // detail.
            CmsSignatureVerifier.Check(content, envelope, algorithm, ref step);
            // A timestamp token must be a valid RFC 3161 token with a trusted TSA chain.
            // Claimed signingTime is still only claimed.
            step = "RFC 3161 timestamp decoding/verification";
            try
            {
                // The token must be unique, fully consumed and bound to this signer, and its TSA
                // chain is built at the token's own time.
                var timestamp = Timestamp(signer);
                if (timestamp != null)
                {
                    var token = timestamp.AsSignedCms();
                    var tsChain = Chain(token.SignerInfos[0].Certificate,
                        token.Certificates, timestamp.TokenInfo.Timestamp);
                    if (tsChain.Status != SignatureStatus.Valid)
                        throw new CryptographicException(
                            "Timestamp signer chain is not trusted.");
                    info = info with
                    {
                        SigningTime = timestamp.TokenInfo.Timestamp,
                        TimeSource = TimeSource.Timestamp,
                    };
                }
            }
            catch (Exception error) when (ParseFailure(error))
            {
                // A bad timestamp does not make the signature invalid; it flags the problem and
                // falls back to the /M time, or keeps the current time if /M does not parse.
                info = info with { TimestampProblem = true,
                    TimeSource = TimeSource.Claimed,
                    SigningTime = PdfTime(signature.Time) ?? info.SigningTime };
            }
            // Without a verified timestamp, the chain is checked at the current time.
            var verification = info.TimeSource == TimeSource.Timestamp
                ? info.SigningTime ?? DateTimeOffset.UtcNow : DateTimeOffset.UtcNow;
            step = "X509Chain.Build (signer, offline)";
            // Embedded certificates from the verified content help build the chain, which replaces
            // the leaf-only list.
            var chain = Chain(certificate, content.Certificates, verification);
            info = info with
            {
                Certificates = chain.Certificates,
                ChainStatus = chain.Flags,
            };
            var status = chain.Status;
            // Only an Invalid chain gets a detail, listing its flags.
            var invalidDetail = status == SignatureStatus.Invalid
                ? "X509Chain.Build (signer, offline): " + string.Join(", ", chain.Flags)
                : null;
            // Asks RevisionChanges what changed after this revision; later changes outrank
            // NotTrusted and Valid, while an Invalid chain stays Invalid.
            var later = revisions.Inspect(revisionEnd);
            if (status != SignatureStatus.Invalid && later.Changed)
                status = SignatureStatus.ChangedAfterSigning;
            return (revisionEnd, info with
            {
                Status = status,
                ChangedPages = later.Pages,
                LaterChangesUnknown = later.Unknown,
                ChangeDetail = status == SignatureStatus.ChangedAfterSigning
                    || later.Unknown ? later.Detail : null,
                InvalidDetail = invalidDetail,
            });
        }
        catch (Exception error) when (ParseFailure(error))
        {
            // Any parse failure makes the signature Invalid with the phase's reason and a detail
            // such as "ByteRange hashing: CryptographicException: ...".
            return (revisionEnd, info with
            {
                Status = SignatureStatus.Invalid,
                InvalidReason = reason,
                InvalidDetail = $"{step}: {error.GetType().Name}: {error.Message}",
            });
        }
    }

    /// <summary>
    /// Name is the dotted full field name, Field the field dictionary, Signature its /V dictionary,
    /// and Position the file offset passed to Validate, or -1.
    /// </summary>
    internal sealed record SignatureField(string Name, PdfDictionary Field,
        PdfDictionary Signature, long Position);

    private static SignatureArea? Area(
        PdfiumDocument native, SignatureField? field,
        Dictionary<PdfObjectID, int> widgetPages)
    {
        // A signature with no matched field has no area.
        if (field == null) return null;
        try
        {
            IEnumerable<PdfDictionary> widgets;
            // A field with its own /Rect is also its widget; otherwise each resolved dictionary
            // kid is tried as a widget.
            if (field.Field.Elements.ContainsKey("/Rect"))
                widgets = [field.Field];
            else
            {
                var kids = field.Field.Elements.GetArray("/Kids")?.Elements;
                widgets = (kids ?? Enumerable.Empty<PdfItem>()).Select(Resolve)
                    .OfType<PdfDictionary>();
            }
            foreach (var widget in widgets)
            {
                // Resolve the widget's page from its own reference or through /P.
                int page = -1;
                // The widget's own object ID matches an /Annots entry; /P is the fallback for
                // widgets not listed on a page.
                if (widget.Reference is { } widgetReference
                    && widgetPages.TryGetValue(widgetReference.ObjectID, out var direct))
                    page = direct;
                else if (widget.Elements["/P"] is PdfReference owner
                    && widgetPages.TryGetValue(owner.ObjectID, out var pageIndex))
                    page = pageIndex;
                if (page < 0) continue;
                // /F bit 2 (Hidden, 0x2) or bit 6 (NoView, 0x20) can never be drawn.
                if ((widget.Elements.GetInteger("/F") & 34) != 0) continue;
                // The rectangle must have exactly four entries, and each must resolve to a finite
                // number.
                if (Resolve(widget.Elements["/Rect"]) is not PdfArray rect
                    || rect.Elements is not { Count: 4 } coordinates) continue;
                var points = coordinates.Select(Resolve).Select(item => item switch
                {
                    PdfInteger integer => integer.Value,
                    PdfLongInteger integer => integer.Value,
                    PdfReal real => real.Value,
                    _ => double.NaN,
                }).ToArray();
                if (!points.All(double.IsFinite)) continue;
                // Corners are normalized with Min/Max, so a rectangle given as (200, 100, 50, 20)
                // becomes (50, 20, 200, 100) before the native conversion.
                var area = native.DisplayRect(page,
                    Math.Min(points[0], points[2]), Math.Min(points[1], points[3]),
                    Math.Max(points[0], points[2]), Math.Max(points[1], points[3]));
                // The first drawable widget with a display size of at least 1 by 1 wins; the rest
                // are not looked at.
                if (area is { Width: >= 1, Height: >= 1 })
                    return new(page, area.Value);
            }
        }
        catch (Exception error) when (ParseFailure(error)) { }
        return null;
    }

    private (SignatureStatus Status, IReadOnlyList<SignatureCertificate> Certificates,
        IReadOnlyList<X509ChainStatusFlags> Flags) Chain(
        X509Certificate2 certificate, X509Certificate2Collection embedded,
        DateTimeOffset time)
    {
        using X509Chain chain = new();
        // The hook runs first; the lines after it always overwrite flags, time, revocation and
        // download settings.
        _configureChain?.Invoke(chain.ChainPolicy);
        chain.ChainPolicy.ExtraStore.AddRange(embedded);
        chain.ChainPolicy.VerificationTime = time.UtcDateTime;
        chain.ChainPolicy.VerificationFlags = X509VerificationFlags.NoFlag;
        // Building is offline: no revocation check and no fetching of missing certificates.
        chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        chain.ChainPolicy.DisableCertificateDownloads = true;
        chain.ChainPolicy.UrlRetrievalTimeout = TimeSpan.Zero;
        bool trusted = chain.Build(certificate);
        var flags = chain.ChainStatus.Select(status => status.Status)
            .Where(status => status != X509ChainStatusFlags.NoError).ToArray();
        // Untrusted builds are NotTrusted only when every flag is UntrustedRoot or PartialChain:
        // [UntrustedRoot] gives NotTrusted, while [NotTimeValid, UntrustedRoot] or a failed build
        // with no flags gives Invalid.
        return (trusted ? SignatureStatus.Valid
                : flags.Length > 0 && flags.All(flag =>
                    (flag & ~(X509ChainStatusFlags.UntrustedRoot
                        | X509ChainStatusFlags.PartialChain)) == 0)
                ? SignatureStatus.NotTrusted : SignatureStatus.Invalid,
            Array.AsReadOnly(chain.ChainElements.Cast<X509ChainElement>()
                .Select(element => Certificate(element.Certificate)).ToArray()),
            Array.AsReadOnly(flags));
    }

    /// <summary>
    /// Validity times are converted to UTC so reports do not depend on the machine's time zone.
    /// </summary>
    private static SignatureCertificate Certificate(X509Certificate2 cert) => new(
        cert.Subject, cert.Issuer, cert.NotBefore.ToUniversalTime(),
        cert.NotAfter.ToUniversalTime(), cert.SerialNumber, cert.Thumbprint);

    private static Rfc3161TimestampToken? Timestamp(SignerInfo signer)
    {
        // The OID is the RFC 3161 timestamp token attribute; a missing attribute means no
        // timestamp.
        var attributes = signer.UnsignedAttributes.Cast<CryptographicAttributeObject>()
            .Where(attribute => attribute.Oid.Value == "1.2.840.113549.1.9.16.2.14").ToArray();
        if (attributes.Length == 0) return null;
        // More than one token or value, trailing bytes, or a token not matching this signer's
        // signature all throw, and the caller records a timestamp problem.
        if (attributes.Length != 1 || attributes[0].Values.Count != 1
            || !Rfc3161TimestampToken.TryDecode(
                attributes[0].Values[0].RawData, out var token, out var consumed)
            || consumed != attributes[0].Values[0].RawData.Length
            || !token.VerifySignatureForSignerInfo(signer, out _))
            throw new CryptographicException("Invalid or mismatched timestamp token.");
        return token;
    }

    private static DateTimeOffset? ClaimedTime(SignerInfo signer)
    {
        // signingTime attribute (1.2.840.113549.1.9.5); absent gives null, and a duplicate throws,
        // so the whole signature is reported invalid.
        var attributes = signer.SignedAttributes.Cast<CryptographicAttributeObject>()
            .Where(attribute => attribute.Oid.Value == "1.2.840.113549.1.9.5").ToArray();
        if (attributes.Length == 0) return null;
        if (attributes.Length != 1 || attributes[0].Values.Count != 1)
            throw new CryptographicException();
        Pkcs9SigningTime time = new(attributes[0].Values[0].RawData);
        return time.SigningTime.ToUniversalTime();
    }

    /// <summary>
    /// Maps digest OIDs to SHA-1, SHA-256, SHA-384 and SHA-512; anything else gives default, which
    /// callers treat as unsupported.
    /// </summary>
    internal static HashAlgorithmName Algorithm(string oid)
        => oid switch
        {
            "1.3.14.3.2.26" => HashAlgorithmName.SHA1,
            "2.16.840.1.101.3.4.2.1" => HashAlgorithmName.SHA256,
            "2.16.840.1.101.3.4.2.2" => HashAlgorithmName.SHA384,
            "2.16.840.1.101.3.4.2.3" => HashAlgorithmName.SHA512,
            _ => default,
        };

    private static string NamePart(X500DistinguishedName name, string oid)
    {
        // Walks the raw Name: a sequence of RDN sets, each holding OID/value pairs, and returns
        // the first value whose OID matches, or "".
        var cursor = new AsnReader(name.RawData, AsnEncodingRules.BER).ReadSequence();
        while (cursor.HasData)
        {
            // Passing true skips the DER sort-order check on each set.
            var sequence = cursor.ReadSetOf(true);
            while (sequence.HasData)
            {
                var pair = sequence.ReadSequence();
                if (pair.ReadObjectIdentifier() == oid)
                    return pair.ReadCharacterString((UniversalTagNumber)pair.PeekTag().TagValue);
            }
        }
        return "";
    }

    private static DateTimeOffset? PdfTime(string text)
    {
        // Accepts an optional D: prefix, a required four-digit year, optional month to second, and
        // an optional Z or ±HH'mm offset with optional apostrophes.
        var match = Regex.Match(text,
            @"^(?:D:)?(\d{4})(\d{2})?(\d{2})?(\d{2})?(\d{2})?(\d{2})?(?:Z|([+-])(\d{2})'?(\d{2})'?)?$",
            RegexOptions.CultureInvariant);
        if (!match.Success) return null;
        try
        {
            // Without an offset, or with Z, the offset is zero; a leading minus negates both hours
            // and minutes.
            var offset = new TimeSpan(Number(8), Number(9), 0);
            if (match.Groups[7].Value == "-") offset = -offset;
            // Missing month and day default to 1, missing time parts to 0; out-of-range parts such
            // as month 13 throw ArgumentException and give null.
            return new DateTimeOffset(Number(1), Number(2, 1), Number(3, 1), Number(4), Number(5),
                Number(6), offset);
        }
        catch (ArgumentException) { return null; }
        int Number(int n, int fallback = 0)
            => match.Groups[n].Success
                ? int.Parse(match.Groups[n].Value, CultureInfo.InvariantCulture) : fallback;
    }

    /// <summary>
    /// Walks the AcroForm /Fields tree and collects every signature field whose /V is a dictionary.
    /// </summary>
    internal static List<SignatureField> Fields(PdfDocument document)
    {
        List<SignatureField> result = [];
        HashSet<PdfDictionary> seen = [];
        void Walk(PdfArray? array, string parent, string inheritedType, int depth)
        {
            if (array == null) return;
            // Nesting deeper than 64, a non-dictionary entry or a node seen twice (a cycle or
            // shared kid) rejects the whole tree.
            if (depth > 64) throw new InvalidDataException("Field tree is too deep.");
            foreach (PdfItem item in array.Elements)
            {
                if (Resolve(item) is not PdfDictionary field || !seen.Add(field))
                    throw new InvalidDataException("Invalid field tree.");
                var name = field.Elements.GetString("/T");
                // Full names join ancestors with dots; a kid with an empty /T takes its parent's
                // name, and an empty parent leaves the kid's name as is.
                var full = parent.Length == 0 ? name
                    : name.Length == 0 ? parent : parent + "." + name;
                var type = field.Elements.GetName("/FT");
                // /FT is inherited, so a /Sig parent makes untyped kids signature fields too.
                if (type.Length == 0) type = inheritedType;
                if (type == "/Sig" && field.Elements.GetDictionary("/V") is { } value)
                    result.Add(new(full, field, value,
                        value.Reference?.Position ?? field.Reference?.Position ?? -1));
                // Kids are walked even below a signature field.
                Walk(field.Elements.GetArray("/Kids"), full, type, depth + 1);
            }
        }
        Walk(document.Internals.Catalog.Elements.GetDictionary("/AcroForm")
            ?.Elements.GetArray("/Fields"), "", "", 0);
        return result;
    }

    /// <summary>
    /// Follows one indirect reference; direct objects are returned unchanged.
    /// </summary>
    internal static PdfItem Resolve(PdfItem item) => item is PdfReference reference
        ? reference.Value : item;
    /// <summary>
    /// Each ByteRange entry becomes an int, with -1 for anything that does not parse; a missing
    /// /ByteRange gives an empty array.
    /// </summary>
    internal static int[] Range(PdfDictionary signature)
        => Resolve(signature.Elements["/ByteRange"]) is PdfArray range
            ? range.Elements.Select(item => int.TryParse(Resolve(item)?.ToString(),
                NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var value)
                    ? value : -1).ToArray() : [];
    internal static PdfDocument Open(byte[] bytes, int length, string? password)
    { using MemoryStream stream = new(bytes, 0, length, false);
      // Opens only the first length bytes, read-only and in import mode.
      return PdfReader.Open(stream, password, PdfDocumentOpenMode.Import); }

    internal static bool RevisionEndsAt(byte[] bytes, int end)
    {
        // The end must lie within the file; trailing whitespace is then skipped before the trailer
        // is matched.
        if (end <= 0 || end > bytes.Length) return false;
        while (end > 0 && SignatureBytes.White(bytes[end - 1])) end--;
        // Latin-1 maps each byte to one character; the trailer must lie within the last 80 bytes
        // before the end.
        return Regex.IsMatch(Encoding.Latin1.GetString(
            bytes, Math.Max(0, end - 80), Math.Min(80, end)),
            @"startxref\s+\d+\s+%%EOF$", RegexOptions.CultureInvariant);
    }

    /// <summary>
    /// Treats everything except out-of-memory, I/O, access and cancellation errors as a problem
    /// with the file's content; InvalidDataException always counts as one.
    /// </summary>
    internal static bool ParseFailure(Exception error)
        => error is not (OutOfMemoryException or IOException or UnauthorizedAccessException
            or OperationCanceledException) || error is InvalidDataException;

    /// <summary>
    /// Higher means worse; unknown statuses, including None, rank 0, below Valid.
    /// </summary>
    private static int Severity(SignatureStatus status) => status switch
    {
        SignatureStatus.Invalid => 4,
        SignatureStatus.ChangedAfterSigning => 3,
        SignatureStatus.NotTrusted => 2,
        SignatureStatus.Valid => 1,
        _ => 0,
    };
}
