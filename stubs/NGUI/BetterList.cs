// Stand-in for NGUI's BetterList<T>: a growable list with a public size.
using System.Collections;
using System.Collections.Generic;

public class BetterList<T> : IEnumerable<T>
{
	public T[] buffer = new T[0];
	public int size;

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public void Add(T item)
	{
		if (size == buffer.Length)
		{
			System.Array.Resize(ref buffer, size == 0 ? 8 : size * 2);
		}
		buffer[size++] = item;
	}

	public bool Remove(T item)
	{
		EqualityComparer<T> comparer = EqualityComparer<T>.Default;
		for (int i = 0; i < size; ++i)
		{
			if (comparer.Equals(buffer[i], item))
			{
				--size;
				System.Array.Copy(buffer, i + 1, buffer, i, size - i);
				buffer[size] = default(T);
				return true;
			}
		}
		return false;
	}

	public void Clear()
	{
		System.Array.Clear(buffer, 0, size);
		size = 0;
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < size; ++i)
		{
			yield return buffer[i];
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
