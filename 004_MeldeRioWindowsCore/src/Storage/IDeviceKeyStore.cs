/*
 * Hands out the device's ECDiffieHellman key through GetOrCreate and can delete it.
 */
using System.Security.Cryptography;

namespace MeldeRio.Windows.Core.Storage;

public interface IDeviceKeyStore
{
    ECDiffieHellman GetOrCreate();
    void Delete();
}
