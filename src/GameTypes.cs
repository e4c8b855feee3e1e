using UnityEngine.Purchasing;

/// <summary>
/// A unit of work with no arguments: queued on threads, run as button actions and callbacks.
/// </summary>
public delegate void Task();

/// <summary>
/// What an alert button does when pressed.
/// </summary>
public delegate void OnAlertButtonPressed();

/// <summary>
/// Called with the index of the avatar the player picked.
/// </summary>
public delegate void ChangedAvatar(int index);

/// <summary>
/// The label a store row shows for a product.
/// </summary>
public delegate string DisplayTextForProduct(Product product);

/// <summary>
/// Receives the match's progress: the room, players joining and leaving, and the start.
/// </summary>
public interface MatchUpdateDelegate {

	void roomStartedSuccessfully();
	void roomStartedFailed();
	void addedPlayer(PlayerInfo info);
	void lostPlayer(string uuid);
	void matchStarted();
}

/// <summary>
/// Told the number a die rolled.
/// </summary>
public interface DieDelegate {

	void didRoll(int num);
}

/// <summary>
/// Sent by the server as a byte.
/// </summary>
public enum GameType : byte {
	Singleplayer,
	LocalMultiplayer,
	OnlineMultiplayer
}

public enum TeamType {
	Human,
	CG,
	Remote
}

/// <summary>
/// A team starts at None and nothing sets Playing, yet the game looks for Playing teams: the two
/// names are one state.
/// </summary>
public enum TeamStatus {
	None,
	Playing = None,
	Finished,
	Quit
}

public enum OnlineMatchType {
	Regular,
	Friends,
	Challenge
}

public enum PlayerInfoDisplayType {
	Regular,
	Mine,
	Buddy,
	NonBuddy
}
