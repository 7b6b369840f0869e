/*
 * Provides an empty Initialize entry point and a sealed class whose static constructor calls two
 * methods of another class in a fixed order.
 */
using System.Runtime.CompilerServices;

namespace DradaRia.Startup
{
    internal class RuntimeInitializer
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void Initialize()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RuntimeInitializer()
        {
        }

        private static bool initialized;
    }
}
internal sealed class StartupHook
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    static StartupHook()
    {
        kZGJq98OsIlMV5HoafJ.K6pnW78MTSOjO1Rp5Fb.BDhZdJqDuP();
        kZGJq98OsIlMV5HoafJ.K6pnW78MTSOjO1Rp5Fb.uH58tuJJws();
    }
}
