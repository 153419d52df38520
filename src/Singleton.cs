/*
 * Global access to one T. It finds one already in the scene, or else builds a new GameObject
 * carrying T, and marks it to survive scene loads on each access.
 */
using UnityEngine;

public class Singleton<T>  : MonoBehaviour where T : MonoBehaviour {
	private static T _instance = null;
	
	public static T instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType<T>();

				if(_instance == null)
				{
					GameObject go = new GameObject(typeof(T).ToString());
					_instance = go.AddComponent<T>();
					go.AddComponent<DontDestroyOnLoad>();
				}
			}
			
			DontDestroyOnLoad(_instance.gameObject);
			return _instance;
		}
	}
}
