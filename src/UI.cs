using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Lives on the Canvas and holds every panel, keyed by the panel's own type. Panels register from
/// their Awake, so all of them must be active when the scene loads; Start then hides all but the
/// StartPanel.
/// </summary>
public class UI : Singleton<UI> {

	private Dictionary<Type, MonoBehaviour> panels = new Dictionary<Type, MonoBehaviour>();

	/// <summary>
	/// Keyed by GetType(), not by a generic parameter, because MyPanel passes itself as its generic
	/// base type. A panel registered again replaces the earlier one.
	/// </summary>
	public void RegisterPanel(MonoBehaviour panel) {
		panels[panel.GetType()] = panel;
	}

	/// <summary>
	/// Returns null when no panel of that type has registered.
	/// </summary>
	public T GetPanel<T>() where T : MonoBehaviour {
		MonoBehaviour panel;
		if (panels.TryGetValue(typeof(T), out panel)) {
			return panel as T;
		}
		return null;
	}

	/// <summary>
	/// Calls back with the panel, whether it is shown or hidden; does nothing if none registered.
	/// </summary>
	public void GetPanel<T>(Action<T> callback) where T : MonoBehaviour {
		T panel = GetPanel<T>();
		if (panel != null && callback != null) {
			callback(panel);
		}
	}

	public void ShowPanel<T>() where T : MonoBehaviour {
		T panel = GetPanel<T>();
		if (panel != null) {
			panel.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Shows the panel first, then calls back with it, so the callback can start coroutines on it.
	/// </summary>
	public void ShowPanel<T>(Action<T> callback) where T : MonoBehaviour {
		ShowPanel<T>();
		GetPanel<T>(callback);
	}

	public void HidePanel<T>() where T : MonoBehaviour {
		T panel = GetPanel<T>();
		if (panel != null) {
			panel.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Runs after every panel's Awake has registered it.
	/// </summary>
	void Start() {
		// Copied first, since a panel's OnDisable may reach back into UI.
		List<KeyValuePair<Type, MonoBehaviour>> registered = new List<KeyValuePair<Type, MonoBehaviour>>(panels);
		foreach (KeyValuePair<Type, MonoBehaviour> pair in registered) {
			if (pair.Key != typeof(StartPanel)) {
				pair.Value.gameObject.SetActive(false);
			}
		}
	}
}
