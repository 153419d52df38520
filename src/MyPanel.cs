/*
 * Base for UI panels. On Awake it registers itself with UI, indexes each child element by its enum
 * value into button, image, text or plain GameObject tables, and then lets the subclass wire its
 * callbacks from those tables.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;

public class MyPanel<ElementType,ElementEnumType> : MonoBehaviour {

	protected Dictionary<Enum, Button> buttons = new Dictionary<Enum, Button>();
	protected Dictionary<Enum, Image> images = new Dictionary<Enum, Image>();
	protected Dictionary<Enum, Text> texts = new Dictionary<Enum, Text>();
	protected Dictionary<Enum, GameObject> gameObjects = new Dictionary<Enum, GameObject>();

	protected Button GetButton(Enum value) {
		return buttons[value];
	}

	protected Image GetImage(Enum value) {
		return images[value];
	}

	protected Text GetText(Enum value) {
		return texts[value];
	}

	protected GameObject GetGameObject(Enum value) {
		return gameObjects[value];
	}

	/// <summary>
	/// The order matters because RegisterButtonCallbacks reads the tables that RegisterElements
	/// fills; subclasses that override Awake must call this base version.
	/// </summary>
	protected virtual void Awake() {
		RegisterPanelWithUI();
		RegisterElements();
		RegisterButtonCallbacks();
	}

	private void RegisterPanelWithUI() {
		//UI holds a ref to the panel
		UI.instance.RegisterPanel(this);
	}

	protected virtual void RegisterButtonCallbacks() {

	}

	/// <summary>
	/// GetComponentsInChildren skips inactive objects, so their elements are not indexed and
	/// looking them up throws. A repeated enum value makes Add throw. An element with several
	/// components goes into each matching table.
	/// </summary>
	private void RegisterElements() {
		foreach (MyElement<ElementEnumType> element in transform.GetComponentsInChildren<MyElement<ElementEnumType>>()) {
			Button button = element.GetComponent<Button>();
			Image image = element.GetComponent<Image>();
			Text text = element.GetComponent<Text>();

			if (button != null) {
				buttons.Add(element.element as Enum, button);
			}

			if (image != null) {
				images.Add(element.element as Enum, image);
			}

			if (text != null) {
				texts.Add(element.element as Enum, text);
			}


			if (button == null && image == null && text == null) {
				gameObjects.Add(element.element as Enum, element.gameObject);
			}
		}
	}
}
