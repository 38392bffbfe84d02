// Stands in for Unity's engine: UI events and the UI components (text, image, button, slider, toggle, dropdown).
// Own code, written from what the game's scripts and the console start call and the engine's documented behaviour.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public delegate void UnityAction<T0>(T0 arg0);

	/// <summary>Listeners added by code are runtime state: a copy made by Instantiate starts with none.</summary>
	[Serializable]
	public class UnityEvent
	{
		private readonly List<UnityAction> mListeners = new List<UnityAction>();

		public void AddListener(UnityAction call)
		{
			mListeners.Add(call);
		}

		public void Invoke()
		{
			foreach (UnityAction call in mListeners.ToArray())
				call();
		}
	}

	[Serializable]
	public class UnityEvent<T0>
	{
		private readonly List<UnityAction<T0>> mListeners = new List<UnityAction<T0>>();

		public void AddListener(UnityAction<T0> call)
		{
			mListeners.Add(call);
		}

		public void Invoke(T0 arg0)
		{
			foreach (UnityAction<T0> call in mListeners.ToArray())
				call(arg0);
		}
	}
}

namespace UnityEngine.UI
{
	public abstract class UIBehaviour : MonoBehaviour
	{
		public virtual bool IsActive()
		{
			return enabled && gameObject.activeInHierarchy;
		}
	}

	public class Text : UIBehaviour
	{
		[SerializeField] private string mText = "";

		public string text
		{
			get { return mText; }
			set { mText = value; }
		}
	}

	public class Image : UIBehaviour
	{
	}

	public class Button : UIBehaviour
	{
		public UnityEvent onClick = new UnityEvent();
	}

	public class Slider : UIBehaviour
	{
		[SerializeField] private float mMinValue = 0;
		[SerializeField] private float mMaxValue = 1;
		[SerializeField] private float mValue;
		public UnityEvent<float> onValueChanged = new UnityEvent<float>();

		public float minValue
		{
			get { return mMinValue; }
			set
			{
				mMinValue = value;
				this.value = mValue;
			}
		}

		public float maxValue
		{
			get { return mMaxValue; }
			set
			{
				mMaxValue = value;
				this.value = mValue;
			}
		}

		/// <summary>Kept within minValue..maxValue; a change, by code too, is sent to onValueChanged.</summary>
		public float value
		{
			get { return mValue; }
			set
			{
				float clamped = Mathf.Clamp(value, mMinValue, mMaxValue);
				if (clamped == mValue)
					return;
				mValue = clamped;
				onValueChanged.Invoke(clamped);
			}
		}
	}

	public class Toggle : UIBehaviour
	{
		[SerializeField] private bool mIsOn;
		public UnityEvent<bool> onValueChanged = new UnityEvent<bool>();

		public bool isOn
		{
			get { return mIsOn; }
			set
			{
				if (mIsOn == value)
					return;
				mIsOn = value;
				onValueChanged.Invoke(value);
			}
		}
	}

	public class Dropdown : UIBehaviour
	{
		[Serializable]
		public class OptionData
		{
			[SerializeField] private string mText;

			public OptionData()
			{
			}

			public OptionData(string text)
			{
				mText = text;
			}

			public string text
			{
				get { return mText; }
			}
		}

		[SerializeField] private List<OptionData> mOptions = new List<OptionData>();
		[SerializeField] private int mValue;
		public UnityEvent<int> onValueChanged = new UnityEvent<int>();

		public List<OptionData> options
		{
			get { return mOptions; }
		}

		/// <summary>Kept within the options when there are some; a change is sent to onValueChanged.</summary>
		public int value
		{
			get { return mValue; }
			set
			{
				int clamped = mOptions.Count > 0 ? Mathf.Clamp(value, 0, mOptions.Count - 1) : value;
				if (clamped == mValue)
					return;
				mValue = clamped;
				onValueChanged.Invoke(clamped);
			}
		}
	}
}
