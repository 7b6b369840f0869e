/*
 * Resolves integer metadata tokens to runtime type and field handles against the first module of
 * this class's assembly, whose handle is cached in a static field when the type is initialized.
 */
using System;
using System.Runtime.CompilerServices;

namespace DradaRia.Runtime
{
    internal class MetadataTokenResolver
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static RuntimeTypeHandle GetTypeHandle(int token)
        {
            // A token of the wrong kind or from another module makes this call throw instead of
            // returning a handle.
            return moduleHandle.GetRuntimeTypeHandleFromMetadataToken(token);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static RuntimeFieldHandle GetFieldHandle(int token)
        {
            return moduleHandle.GetRuntimeFieldHandleFromMetadataToken(token);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public MetadataTokenResolver()
        {
        }

        internal static ModuleHandle moduleHandle = typeof(MetadataTokenResolver).Assembly.GetModules()[0].ModuleHandle;
    }
}
