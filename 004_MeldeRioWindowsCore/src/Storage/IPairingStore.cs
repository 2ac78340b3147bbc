/*
 * Persists pairing state through load, save and delete; the loaded state can be null.
 */
using MeldeRio.Windows.Core.Handoff;

namespace MeldeRio.Windows.Core.Storage;

public interface IPairingStore
{
    PairingState? Load();
    void Save(PairingState state);
    void Delete();
}
