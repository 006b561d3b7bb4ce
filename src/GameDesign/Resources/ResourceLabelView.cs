/*
 * Writes a Resource's amount into a TMP text through a format string with {value}, {max} and
 * {remaining} placeholders, refreshing on amount and max change events. It can optionally tint the
 * text by comparing the amount with the resource's start amount. It can also turn its own
 * GameObject on or off as the amount crosses zero.
 */
namespace Galnefen.GameDesign.Resources
{
	using UnityEngine;
	using TMPro;

	public class ResourceLabelView : ResourceView
	{
		public Resource resource { get; private set; }

		public TMP_Text label;

		[Tooltip("{value} = current value\n{max} = max value\n{remaining} = max-value")]
		public string format = "{value}/{max}";

		public AnimationType animationType;
		public enum AnimationType
		{
			None,
			Speed,
			Lerp
		}

		[Tooltip("Add commas to numbers larger than 999?")]
		public bool addCommas = false;

		[Tooltip("Turn this on to have this GameObject automatically enable/disable if the value is >0")]
		public bool autoActivate;

		public bool changeColor;
		[ShowIfBool("changeColor")]
		public Color defaultColor;
		[ShowIfBool("changeColor")]
		public Color aboveStartAmntColor, belowStartAmntColor;

		/// <summary>
		/// Unity calls Reset in the editor when the component is added, so the label defaults to a
		/// TMP_Text on the same object.
		/// </summary>
		void Reset()
		{
			label = GetComponent<TMP_Text>();
		}

		void OnEnable()
		{
			// With autoActivate, the subscription made in SetResource is kept while disabled, so
			// change events still arrive and UpdateDisplay can reactivate the object.
			if (!autoActivate) StartListening();
			UpdateDisplay();
		}

		void OnDisable()
		{
			if (!autoActivate) StopListening();
		}

		void StartListening()
		{
			if (resource == null) return;

			resource.onChangeAmount += OnChangeAmount;
			resource.onChangeMax += OnChangeMax;
		}

		void StopListening()
		{
			if (resource == null) return;

			resource.onChangeAmount -= OnChangeAmount;
			resource.onChangeMax -= OnChangeMax;
		}

		void OnChangeMax(int oldMax, int newMax)
		{
			UpdateDisplay();
		}

		void OnChangeAmount(ResourceChangeRecord record)
		{
			UpdateDisplay();
		}

		void UpdateDisplay()
		{
			if (resource == null) return;

			if (autoActivate)
			{
				gameObject.SetActive(resource.amount > 0);
			}

			string displayString = format;

			if (addCommas)
			{
				displayString = displayString.Replace("{value}", VoHelp.AddCommas(resource.amount));
			}
			else
			{
				displayString = displayString.Replace("{value}", resource.amount.ToString());
			}

			// {max} prints the raw max, which is -1 for an unbounded resource, while {remaining}
			// shows ∞ in that case; amount 7 of 10 with "{remaining} left" gives "3 left".
			displayString = displayString.Replace("{max}", resource.max.ToString());
			displayString = displayString.Replace("{remaining}", resource.hasMax ? (resource.max - resource.amount).ToString() : "∞");

			label.text = displayString;

			if (changeColor)
			{
				if (resource.amount > resource.startAmount)
				{
					label.color = aboveStartAmntColor;
				}
				else if (resource.amount < resource.startAmount)
				{
					label.color = belowStartAmntColor;
				}
				else
				{
					label.color = defaultColor;
				}
			}

			if (animationType != AnimationType.None)
				Debug.LogWarning("ResourceLabelView animation type " + animationType.ToString() + " not implemented!", this);
		}

		public override void SetResource(Resource resource)
		{
			if (this.resource != null) StopListening();
			this.resource = resource;
			StartListening();
			UpdateDisplay();
		}

		public override void ClearResource()
		{
			StopListening();
			resource = null;
		}

		public override void DisplayUnknown()
		{
			// Clearing first leaves no subscription or resource, so later change events cannot
			// replace the question mark.
			ClearResource();
			label.text = "?";
		}
	}
}
