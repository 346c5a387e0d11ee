using System.Collections.Generic;

/// <summary>
/// A pair with value equality, so two pairs of equal parts find the same dictionary entry.
/// </summary>
public class Tuple<T1, T2>
{
	public T1 first;
	public T2 second;

	public Tuple(T1 first, T2 second)
	{
		this.first = first;
		this.second = second;
	}

	public override bool Equals(object obj)
	{
		Tuple<T1, T2> other = obj as Tuple<T1, T2>;
		return other != null && EqualityComparer<T1>.Default.Equals(first, other.first) && EqualityComparer<T2>.Default.Equals(second, other.second);
	}

	public override int GetHashCode()
	{
		int a = first == null ? 0 : first.GetHashCode();
		int b = second == null ? 0 : second.GetHashCode();
		return a * 31 + b;
	}
}
