/*
 * Component that tags its GameObject with one key of type T.
 */
using UnityEngine;

public class MyElement<T> : MonoBehaviour {
	public T element;
}
