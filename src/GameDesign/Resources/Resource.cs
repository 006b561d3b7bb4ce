/*
 * Tracks an integer amount with an optional upper bound, where a max below 0 means none, and a
 * floor of 0 unless canGoNegative is set. Gain, Lose and SetAmount each build a
 * ResourceChangeRecord to clamp the new amount, store it and then raise events; the event order
 * differs by method. The max setters adjust the amount through these same paths before raising
 * onChangeMax.
 */
namespace Galnefen.GameDesign.Resources
{
	using System;
	using UnityEngine;

	/// <summary>
	/// Represents a resource bounded by zero and an optional maximum value.
	/// </summary>
	public class Resource
	{
		public int amount { get; private set; }
		public int max { get; private set; }
		public int startAmount { get; private set; }

		public bool canGoPastMax { get; set; }
		public bool canGoNegative { get; set; }

		public bool isAtMax => hasMax && amount == max;
		public bool isEmpty => amount == 0;
		public bool hasMax => max >= 0;

		/// <summary>
		/// Only meaningful when max is above 0.
		/// </summary>
		public float percent => (float)amount / max;

		/// <summary>
		/// Raised by Gain whenever the amount was 0 before it, so it can fire many times; SetAmount
		/// never raises it.
		/// </summary>
		public Action<ResourceChangeRecord> onFirstGain;
		public Action<ResourceChangeRecord> onGain;
		public Action<ResourceChangeRecord> onLose;
		
		public Action<ResourceChangeRecord> onChangeAmount;
		public Action<int, int> onChangeMax;

		// "Become" events get triggered by SetMax values and when gaining/losing amount and crossing
		// one of the bounds (either max or 0)
		public Action<ResourceChangeRecord> onBecomeMax;
		public Action<ResourceChangeRecord> onBecomeZero;

		// "Push" events get triggered when gaining/losing amount up against either bound, or when
		// the bounds are changed past either bound

		// Push Max is a bit counterintuitive, it gets triggered after onChangeMax when the max
		// passes the amount, e.g:
		// 	- Say you have a resource that starts with amount=10, max=30, and you decrease max by 30;
		// every action tried to change the resource's amount will fire onPushedMax to indicate
		// that the amount is getting set to max, until max evaluates to 0
		public Action<ResourceChangeRecord> onPushedMax;
		public Action<ResourceChangeRecord> onPushedZero;

		public Resource(int startAmount = 0, int max = -1, bool canGoPastMax = false, bool canGoNegative = false)
		{
			this.startAmount = startAmount;
			amount = startAmount;
			this.max = max;
			this.canGoPastMax = canGoPastMax;
			this.canGoNegative = canGoNegative;
		}

		public void SetAmount(int newAmount)
		{
			// The first test compares the requested value and the second the clamped result, so at
			// 10/10, SetAmount(12) keeps 10 and raises nothing.
			if (amount == newAmount) return;

			ResourceChangeRecord record = new ResourceChangeRecord(this, amount);
			record.resultAmount = newAmount;
			record.CalculateChangeAmount();
			if (record.changeAmount == 0) return;
			
			amount = record.resultAmount;

			// Unlike in Gain and Lose, onChangeAmount comes before onGain or onLose here.
			onChangeAmount?.Invoke(record);

			if (record.changeAmount > 0)
			{
				onGain?.Invoke(record);
			}
			if (record.changeAmount < 0)
			{
				onLose?.Invoke(record);
			}
			if (record.didBecomeMax)
			{
				onBecomeMax?.Invoke(record);
			}
			if (record.didPushMax)
			{
				onPushedMax?.Invoke(record);
			}
			if (record.didBecomeZero)
			{
				onBecomeZero?.Invoke(record);
			}
			if (record.didPushZero)
			{
				onPushedZero?.Invoke(record);
			}
		}

		/// <param name="addAmount"></param>
		/// <returns>True if resource was gained, false if capped</returns>
		public bool Gain(int addAmount = 1)
		{
			// From 8 of 10, Gain(5) clamps to 10, raises onBecomeMax and onPushedMax, and returns
			// true. A further Gain finds the result unchanged, raises only onPushedMax and returns
			// false.
			ResourceChangeRecord record = new ResourceChangeRecord(this, amount, addAmount);

			// Don't gain if capped
			if (record.startAmount == record.resultAmount)
			{
				if (record.didPushMax)
				{
					onPushedMax?.Invoke(record);
				}
				return false;
			}

			bool wasEmpty = amount == 0;
			amount = record.resultAmount;
			
			// FirstGain events
			if (wasEmpty)
			{
				onFirstGain?.Invoke(record);
			}
			
			// Gain events
			onGain?.Invoke(record);

			// Change events
			onChangeAmount?.Invoke(record);

			// Become Max event
			if (record.didBecomeMax)
			{
				onBecomeMax?.Invoke(record);
			}

			// PushMax events
			if (record.didPushMax)
			{
				onPushedMax?.Invoke(record);
			}

			return true;
		}

		/// <param name="spendAmount"></param>
		/// <returns>True if there were enough resource to pay the spend, otherwise returns false.</returns>
		public bool Lose(int spendAmount = 1)
		{
			// From 3, Lose(5) without canGoNegative clamps to 0, raises onBecomeZero and
			// onPushedZero, and returns true; it returns false only when the amount cannot change
			// at all.
			ResourceChangeRecord record = new ResourceChangeRecord(this, amount, -spendAmount);

			// Send events
			if (record.startAmount == record.resultAmount)
			{
				// Push Zero event
				if (record.didPushZero)
				{
					onPushedZero?.Invoke(record);
				}
				return false;
			}

			// Set amount
			amount = record.resultAmount;

			// Lose event
			onLose?.Invoke(record);

			// Broad Change Amount event
			onChangeAmount?.Invoke(record);

			// Become Zero event
			if (record.didBecomeZero)
			{
				onBecomeZero?.Invoke(record);
			}

			// PushZero events
			if (record.didPushZero)
			{
				onPushedZero?.Invoke(record);
			}
			return true;
		}

		public bool LoseAll()
		{
			// At 0 this returns false without raising onLose.
			return Lose(amount);
		}

		public bool CanAfford(int checkAmount)
		{
			// Compares with the current amount only; canGoNegative is not considered.
			return amount >= checkAmount;
		}

		public void GainMax(int addAmount, ResourceMaxBehaviour changeBehaviour = ResourceMaxBehaviour.NoChange)
		{
			// An unbounded resource stays unbounded.
			if (!hasMax) return;
			SetMax(max + addAmount, changeBehaviour);
		}

		public void LoseMax(int loseAmount, ResourceMaxBehaviour changeBehaviour = ResourceMaxBehaviour.NoChange)
		{
			// Floors at 0; an unbounded resource stays unbounded.
			if (!hasMax) return;
			int newMax = Mathf.Max(max - loseAmount, 0);
			SetMax(newMax, changeBehaviour);
		}

		public void SetMax(int newMax, ResourceMaxBehaviour changeBehaviour = ResourceMaxBehaviour.NoChange)
		{
			int oldMax = max;
			// max is set before the behaviour runs so that SetAmount and Gain clamp to the new
			// bound, and onChangeMax comes after any amount events. With GainDifference, 5/10 and
			// SetMax(15) gains 5 to reach 10/15; with NoChange, 12/20 and SetMax(10) drops to 10.
			max = newMax;
			switch (changeBehaviour)
			{
				case ResourceMaxBehaviour.NoChange:
					if (hasMax && amount > max && !canGoPastMax)
					{
						SetAmount(max);
					}
					break;

				case ResourceMaxBehaviour.FillToMax:
					if (hasMax) SetAmount(max);
					break;

				case ResourceMaxBehaviour.GainDifference:
					int changeAmount = newMax - oldMax;

					if (changeAmount > 0)
					{
						Gain(changeAmount);
					}
					else if (hasMax && amount > max && !canGoPastMax)
					{
						SetAmount(max);
					}
					break;
			}

			if (newMax != oldMax)
			{
				onChangeMax?.Invoke(oldMax, newMax);
			}
		}

		public void FillToMax()
		{
			// A resource already beyond max with canGoPastMax, or one without a max, is left as it
			// is.
			if (!hasMax || canGoPastMax == true && amount > max) return;

			SetAmount(max);
		}

		public override string ToString()
		{
			if (!hasMax)
			{
				return "(" + amount + ")";
			}
			else
			{
				return "(" + amount + "/" + max + ")";
			}
		}

		public static implicit operator int(Resource r)
		{
			// A null Resource throws NullReferenceException on conversion.
			return r.amount;
		}
	}
}
