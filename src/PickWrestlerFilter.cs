/*
 * Keeps the currently selected sort mode for the wrestler picker and builds sorted card lists from
 * it. The order array sets the cycle that SelectNextFilter walks, and names holds a display label
 * for each entry at the same index. Every selection change goes through SetSelectedFilter, which
 * stores the filter and the inversion flag, finds the filter's index in order, and notifies the
 * onFilterChanged subscriber. GetSortedResult copies the input, sorts it from highest to lowest by
 * the chosen stat, and reverses it when inversion is requested.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Class that holds all the filters/sorting algorithms for the pick a wrestler page.
/// </summary>
public class PickWrestlerFilter : MonoBehaviour
{
	/// <summary>
	/// Cycle order for SelectNextFilter. It needs at least one entry, because after wrapping that
	/// method reads order[0].
	/// </summary>
	public Filter[] order;
	/// <summary>
	/// Labels that pair with order index for index. GetFilterName will not use them when the two
	/// lengths differ.
	/// </summary>
	public string[] names;

	public delegate void FilterChangedCallback(Filter newFilter, bool invertedFilter);

	/// <summary>
	/// Holds one delegate, which may be null. When it is null, filter changes are not reported to
	/// anyone.
	/// </summary>
	public FilterChangedCallback onFilterChanged;

	#region Filter Modes

	public enum Filter
	{
        None,
        Power,
		Level,
		Tier,
		Price,
		Health,
		Attack,
		Range,
		Charisma,
		Weight,
		Role,
		Alignment,
		Fans,
		KnockedOut,
		Recent
	}

	#endregion

	#region Filter Code

	/// <summary>
	/// Position of currentFilter inside order, or -1 when the selected filter is not listed there.
	/// </summary>
	private int selectedFilterIndex = 0;

	private Filter currentFilter;
	private bool inverted;

	/// <summary>
	/// Moves to the next entry of order and wraps from the last entry back to 0. The inversion flag
	/// carries over unchanged. From an index of -1 the next index is 0.
	/// </summary>
	public void SelectNextFilter()
	{
		selectedFilterIndex++;
		if(selectedFilterIndex >= order.Length)
		{
			selectedFilterIndex = 0;
		}

		SetSelectedFilter(order [selectedFilterIndex], GetCurrentInvertedState());
	}

	public void SetSelectedFilter(Filter f, bool invertedFilter)
	{
		inverted = invertedFilter;
		currentFilter = f;
		// The index is looked up from the filter, so a filter missing from order leaves it at -1
		// and GetFilterName then returns "NONE".
		selectedFilterIndex = GetFilterIndex(f);

		OnFilterChanged(f, invertedFilter);
	}

	public int GetFilterIndex(Filter f)
	{
		for(int i = 0; i < order.Length; i++)
		{
			if(order[i] == f)
				return i;
		}

		return -1;
	}

	/// <summary>
	/// Any index outside the array, including a negative one, maps to None instead of throwing.
	/// </summary>
	public Filter GetFilterForIndex(int index)
	{
		if(index < order.Length && index >= 0)
		{
			return order [index];
		}

		return Filter.None;
	}

	public Filter GetCurrentFilter()
	{
		return currentFilter;
	}

	public bool GetCurrentInvertedState()
	{
		return inverted;
	}

	private void OnFilterChanged(Filter newFilter, bool invertedFilter)
	{
		if(onFilterChanged != null)
		{
			onFilterChanged (newFilter, invertedFilter);
        }
	}

	public string GetFilterName()
	{
		if(names.Length != order.Length)
		{
			Debug.LogError("Filter order and filter names length doen't match.");
			return "NONE";
		}

		if(selectedFilterIndex == -1)
		{
			return "NONE";
		}

		return names [selectedFilterIndex];
	}

	public List<WrestlerCard> GetSortedResult(IEnumerable<WrestlerCard> wrestlers, bool inversed = false)
	{
		// Uses the stored filter, but the inversion comes from the argument and not from the
		// stored inverted flag.
		return GetSortedResult (wrestlers, currentFilter, inversed);
	}

	public List<WrestlerCard> GetSortedResult(IEnumerable<WrestlerCard> wrestlers, Filter f, bool inversed = false)
	{
		// Sorting a new list leaves the caller's sequence untouched and lets any IEnumerable be
		// sorted.
		List<WrestlerCard> cards = new List<WrestlerCard> ();

		foreach(WrestlerCard card in wrestlers)
		{
			cards.Add (card);
		}

		if(f == Filter.None)
		{
			// None returns the cards in input order and also skips the inversion.
			return cards;
		}

		// Each branch compares w2 against w1, so the result runs highest first: levels 3, 7, 5
		// come out as 7, 5, 3. List.Sort is not stable, so cards with equal values can come out in
		// any order.
		cards.Sort((WrestlerCard w1, WrestlerCard w2) => { 

			if(f == Filter.Level)
			{
				return w2.level.CompareTo(w1.level);
			}
			else if(f == Filter.Tier)
			{
				return w2.def.tier.CompareTo(w1.def.tier);
			}
			else if(f == Filter.Price)
			{
				return w2.salePrice.CompareTo(w1.salePrice);
			}
			else if(f == Filter.Attack)
			{
				return w2.attack.CompareTo(w1.attack);
			}
			else if(f == Filter.Range)
			{
				return w2.range.CompareTo(w1.range);
			}
			else if(f == Filter.Charisma)
			{
				// Charisma ranks cards by the speed stat.
				return w2.speed.CompareTo(w1.speed);
			}
			else if(f == Filter.Weight)
			{
				return w2.weight.CompareTo(w1.weight);
			}
			else if(f == Filter.Health)
			{
				return w2.hp.CompareTo(w1.hp);
			}
			else if(f == Filter.Alignment)
			{
				return w2.alignment.CompareTo(w1.alignment);
			}
			else if(f == Filter.Role)
			{
				return w2.def.role.CompareTo(w1.def.role);
			}
            else if(f == Filter.Power)
            {
                return w2.power.CompareTo(w1.power);
            }
			else if(f == Filter.Fans)
			{
				return w2.fans.CompareTo(w1.fans);
			}
			else if(f == Filter.KnockedOut)
			{
				return w2.knockOutTime.CompareTo(w1.knockOutTime);
			}
			else
			{
                // Recent, and any mode without its own branch, falls back to level order.
                return w2.level.CompareTo(w1.level);
            }
		});

		// Reversing the descending list gives ascending order.
		if(inversed)
			cards.Reverse();

		return cards;
	}

	#endregion
}
