using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Game-wide helpers: the saved preferences, seat geometry, camera size and small player-list and
/// Facebook helpers.
/// </summary>
public class Utils {

	/// <summary>
	/// The saved preferences; null until initializeEncPrefs runs (MainUI.Awake does it once).
	/// </summary>
	public static Prefs prefs;

	const string prefsFileName = "prefs.json";
	const int storageVersion = 1;

	/// <summary>
	/// Loads the prefs from Application.persistentDataPath/prefs.json, or starts empty when the
	/// file is missing. Stored as plain JSON, no encryption.
	/// </summary>
	public static void initializeEncPrefs() {
		prefs = new Prefs(Path.Combine(Application.persistentDataPath, prefsFileName));
	}

	/// <summary>
	/// Brings older saved data up to the current layout and records the layout's version.
	/// Version 1 is the first JSON layout, so there is nothing older to carry over yet.
	/// </summary>
	public static void upgradeStorage() {
		int version = prefs.get<int>("storage_version", 0);
		if (version < storageVersion) {
			prefs.set("storage_version", storageVersion);
			prefs.flush();
		}
	}

	/// <summary>
	/// Degrees about +z that carry seat 0's path onto the given seat's: seat 1 starts where seat
	/// 0's step 13 lies, a quarter turn clockwise.
	/// </summary>
	public static float angleOffset(int seat) {
		return -90f * seat;
	}

	// The board is 15 squares a side, one unit each, centred at the origin; half a unit of margin.
	const float boardHalfExtent = 8f;

	/// <summary>
	/// Sizes the main camera so the whole board fits across the screen's width and height.
	/// </summary>
	public static void setOrthoSize() {
		Camera camera = Camera.main;
		float aspect = (float)Screen.width / Screen.height;
		camera.orthographicSize = Mathf.Max(boardHalfExtent, boardHalfExtent / aspect);
	}

	public static bool listContainsUUID(List<PlayerInfo> list, string uuid) {
		return list.Exists(info => info.uuid == uuid);
	}

	/// <summary>
	/// Removes every entry with that uuid; true when one was there.
	/// </summary>
	public static bool removeUUIDFromList(List<PlayerInfo> list, string uuid) {
		return list.RemoveAll(info => info.uuid == uuid) > 0;
	}

	public static string ppUrlForFBUser(string id) {
		return "https://graph.facebook.com/" + id + "/picture?type=large";
	}

	/// <summary>
	/// A fresh account key: 32 random hex characters.
	/// </summary>
	public static string generateRandomKey() {
		byte[] bytes = System.Security.Cryptography.RandomNumberGenerator.GetBytes(16);
		return Convert.ToHexString(bytes).ToLowerInvariant();
	}

	public static void sendFBInvite() {
		UnityEngine.Object.FindObjectOfType<LoginUI>().FacebookGameRequest();
	}

	/// <summary>
	/// Key-value preferences held in memory and written as one JSON object to a file by flush or
	/// flushInBG. Values are stored as JSON; set with null removes the key.
	/// </summary>
	public class Prefs {

		readonly string path;
		readonly JObject data;
		readonly object writeLock = new object();
		long version;
		long writtenVersion;

		public Prefs(string path) {
			this.path = path;
			data = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
		}

		/// <summary>
		/// The stored value as T, or defaultValue when the key is missing. JToken types get a copy
		/// of the stored JSON.
		/// </summary>
		public T get<T>(string key, T defaultValue = default(T)) {
			lock (data) {
				JToken token;
				if (!data.TryGetValue(key, out token) || token.Type == JTokenType.Null) {
					return defaultValue;
				}
				return token.ToObject<T>();
			}
		}

		public void set(string key, object value) {
			lock (data) {
				if (value == null) {
					data.Remove(key);
				}
				else {
					data[key] = JToken.FromObject(value);
				}
				version++;
			}
		}

		/// <summary>
		/// Writes the prefs file now.
		/// </summary>
		public void flush() {
			long v;
			string json = snapshot(out v);
			write(json, v);
		}

		/// <summary>
		/// Takes the values now and writes them on another thread; the process waits for that
		/// write before it exits.
		/// </summary>
		public void flushInBG() {
			long v;
			string json = snapshot(out v);
			Thread thread = new Thread(() => write(json, v));
			thread.IsBackground = false;
			thread.Start();
		}

		string snapshot(out long v) {
			lock (data) {
				v = version;
				return data.ToString(Formatting.Indented);
			}
		}

		void write(string json, long v) {
			lock (writeLock) {
				// A later snapshot already written wins over an older one finishing late.
				if (v < writtenVersion) return;
				try {
					File.WriteAllText(path, json);
					writtenVersion = v;
				}
				catch (Exception e) {
					Debug.Log("prefs: could not write " + path + ": " + e.Message);
				}
			}
		}
	}
}
