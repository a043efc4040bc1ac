using ElleVia.Extensions;
using ElleVia.NetCoreServer.Transport.Core;
using ElleVia.Platforms.Attributes;
using ElleVia.Platforms.Managers;
using ElleVia.Platforms.Middlewares;
using ElleVia.Platforms.Utils;
using ElleVia.Pool;
using ElleVia.Utf8;
using ElleVia.Utf8.Advanced;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using static ElleVia.Extensions.Utf8Extensions;
using static ElleVia.Extensions.DIExtensions;

namespace ElleVia.Platforms.Core
{
    /// <summary>
    /// Obvitia instance.
    /// </summary>
    public static class Obvitia
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static Obvitia()
        {
            try
            {
                Process.GetCurrentProcess().PriorityClass = ProcessPriorityClass.High;
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // A user who may not raise the priority (not root on Linux) keeps the normal one.
            }

            RuntimeHelpers.RunClassConstructor(typeof(ObvitiaDLL).TypeHandle);
            // The config read below rents pooled file buffers, so the pool factories come first.
            InitPool();
            RuntimeHelpers.RunClassConstructor(typeof(ObvitiaConfig).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(ObvitiaCMD).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(ObvitiaPlugin).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(ObvitiaBootstrap).TypeHandle);

            s_session = GetModelI<SessionMiddleware>();
            s_rateLimiter = GetModelI<RateLimitMiddleware>();
        }

        static readonly RateLimitMiddleware s_rateLimiter;
        static LogManager? s_fallbackLog;
        static LogManager s_log => ManagerBase.AllManagers.OfType<LogManager>().FirstOrDefault() ?? (s_fallbackLog ??= new LogManager());
        static readonly SessionMiddleware s_session;

        #region Bootstrap
        /// <summary>
        /// Bootstrap
        /// </summary>
        [Bootstrap(0)]
        private static void InitMiddlewares()
        {
            SetModelI<SessionMiddleware>();
            SetModelI<RateLimitMiddleware>();
            SetModelI<FirewallMiddleware>();
        }

        /// <summary>
        /// Bootstrap
        /// </summary>
        [Bootstrap(0)]
        private static void InitPool()
        {
            foreach (var type in GetTypesAssignableTo<PooledObject>())
            {
                if (type.IsGenericTypeDefinition)
                    continue;

                SetModelT(type);
            }
        }

        /// <summary>
        /// Bootstrap
        /// </summary>
        [Bootstrap(1)]
        private static void InitDI()
        {
            //Initialize singletons
            var singletons = GetTypesWithAttribute<SingletonAttribute>();

            List<(Type Type, SingletonAttribute Attr)> singletonList = new();

            foreach (var type in singletons)
            {
                if (type.GetCustomAttribute<SingletonAttribute>() is not { } attr)
                    continue;

                singletonList.Add((type, attr));
            }

            foreach (var service in singletonList.OrderBy(x => x.Attr.Order))
            {
                Type implementation = service.Type;
                SetModelI(service.Attr.ServiceType ?? implementation, implementation);
            }

            //Initialize transients
            var transients = GetTypesWithAttribute<TransientAttribute>();

            List<(Type Type, TransientAttribute Attr)> transientList = new();

            foreach (var type in transients)
            {
                if (type.GetCustomAttribute<TransientAttribute>() is not { } attr)
                    continue;

                transientList.Add((type, attr));
            }

            foreach (var service in transientList.OrderBy(x => x.Attr.Order))
            {
                Type implementation = service.Type;
                SetModelT(service.Attr.ServiceType ?? implementation, implementation);
            }
        }

        /// <summary>
        /// Bootstrap
        /// </summary>
        [Bootstrap(2)]
        private static void InitManagers()
        {
            var managers = GetTypesWithAttribute<ManagerAttribute>()
                .OrderBy(t => t.GetCustomAttribute<ManagerAttribute>()?.Order ?? 0);

            foreach (Type type in managers)
            {
                Activator.CreateInstance(type);
            }
        }

        /// <summary>
        /// Bootstrap
        /// </summary>
        [Bootstrap(3)]
        private static void InitServers()
        {
            var servers = GetTypesWithAttribute<ServerAttribute>();
            int serverInitializationCount = 0;

            foreach (var type in servers.OrderBy(t => t.GetCustomAttribute<ServerAttribute>()?.Order ?? 0))
            {
                if (type.GetCustomAttribute<ServerAttribute>() is not { } attr)
                    continue;

                //Determine port: the attribute's port if set, otherwise the next one counting up from 50000
                int port = attr.Port != 0 ? attr.Port : 50000 + serverInitializationCount++;

                Activator.CreateInstance(type, [port]);
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Execute command by string message
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CMD(ReadOnlySpan<char> command) => ObvitiaCMD.Execute(command);

        /// <summary>
        /// Execute command by Utf8String message
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void CMD(ReadOnlySpan<byte> command) => ObvitiaCMD.Execute(command);
        #endregion

        #region Logger
        /// <summary>
        /// Direct Log Message
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Log<T>(ReadOnlySpan<T> message, LogLevel level = LogLevel.Info, object? instance = null) where T : unmanaged => s_log.Log(message, level, instance);

        /// <summary>
        /// Direct Info Message
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Info<T>(ReadOnlySpan<T> message, object? instance = null) where T : unmanaged => Log(message, instance: instance);

        /// <summary>
        /// Direct Warning Message
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Warn<T>(ReadOnlySpan<T> message, object? instance = null) where T : unmanaged => Log(message, LogLevel.Warn, instance);

        /// <summary>
        /// Direct Error Message
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Error<T>(ReadOnlySpan<T> message, object? instance = null) where T : unmanaged => Log(message, LogLevel.Error, instance);

        /// <summary>
        /// Direct Debug Message
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Debug<T>(ReadOnlySpan<T> message, object? instance = null) where T : unmanaged => Log(message, LogLevel.Debug, instance);

        /// <summary>
        /// Direct Fatal Message
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Fatal<T>(ReadOnlySpan<T> message, object? instance = null) where T : unmanaged => Log(message, LogLevel.Fatal, instance);
        #endregion

        #region Middlewares
        /// <summary>
        /// Rate Limit Middleware
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Allow(object limiter) => s_rateLimiter.Allow(limiter);

        /// <summary>
        /// Rate Limit Middleware
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Allow(SessionTransport session) => s_rateLimiter.Allow(session);

        /// <summary>
        /// Rate Limit Middleware
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void RemoveRateLimit(SessionTransport session) => s_rateLimiter.RemoveRateLimit(session.SessionInfo.Id);
        #endregion

        #region SimulationManager
        /// <summary>
        /// Obvitia SimulationManager
        /// </summary>
        /// <param name="tick">The target phase</param>
        /// <param name="key">The simulation id</param>
        /// <returns>Generated event.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T Schedule<T>(long tick = 0, long key = default) where T : Event, new() => ManagerBase<SimulationManager>.Resolve(key).Schedule<T>(tick);

        /// <summary>
        /// Obvitia SimulationManager
        /// </summary>
        /// <param name="tick">The target phase</param>
        /// <param name="key">The simulation id</param>
        /// <returns>Generated event.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T Reschedule<T>(T ev, long tick = 0, long key = default) where T : Event => ManagerBase<SimulationManager>.Resolve(key).Reschedule(ev, tick);

        /// <summary>
        /// Obvitia SimulationManager
        /// </summary>
        /// <param name="tick">The target phase</param>
        /// <param name="key">The simulation id</param>
        /// <returns>Generated event.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T RescheduleNextCycle<T>(T ev, long tick = 0, long key = default) where T : Event => ManagerBase<SimulationManager>.Resolve(key).RescheduleNextCycle(ev, tick);
        #endregion

        #region SessionMiddleware
        /// <summary>
        /// Obvitia Session Management
        /// </summary>
        /// <param name="token">Session token</param>
        /// <param name="identityId">Out session account identity id</param>
        /// <returns>Returns true if operation success.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool GetIdentity<T>(ReadOnlySpan<T> token, out ByteString identityId) where T : unmanaged => s_session.GetIdentity(token, out identityId);

        /// <summary>
        /// Obvitia Session Management
        /// </summary>
        /// <param name="identityId">Session account identity id</param>
        /// <returns>Returns true if operation success.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CreateIdentity<T>(ReadOnlySpan<T> identityId) where T : unmanaged => s_session.CreateIdentity(identityId, out _);

        /// <summary>
        /// Obvitia Session Management
        /// </summary>
        /// <param name="identityId">Session account identity id</param>
        /// <returns>Returns true if operation success.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool RemoveIdentity<T>(ReadOnlySpan<T> identityId) where T : unmanaged => s_session.RemoveIdentity(identityId);

        /// <summary>
        /// Obvitia Session Management
        /// </summary>
        /// <param name="identityId">Session account identity id</param>
        /// <param name="credential">Session credential</param>
        /// <param name="ttl">Session token time to live - lifetime in seconds</param>
        /// <returns>Returns true if operation success.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool CreateCredential<T>(ReadOnlySpan<T> identityId, Span<byte> credential, ReadOnlySpan<byte> dataset = default, TimeSpan? ttl = default) where T : unmanaged => s_session.CreateCredential(identityId, credential, dataset, ttl);

        /// <summary>
        /// Obvitia Session Management
        /// </summary>
        /// <param name="token">Session token</param>
        /// <param name="identityId">Session account identity id</param>
        /// <param name="ttl">Session token time to live - lifetime in seconds</param>
        /// <returns>Returns true if operation success.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Authentication<T>(ReadOnlySpan<T> token, ReadOnlySpan<T> identityId, TimeSpan? ttl = default) where T : unmanaged => s_session.Authentication(token, identityId, ttl);

        /// <summary>
        /// Obvitia Session Management
        /// </summary>
        /// <param name="identityId">Session account identity id</param>
        /// <param name="newPermission">Set session permission</param>
        /// <returns>Returns true if operation success.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool AddPermission<T>(ReadOnlySpan<T> identityId, ReadOnlySpan<T> newPermission) where T : unmanaged => s_session.AddPermission(identityId, newPermission);

        /// <summary>
        /// Obvitia Session Management
        /// </summary>
        /// <param name="identityId">Session account identity id</param>
        /// <param name="permission">Revoke session permission</param>
        /// <returns>Returns true if operation success.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool RevokePermission<T>(ReadOnlySpan<T> identityId, ReadOnlySpan<T> permission) where T : unmanaged => s_session.RevokePermission(identityId, permission);

        /// <summary>
        /// Obvitia Session Management
        /// </summary>
        /// <param name="token">Session token</param>
        /// <returns>Returns true if operation success.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool Deauthorize<T>(ReadOnlySpan<T> token) where T : unmanaged => s_session.Deauthorize(token);
        #endregion

        #region Plugin Manager
        /// <summary>
        /// Finds the same custom plugin in each service respectively and retrieves a collection of all corresponding custom types.
        /// </summary>
        /// <param name="pluginType">Specified plugin type.</param>
        /// <returns>Represents the specified plugin type.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Utf8Map<Type> GetPlugins(string pluginType) => ObvitiaPlugin.GetPlugins(pluginType);

        /// <summary>
        /// Finds a unique custom plugin based on the specified plugin type and plugin name and retrieves its corresponding type.
        /// </summary>
        /// <param name="pluginType">The specified plugin type.</param>
        /// <param name="pluginName">Specifies the name of the plugin used to query its type.</param>
        /// <returns>Use the specified plugin type and plugin name to exclusively query the specified plugin and only return the type of a single plugin.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Type GetPlugin(string pluginType, string pluginName) => ObvitiaPlugin.GetPlugin(pluginType, pluginName);

        /// <summary>
        /// Find a unique custom plugin based on the specified plugin type and plugin implementation type and retrieve its corresponding type.
        /// </summary>
        /// <param name="pluginType">The specified plugin type.</param>
        /// <param name="serviceType">The implementation type (class type) that implements the interface.</param>
        /// <returns>Returns the specified implementation interface type of the specified plugin type.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Type GetPlugin(string pluginType, Type serviceType) => ObvitiaPlugin.GetPlugin(pluginType, serviceType);

        /// <summary>
        /// This method will ignore system assemblies and find all Obvitia assemblies that are in use.
        /// </summary>
        /// <returns>Returns the assemblies in use.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerable<Assembly> GetCleanAssemblies() => ReflectionHelpers.GetCleanAssemblies();
        #endregion

        #region ReflectionHelpers
        /// <summary>
        /// Find types with a specified attribute marked on all assemblies currently in use.
        /// </summary>
        /// <typeparam name="TAttribute">Attribute type</typeparam>
        /// <returns>Returns the type</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerable<Type> GetTypesWithAttribute<TAttribute>() where TAttribute : Attribute => ReflectionHelpers.GetTypesWithAttribute<TAttribute>();

        /// <summary>
        /// Find types implementing the specified interface or inheriting from the specified base class in all assemblies currently in use.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerable<Type> GetTypesAssignableTo<TBase>() => ReflectionHelpers.GetTypesAssignableTo<TBase>();

        /// <summary>
        /// Find methods with the specified attribute in the specified type.
        /// </summary>
        /// <typeparam name="TAttribute">Attribute type</typeparam>
        /// <param name="type">Specified type</param>
        /// <returns>Methods marked with the attribute</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerable<MethodInfo> GetMethodsWithAttribute<TAttribute>(Type type) where TAttribute : Attribute => ReflectionHelpers.GetMethodsWithAttribute<TAttribute>(type);

        /// <summary>
        /// Find the static methods currently loaded into all assemblies that are marked with the specified attribute.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerable<MethodInfo> GetStaticMethodsWithAttribute<TAttribute>() where TAttribute : Attribute => ReflectionHelpers.GetStaticMethodsWithAttribute<TAttribute>();

        /// <summary>
        /// Find the static properties currently loaded into all assemblies that are marked with the specified attribute.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static IEnumerable<PropertyInfo> GetStaticPropertiesWithAttribute<TAttribute>() where TAttribute : Attribute => ReflectionHelpers.GetStaticPropertiesWithAttribute<TAttribute>();
        #endregion

        #region Managers
        /// <summary>
        /// Start all Obvitia components
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [ConsoleCommand("/start all", "Start all servers and managers")]
        [ConsoleCommand("start all", "Start all servers and managers")]
        [ConsoleCommand("start -a", "Start all servers and managers")]
        [ConsoleCommand("sa", "Start all servers and managers")]
        internal static void StartAll()
        {
            ManagerBase.StartAllManagers();
            ServerManager.StartAllServers();
        }

        /// <summary>
        /// Stop all Obvitia components
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [ConsoleCommand("/stop all", "Stop all servers and managers")]
        [ConsoleCommand("stop all", "Stop all servers and managers")]
        [ConsoleCommand("stop -a", "Stop all servers and managers")]
        [ConsoleCommand("xa", "Stop all servers and managers")]
        internal static void StopAll()
        {
            ServerManager.StopAllServers();
            ManagerBase.StopAllManagers();
        }

        /// <summary>
        /// Restart all Obvitia components
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        [ConsoleCommand("/restart all", "Restart all servers and managers")]
        [ConsoleCommand("restart all", "Restart all servers and managers")]
        [ConsoleCommand("restart -a", "Restart all servers and managers")]
        [ConsoleCommand("ra", "Restart all servers and managers")]
        internal static void RestartAll()
        {
            StopAll();
            StartAll();
        }
        #endregion

        #region Random
        private static ReadOnlySpan<byte> DefaultAsciiCharset => "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789"u8;

        /// <summary>
        /// Fills the specified buffer with a cryptographically strong pseudo-random sequence of values.
        /// </summary>
        /// <param name="span"></param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void Random(Span<byte> span, ReadOnlySpan<byte> charset = default) => RandomNumberGenerator.GetItems(charset.IsEmpty ? DefaultAsciiCharset : charset, span);
        #endregion
    }
}
