using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Gives profile pictures for urls: "ppIndexN" is built-in avatar N; any other url (a Facebook
/// picture) cannot be fetched here and gets a blank placeholder sprite named for the url, made
/// once a url. The callback gets the sprite at once. Singleton kept across scenes; duplicates
/// remove themselves in Awake.
/// Inspector: avatarImages, the built-in avatars; the last two are the computer players'.
/// </summary>
public class PPLoader : MonoBehaviour {

	public static PPLoader loader;

	const string indexPrefix = "ppIndex";

	public Sprite[] avatarImages = new Sprite[0];

	readonly Dictionary<string, Sprite> downloaded = new Dictionary<string, Sprite>();

	void Awake() {
		if (loader != null && loader != this) {
			Destroy(this);
			return;
		}
		loader = this;
		DontDestroyOnLoad(gameObject);
	}

	public void download(string url, System.Action<Sprite> callback) {
		callback(spriteFor(url));
	}

	Sprite spriteFor(string url) {
		if (string.IsNullOrEmpty(url)) return avatarImages.Length > 0 ? avatarImages[0] : null;

		int index;
		if (url.StartsWith(indexPrefix) && int.TryParse(url.Substring(indexPrefix.Length), out index)) {
			// An index out of range falls back to the first avatar.
			if (index < 0 || index >= avatarImages.Length) index = 0;
			return avatarImages.Length > 0 ? avatarImages[index] : null;
		}

		Sprite sprite;
		if (!downloaded.TryGetValue(url, out sprite)) {
			sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), new Vector2(0.5f, 0.5f));
			sprite.name = url;
			downloaded[url] = sprite;
		}
		return sprite;
	}

	/// <summary>
	/// The built-in avatar's index, or -1 for any other sprite.
	/// </summary>
	public int indexOf(Sprite sprite) {
		if (sprite == null) return -1;
		return System.Array.IndexOf(avatarImages, sprite);
	}
}
