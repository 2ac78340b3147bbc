using MeldeRio.Windows.App.Infrastructure;

namespace MeldeRio.Windows.App;

/// <summary>
/// The services the App makes after the hub: setting one hands it to the hub, which wires it in.
/// </summary>
internal sealed class ServiceRegistry(Action<UpdateController> attachUpdate)
{
    private UpdateController? _update;

    public UpdateController? Update
    {
        get => _update;
        set
        {
            _update = value;
            if (value is not null) attachUpdate(value);
        }
    }
}
