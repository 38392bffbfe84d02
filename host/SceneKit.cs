// Helpers that the scene builders share: objects, UI elements and blank placeholder assets,
// put together as the scene files of the game would.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class SceneKit
{
	public static GameObject Make(string name, Transform parent)
	{
		GameObject go = new GameObject(name);
		if (parent != null)
			go.transform.SetParent(parent);
		return go;
	}

	public static GameObject Make(string name, Transform parent, Vector3 localPosition)
	{
		GameObject go = Make(name, parent);
		go.transform.localPosition = localPosition;
		return go;
	}

	public static GameObject Prefab(string name)
	{
		return Engine.MakePrefab(new GameObject(name));
	}

	public static Text Label(Transform parent, string name, string text)
	{
		Text label = Make(name, parent).AddComponent<Text>();
		label.text = text;
		return label;
	}

	public static Button Button(Transform parent, string name, string text, UnityAction onClick)
	{
		Button button = Make(name, parent).AddComponent<Button>();
		Label(button.transform, "Text", text);
		button.onClick.AddListener(onClick);
		return button;
	}

	public static Slider Slider(Transform parent, string name, string text, float min, float max, UnityAction onChange)
	{
		Slider slider = Make(name, parent).AddComponent<Slider>();
		slider.minValue = min;
		slider.maxValue = max;
		Label(slider.transform, "Label", text);
		if (onChange != null)
			slider.onValueChanged.AddListener(value => onChange());
		return slider;
	}

	/// <summary>A blank sound of that length.</summary>
	public static AudioClip Sound(string name, float length)
	{
		return new AudioClip(name, length);
	}

	/// <summary>A blank animation clip, with an event calling a method at its end when one is named.</summary>
	public static AnimationClip Clip(string name, float length, bool loop, string endEvent)
	{
		AnimationClip clip = new AnimationClip(name, length, loop);
		if (endEvent != null)
			clip.AddEvent(new AnimationEvent { time = length, functionName = endEvent });
		return clip;
	}

	/// <summary>
	/// A manoeuvre for FlyingObject: an object out of the scene whose children are the key frames
	/// (local position and rotation, the local x scale as the duration in seconds).
	/// </summary>
	public static GameObject Manoeuvre(string name, params (Vector3 position, Vector3 euler, float duration)[] keyFrames)
	{
		GameObject manoeuvre = Prefab(name);
		for (int i = 0; i < keyFrames.Length; i++)
		{
			Transform key = Make("Key" + i, manoeuvre.transform).transform;
			key.localPosition = keyFrames[i].position;
			key.localRotation = Quaternion.Euler(keyFrames[i].euler);
			key.localScale = new Vector3(keyFrames[i].duration, 1, 1);
		}
		return manoeuvre;
	}
}
