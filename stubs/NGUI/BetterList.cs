// Stand-in for NGUI's BetterList<T>: a growable list with a public size.
using System.Collections.Generic;

public class BetterList<T>
{
	private T[] _buffer = new T[0];
	public int size;

	/// <summary>
	/// This indexer only reads; NGUI's BetterList also lets it set, and makes its buffer a public
	/// field.
	/// </summary>
	public T this[int i]
	{
		get { return _buffer[i]; }
	}

	public void Add(T item)
	{
		if (size == _buffer.Length)
		{
			System.Array.Resize(ref _buffer, size == 0 ? 8 : size * 2);
		}
		_buffer[size++] = item;
	}

	public bool Remove(T item)
	{
		EqualityComparer<T> comparer = EqualityComparer<T>.Default;
		for (int i = 0; i < size; ++i)
		{
			if (comparer.Equals(_buffer[i], item))
			{
				--size;
				System.Array.Copy(_buffer, i + 1, _buffer, i, size - i);
				_buffer[size] = default(T);
				return true;
			}
		}
		return false;
	}
}
