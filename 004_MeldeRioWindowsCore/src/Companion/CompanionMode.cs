/*
 * Lists the three pairing stages a companion moves between: unpaired, pairing, paired.
 */
namespace MeldeRio.Windows.Core.Companion;

public enum CompanionMode
{
    Unpaired,
    Pairing,
    Paired,
}
