/*
 * Exception with the standard message and inner exception constructors; it adds no data of its
 * own.
 */
using System;

namespace com.garrarel.entitysystem.exception {
  public class PersistentException : Exception {
    public PersistentException() { }
    public PersistentException(string message) : base(message) { }
    public PersistentException(string message, Exception innerException) : base(message, innerException) { }
  }
}
