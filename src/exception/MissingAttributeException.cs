/*
 * Exception type for a missing attribute, with an optional message and no added data.
 */
using System;

namespace com.garrarel.entitysystem.exception {
  public class MissingAttributeException : Exception {
    public MissingAttributeException() { }

    public MissingAttributeException(string message) : base(message) { }
  }
}
