/*
 * Picks a conversion engine for each Office family and creates each engine at most once. Best
 * caches its answer per family, including null. The Microsoft Office probe runs for each family,
 * while the LibreOffice path is looked up once until Refresh. All state is guarded by _gate.
 * Dispose releases every engine created.
 */
namespace MeldeRio.Windows.Office.Engines;

/// On-machine selection: probe once, use Microsoft Office if installed, else
/// LibreOffice, else none.
public class EngineLocator : IDisposable
{
    private readonly Func<OfficeFamily, bool> _officeProbe;
    private readonly Func<string?> _libreOfficeProbe;
    private readonly Func<IConversionEngine> _createOffice;
    private readonly Func<string, IConversionEngine> _createLibreOffice;
    private IConversionEngine? _microsoft;
    private string? _libreOfficePath;
    private bool _libreOfficeProbed;
    private bool _disposed;

    public EngineLocator() : this(
        MsOfficeEngine.IsInstalled,
        LibreOfficeEngine.Find,
        () => new MsOfficeEngine(),
        path => new LibreOfficeEngine(path))
    { }

    /// <summary>
    /// Callers in the assembly can pass their own probes and factories in place of the real ones
    /// the public constructor passes.
    /// </summary>
    internal EngineLocator(
        Func<OfficeFamily, bool> officeProbe,
        Func<string?> libreOfficeProbe,
        Func<IConversionEngine> createOffice,
        Func<string, IConversionEngine> createLibreOffice)
    {
        _officeProbe = officeProbe;
        _libreOfficeProbe = libreOfficeProbe;
        _createOffice = createOffice;
        _createLibreOffice = createLibreOffice;
    }

    private readonly object _gate = new();
    private readonly Dictionary<OfficeFamily, IConversionEngine?> _choices = new();
    /// <summary>
    /// Created LibreOffice engines are keyed by install path, ignoring case, so a later probe after
    /// Refresh reuses the existing engine.
    /// </summary>
    private readonly Dictionary<string, IConversionEngine> _libreOffices = new(StringComparer.OrdinalIgnoreCase);

    public virtual IConversionEngine? Best(OfficeFamily family)
    {
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            if (_choices.TryGetValue(family, out var cached)) return cached;
            IConversionEngine? engine;
            if (_officeProbe(family))
            {
                // One Microsoft engine serves every family whose probe succeeds.
                engine = _microsoft ??= _createOffice();
            }
            else
            {
                if (!_libreOfficeProbed)
                {
                    _libreOfficePath = _libreOfficeProbe();
                    _libreOfficeProbed = true;
                }
                // When no LibreOffice path is found, null is cached and returned.
                engine = null;
                // For example, if the path is found and no engine is stored for it, one is created
                // and stored. If the path is null, engine stays null.
                if (_libreOfficePath is { } path && !_libreOffices.TryGetValue(path, out engine))
                    _libreOffices.Add(path, engine = _createLibreOffice(path));
            }
            _choices.Add(family, engine);
            return engine;
        }
    }

    /// After the user installs or removes Office under us.
    public void Refresh()
    {
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            _choices.Clear();
            // The cached engines are kept, so a family that picks the same engine again gets the
            // existing instance back.
            _libreOfficeProbed = false;
        }
    }

    /// Disposes the engines created so far.
    public void Dispose()
    {
        IConversionEngine? microsoft;
        IConversionEngine[] libreOffices;
        // The engines are copied under the lock and disposed outside it.
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
            microsoft = _microsoft;
            libreOffices = _libreOffices.Values.ToArray();
        }
        // The finally block disposes the LibreOffice engines even when the Microsoft Dispose
        // throws.
        try { microsoft?.Dispose(); }
        finally
        {
            foreach (var libreOffice in libreOffices)
                libreOffice.Dispose();
        }
    }
}
