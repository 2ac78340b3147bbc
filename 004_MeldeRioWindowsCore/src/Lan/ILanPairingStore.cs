/*
 * Persists LAN pairing state through load, save and delete; the loaded state is nullable.
 */
namespace MeldeRio.Windows.Core.Lan;

public interface ILanPairingStore
{
    LanPairingState? Load();
    void Save(LanPairingState state);
    void Delete();
}
