using System;
using allalor.common.typeregistry;

namespace com.garrarel.entitysystem.attribute
{
    /// <summary>
    /// Used to define remote script, responses to rpc calls.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, AllowMultiple = false, Inherited = false)]
    public sealed class RemoteScriptAttribute : RemoteClassAttribute
    {
    }
}
