/*
 * Finds every static parameterless method marked with BootstrapAttribute, wraps each as an Action,
 * and runs them once in ascending Order when this class constructor first runs. A step that throws
 * is reported on the console and the remaining steps still run. OrderBy is stable, so methods
 * sharing an Order run in the sequence reflection returned them.
 */
using ElleVia.Platforms.Attributes;
using ElleVia.Platforms.Utils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ElleVia.Platforms.Core
{
    internal static class ObvitiaBootstrap
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static ObvitiaBootstrap()
        {
            Execute();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void Execute()
        {
            var methods = Obvitia.GetStaticMethodsWithAttribute<BootstrapAttribute>();

            var compiled = new List<(Action action, int order)>();

            foreach (var method in methods)
            {
                if (method.GetParameters().Length != 0)
                    continue;

                if (method.GetCustomAttribute<BootstrapAttribute>() is not { } attr)
                    continue;

                try
                {
                    Action del = (Action)Delegate.CreateDelegate(typeof(Action), method);
                    compiled.Add((del, attr.Order));
                }
                catch
                {
                    // When CreateDelegate fails, for example because the method returns a value,
                    // the method is invoked through reflection instead.
                    compiled.Add((() => method.Invoke(null, null), attr.Order));
                }
            }

            foreach (var (action, _) in compiled.OrderBy(x => x.order))
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    // Reflection invocation wraps the thrown exception, so the inner message is
                    // printed when there is one.
                    Console.WriteLine($"[Bootstrap Error] Execution failed: {ex.InnerException?.Message ?? ex.Message}");
                }
            }
        }
    }
}
