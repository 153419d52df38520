/*
 * Extension shortcuts for Unity UI buttons, images and text. AddEvent wraps each callback in its
 * own listener, so ClearAllEvents removes it along with every other listener added in code.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public static class MyPanelExtensions {
	public static void AddEvent(this Button button, Action callback) {
		button.onClick.AddListener(() => {
			callback();
		});
	}
	
	public static void ClearAllEvents(this Button button) {
		button.onClick.RemoveAllListeners();
	}

	public static void SetImage(this Image image, Sprite sprite) {
		image.sprite = sprite;
	}

	public static void SetText(this Text text, string value) {
		text.text = value;
	}

	public static void ClearText(this Text text) {
		text.text = string.Empty;
	}
}
