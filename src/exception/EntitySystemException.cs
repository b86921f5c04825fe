/*
 * General entity system exception with the standard message and inner exception constructors.
 */
using System;

namespace com.garrarel.entitysystem.exception {
  public class EntitySystemException : Exception {
    public EntitySystemException() { }
    public EntitySystemException(string message) : base(message) { }
    public EntitySystemException(string message, Exception innerException) : base(message, innerException) { }
  }
}
