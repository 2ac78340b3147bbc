namespace MeldeRio.Windows.App.Share;

/// <summary>Why a file fetched by code did not arrive; None when it did.</summary>
internal enum ReceiveFailure
{
    None,
    NotFound,
    RateLimited,
    Network,
    SaveFailed,
    TakenByAnotherReceiver,
}
