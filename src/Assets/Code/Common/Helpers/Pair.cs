namespace Common
{
  /// <summary>Два значения вместе (например, сколько предметов в инвентаре и сколько из них отдаётся клану).</summary>
  public class Pair<T1, T2>
  {
    public T1 first;
    public T2 second;

    public Pair()
    {
    }

    public Pair(T1 first, T2 second)
    {
      this.first = first;
      this.second = second;
    }

    public override string ToString()
    {
      return string.Format("({0}, {1})", first, second);
    }
  }
}
