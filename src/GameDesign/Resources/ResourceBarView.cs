/*
 * Shows a Resource's fill fraction as a bar whose anchorMax.x is the fraction, animating toward
 * the new value on gain and loss and tinting the colorTargets images along a gradient. SetResource
 * swaps the event subscriptions, snaps the bar to the current value and passes the resource on to
 * the optional label view; ClearResource undoes this.
 */
namespace Galnefen.GameDesign.Resources
{
	using System.Collections;
	using UnityEngine;
	using UnityEngine.UI;
	using TMPro;

	public class ResourceBarView : ResourceView
	{
		public Resource resource { get; private set; }

		//SHOULD be a non-modified RectTransform whose x-anchormax is controlled by percent
		[Tooltip("PercentBar is controlled by AnchorMax.x")]
		public RectTransform percentBar;
		/// <summary>
		/// Values are clamped to 0..1, so a resource without a max (max -1) shows as empty: amount
		/// 5 gives -5, clamped to 0.
		/// </summary>
		public float percent { get { return percentBar.anchorMax.x; } set { percentBar.anchorMax = new Vector2(Mathf.Clamp01(value), percentBar.anchorMax.y); } }

		public ResourceLabelView label;
		public ChangeAnimation gainAnimation, loseAnimation, flashAnimation;

		public Image[] colorTargets;

		[System.Serializable]
		public class ChangeAnimation
		{
			public float duration = 1;
			public AnimationCurve movementCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
			public Gradient colorCurve;
		}

		void OnEnable()
		{
			StartListening();
			UpdateInstant();
		}

		void OnDisable()
		{
			StopListening();
		}

		void StartListening()
		{
			if (resource == null) return;

			resource.onGain += OnGainResource;
			resource.onLose += OnLoseResource;
		}

		void StopListening()
		{
			if (resource == null) return;

			resource.onGain -= OnGainResource;
			resource.onLose -= OnLoseResource;
		}

		void OnGainResource(ResourceChangeRecord record)
		{
			float newPercent = resource.percent;

			StartCoroutine(AnimateChangeCo(percent, newPercent, gainAnimation));
		}

		void OnLoseResource(ResourceChangeRecord record)
		{
			float newPercent = resource.percent;

			StartCoroutine(AnimateChangeCo(percent, newPercent, loseAnimation));
		}

		void UpdateInstant()
		{
			if (resource == null) return;

			percent = resource.percent;
		}

		int animId = 0;
		IEnumerator AnimateChangeCo(float startPercent, float endPercent, ChangeAnimation anim)
		{
			// Each new animation takes a new ID, and an older coroutine sees the change after its
			// next frame and stops. Because the start value is the bar's current percent, a loss
			// during a gain animation continues from wherever the bar is.
			animId++;
			int id = animId;

			// Count through our change time
			float t = 0.0f;
			while (t < anim.duration)
			{
				t += Time.deltaTime;
				float normalTime = Mathf.Clamp01(t / anim.duration); // From 0-1
																	 // Evaluate depending on in/out animation
				float curvedTime = anim.movementCurve.Evaluate(normalTime);
				percent = VoHelp.FreeLerp(startPercent, endPercent, curvedTime);
				Color curColor = anim.colorCurve.Evaluate(normalTime);
				foreach (Image img in colorTargets)
				{
					img.color = curColor;
				}
				yield return null;

				// If our ID has changed, another coroutine has started and thus this one should stop
				if (id != animId) yield break;
			}
		}

		public override void Flash()
		{
			// Ends at the resource's fraction, so a gain or loss animation that this one cuts off
			// still lands there; otherwise only the flash gradient plays on the images.
			StartCoroutine(AnimateChangeCo(percent, resource != null ? resource.percent : percent, flashAnimation));
		}

		public override void SetResource(Resource resource)
		{
			if (!resource.hasMax) Debug.LogError("ResourceBarView can only display resources with max values!", this);

			if (this.resource != null) StopListening();

			this.resource = resource;

			// A disabled view starts listening in OnEnable.
			if (isActiveAndEnabled) StartListening();

			UpdateInstant();

			label?.SetResource(resource);
		}

		public override void ClearResource()
		{
			label?.ClearResource();

			// Unsubscribing must come before clearing the field, because StopListening does
			// nothing once resource is null.
			StopListening();
			resource = null;
		}
	}
}
