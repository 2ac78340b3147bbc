/*
 * Acknowledgement outcomes for an item, plus the reasons a discarded item can be given.
 */
namespace MeldeRio.Windows.Core.Protocol;

public enum AckStatus
{
    Applied,
    Discarded,
}

public enum DiscardReason
{
    Expired,
    Superseded,
    Invalid,
}
