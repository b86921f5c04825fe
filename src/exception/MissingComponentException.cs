/*
 * Exception type for a missing component, with an optional message and no added data.
 */
using System;

namespace com.garrarel.entitysystem.exception {
  public class MissingComponentException : Exception {
    public MissingComponentException() { }

    public MissingComponentException(string message) : base(message) { }
  }
}
