/*
 * Mutable two-value holder whose public fields can be reassigned after construction.
 */
namespace com.garrarel.entitysystem.entity {
  internal class Pair<T1, T2> {
    public T1 first;
    public T2 second;

    public Pair(T1 first, T2 second) {
      this.first = first;
      this.second = second;
    }
  }

}
