/*
 * Exception that carries the component Type it concerns alongside its message; only derived
 * classes can change that type.
 */
using System;

namespace com.garrarel.entitysystem.exception {
  public class DuplicationDataComponentException : Exception {
    public DuplicationDataComponentException(Type componentType, string message) : base(message) {
      ComponentType = componentType;
    }

    public Type ComponentType { get; protected set; }
  }
}
