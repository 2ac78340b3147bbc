namespace MeldeRio.Windows.App.Friends;

/// <summary>Whether a picked video can go up as a story.</summary>
internal enum VideoCheck
{
	Ok,
	TooLong,
	Bad,
}
