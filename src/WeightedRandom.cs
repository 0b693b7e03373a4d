/*
 * Static helpers over UnityEngine.Random: reseeding from the clock, picking an element with
 * probability proportional to integer weights, and shuffling into new collections.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;


public class WeightedRandom<T>
{
	public static void RandomizeSeed()
	{
		// On Sundays DayOfWeek is 0, so divisor is just the day of the month; on other days it is
		// usually negative, which Math.Abs later removes. A zero divisor is replaced by 1 so the
		// division cannot divide by zero.
		int divisor = DateTime.Now.Day - (int)DateTime.Now.DayOfWeek*DateTime.Now.DayOfYear;
		if (divisor == 0) divisor = 1;
		Random.InitState(Math.Abs(((int)(DateTime.Now.Ticks%2147483648L) - (int)(Time.realtimeSinceStartup + 2000)) / divisor));
        // The second seed mixes values from the first seeded stream with the clock.
        // Random.Range(0,2) yields 0 or 1, so the ticks term is included only half the time.
        Random.InitState(Math.Abs((int)((Random.value * DateTime.Now.Ticks) * Random.Range(0,2) + Random.value * Time.realtimeSinceStartup * Random.Range(1f,3f)) + 1 ));
	}

	/// <summary>
	/// Weights pair with elements by index. A number in [0, sum) is drawn, and weights are
	/// subtracted until the number falls inside one. For example, with weights {1, 3}, a draw of 0
	/// picks the first element and 1–3 pick the second. If every weight is zero, the first element
	/// is returned.
	/// </summary>
	public static T WeightedChoice(T[] array, int[] nWeights)
	{
			int sum = 0;
			for(int i = 0; i < array.Length; i++)
			{
				sum += nWeights[i];
			}
			int rng = UnityEngine.Random.Range(0, sum);
			for(int i = 0; i < array.Length; i++)
			{
				if(rng < nWeights[i])
				{
					rng = i;
					break;
				}
				else
				{
					rng -= nWeights[i];
				}
			}
			return array[rng];
	}
	
	public static T WeightedChoice(List<T> list, int[] nWeights)
	{
			int sum = 0;
			for(int i = 0; i < list.Count; i++)
			{
				sum += nWeights[i];
			}
			int rng = UnityEngine.Random.Range(0, sum);
			for(int i = 0; i < list.Count; i++)
			{
				if(rng < nWeights[i])
				{
					rng = i;
					break;
				}
				else
				{
					rng -= nWeights[i];
				}
			}
			return list[rng];
	}
	
	/// <summary>
	/// Returns a new array and leaves the input unchanged. Each step takes one of the indices that
	/// has not been used yet.
	/// </summary>
	public static T[] Shuffle(T[] array)
	{
		T[] newArray = new T[array.Length];
		List<int> nums = new List<int>(0);
		for (int j = 0; j<array.Length; j++)
		{
			nums.Add(j);
		}
		for (int j = 0; j < array.Length; j++)
		{
			int rand = nums[Random.Range(0, nums.Count)];
			newArray[j] = array[rand];
			nums.Remove(rand);
		}
		return newArray;
	}
	
	/// <summary>
	/// Unlike the array overload, this empties the list passed in: each element is moved into the
	/// new list in random order. max captures the starting count because the list shrinks.
	/// </summary>
	public static List<T> Shuffle(List<T> list)
	{
		List<T> newList = new List<T>(0);
		for (int j = 0, max = list.Count; j < max; j++)
		{
			var randIndex = Random.Range(0, list.Count);
			newList.Add(list[randIndex]);
			list.RemoveAt(randIndex);
		}
		return newList;
	}
}
