/*
 * Initializes the entity system once: the RPC and template assemblies are initialized first, then
 * this assembly is registered with TypeRegistry for scanning and its name and version are logged.
 */
using System;
using System.Reflection;
using allalor.common.atomic;
using allalor.common.log;
using allalor.common.typeregistry;
using com.garrarel.snowstorm.rpc;
using com.garrarel.snowstorm.template;

namespace com.garrarel.entitysystem {
  public static class EntitySystemAssembly {
    public static readonly Assembly AssemblyReference = typeof(EntitySystemAssembly).Assembly;
    public static readonly AssemblyName AssemblyName = AssemblyReference.GetNameSafe();
    public static readonly Version AssemblyVersion = AssemblyName.Version;

    private static readonly AtomicBoolean IsInitialized = new AtomicBoolean(false);

    public static void Initialize() {
      // CompareAndSet lets one caller through; the flag is set before the work runs, so a call
      // that throws partway is not retried by later calls.
      if (!IsInitialized.CompareAndSet(false, true)) {
        // Already initialized 
        return;
      }

      RpcAssembly.Initialize();
      TemplateAssembly.Initialize();

      // Register this assembly for scanning.
      TypeRegistry.RegisterAssembly(AssemblyReference);
      Log.Info($"'{AssemblyName.Name}' initialized at version {AssemblyVersion}.");
    }
  }
}
