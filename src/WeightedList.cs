/*
 * Picks items at random in proportion to their weights. Add stores pairs in a list and marks it
 * changed. GetRandom rebuilds an array of running weight totals when needed, draws a uniform value
 * up to the total, and binary-searches for the first total that reaches it. SetRandomCondition
 * builds a separate filtered array that GetRandom uses until ResetRandomCondition. That array is
 * built from the list at the time of the call, so later Adds are not included until the condition
 * is set again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Random = UnityEngine.Random;

public class WeightedList<T> : IEnumerable
{
    List<WeightedListItem<T>> list;
	WeightedArrayItem<T>[] array, tmpArray;
    float weightSum; //totaledList
    float tmpWeightSum; //only used when we've preprocessed a condition
    /// <summary>
    /// Includes every accepted weight; GetWeight divides by it.
    /// </summary>
    float runningWeightSum; //the sum that we know about from all additions regardless of totaling
    bool collectionModified;

	public WeightedList()
	{
		list = new List<WeightedListItem<T>>();
		array = null;
		weightSum = 0;
        runningWeightSum = 0;
	}

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }

    public int Count { get { return list.Count; } }

    public WeightedArrayItem<T>[] itemArray { get { return array; } }

    public void Clear()
    {
        list.Clear();
    }

	public void Add(T item, float weight)
	{
        // Zero or negative weights are dropped, so every stored weight is positive.
        if (weight <= 0) return;

		WeightedListItem<T> entity = new WeightedListItem<T>(item, weight);
		list.Add(entity);
		runningWeightSum += weight;
        collectionModified = true;
	}

	public T GetRandom()
	{
        if (list.Count == 0) return default(T);

        if (collectionModified)
        {
            CalculateWeightSums();
        }

        // The filtered array takes precedence. A condition that matched nothing makes GetRandom
        // return default(T).
        WeightedArrayItem<T>[] sourceArray = tmpArray ?? array;
        float maxValue = tmpArray != null ? tmpWeightSum : weightSum;
        
        if (sourceArray == null) return default(T);
        else if(sourceArray.Length == 0) return default(T);

        int index = BinarySearch(sourceArray, Random.Range(0, maxValue), 0, sourceArray.Length - 1);
        return sourceArray[index].item;
	}

    /// <summary>
    /// Returns the first index whose running total is at least value. For weights 1, 3 and 2
    /// (totals 1, 4, 6) and value 2.5, the midpoint 1 has total 4, above 2.5; the search narrows to
    /// 0..1, where total 1 is below 2.5, so it returns index 1. That item is picked with
    /// probability 3/6.
    /// </summary>
    private int BinarySearch(WeightedArrayItem<T>[] arr, float value, int min, int max)
    {
        if ((max - min) < 2) // only 2 or fewer elements
        {
            if (arr[min].weightSum < value) return max;
            else return min;
        }
        else
        {
            int indexToTest = min + ((max - min) / 2);

            if (arr[indexToTest].weightSum < value)
                return BinarySearch(arr, value, indexToTest, max);
            else if (arr[indexToTest].weightSum > value)
                return BinarySearch(arr, value, min, indexToTest);
            else return indexToTest;
        }
    }
	
	/// <summary>
	/// Rebuilds the running totals in insertion order and clears the changed flag. An empty list
	/// leaves the old array as it is.
	/// </summary>
	public void CalculateWeightSums()
	{
        if (list.Count == 0) return;
        
        if (array != null)
			array = null;

		array = new WeightedArrayItem<T>[list.Count];
		weightSum = 0;
        collectionModified = false;
        
        int index = 0;
		foreach (WeightedListItem<T> entity in list)
		{
			weightSum += entity.weight;
            array[index++] = new WeightedArrayItem<T>(entity.item, entity.weight, weightSum);
		}
	}

    /// <summary>
    /// Keeps only items that satisfy the condition and totals their weights separately. The main
    /// array and weightSum are left alone.
    /// </summary>
    public void SetRandomCondition(Predicate<T> condition)
    {
        if (list.Count <= 0) return;

        List<WeightedListItem<T>> temporaryList = new List<WeightedListItem<T>>();
        foreach (WeightedListItem<T> listItem in list)
        {
            if (condition(listItem.item))
                temporaryList.Add(listItem);
        }

        tmpArray = new WeightedArrayItem<T>[temporaryList.Count];
        tmpWeightSum = 0;

        
        int index = 0;
        foreach (WeightedListItem<T> entity in temporaryList)
        {
            tmpWeightSum += entity.weight;
            tmpArray[index++] = new WeightedArrayItem<T>(entity.item, entity.weight, tmpWeightSum);
        }
    }

    public void ResetRandomCondition()
    {
        tmpArray = null;
        tmpWeightSum = 0;
    }

    /// <summary>
    /// Reports the filtered count while a condition is set.
    /// </summary>
    public int GetItemCount()
    {
        return tmpArray != null ? tmpArray.Length : array.Length;    
    }

	public class WeightedListItem<U>
	{
		internal U item;
		internal float weight;
		
		internal WeightedListItem(U _item, float _weight)
		{
			item = _item;
			weight = _weight;
		}
	}

    public class WeightedArrayItem<V>
    {
        internal V item;
        internal float weight;
        internal float weightSum;

        internal WeightedArrayItem(V _item, float _weight, float _weightSum)
        {
            item = _item;
            weight = _weight;
            weightSum = _weightSum;
        }
    }

    /// <summary>
    /// Iterates the array item by item. Current throws InvalidOperationException before the first
    /// MoveNext or past the end.
    /// </summary>
    public class WeightedListEnum<W> : IEnumerator
    {
        public WeightedArrayItem<W>[] values;

        int position = -1;

        public WeightedListEnum(WeightedArrayItem<W>[] list)
        {
            values = list;
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }
        public bool MoveNext()
        {
            position++;
            return (position < values.Length);
        }

        public void Reset()
        {
            position = -1;
        }

        public W Current
        {
            get
            {
                try
                {
                    return values[position].item;
                }
                catch (IndexOutOfRangeException)
                {
                    throw new InvalidOperationException();
                }
            }
        }
    }

    /// <summary>
    /// Returns the first matching item's share of all added weight, or 0 if none matches. With
    /// weights 1, 3 and 2, the second item gives 0.5.
    /// </summary>
    public float GetWeight(T item)
    {
        foreach (WeightedListItem<T> listItem in list)
        {
            if (listItem.item.Equals(item))
            {
                return listItem.weight / runningWeightSum;
            }
        }

        return 0;
    }

    public float GetWeightSum() { return runningWeightSum; }

    /// <summary>
    /// Enumerates the running-total array in insertion order, rebuilding it first if anything was
    /// added since the last build.
    /// </summary>
    public WeightedListEnum<T> GetEnumerator()
    {
        // Enumerates the computed array, rebuilding it first if items were added since.
        if (collectionModified)
        {
            CalculateWeightSums();
        }
        return new WeightedListEnum<T>(array);
    }
}
