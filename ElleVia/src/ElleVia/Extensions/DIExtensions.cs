/*
 * Offers two kinds of service lookup. The per-object kind stores services against one object in a
 * weak table, so its entries go away when that object is collected. The static kind keeps one slot
 * per type in generic holder classes. ModelHolder creates its slot eagerly with new(),
 * InstanceHolder keeps one shared instance, and FactoryHolder keeps a delegate that runs on every
 * resolution. The registrations that take a service and an implementation pick the
 * implementation's widest public constructor and fill each parameter from the same kind of store,
 * so dependencies must be registered first. The Type-based overloads reach the generic methods
 * through reflection.
 */
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace ElleVia.Extensions;

public static class DIExtensions
{
    ///   Instance DI (per-object)
    private static readonly ConditionalWeakTable<object, Dictionary<Type, object>> InstanceContainers =
        new ConditionalWeakTable<object, Dictionary<Type, object>>();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void Inject<TService>(this object instance, TService service)
        where TService : class
    {
        ArgumentNullException.ThrowIfNull(instance);
        ArgumentNullException.ThrowIfNull(service);
        // A second Inject with the same TService overwrites the first. Entries are keyed by the
        // type argument, so Inject<IFoo>(foo) is found only by GetService<IFoo>, not by foo's
        // concrete type.
        InstanceContainers.GetOrCreateValue(instance)[typeof(TService)] = service;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static TService GetService<TService>(this object instance)
        where TService : class
    {
        ArgumentNullException.ThrowIfNull(instance);
        // GetOrCreateValue attaches an empty dictionary even when the lookup misses, so a miss
        // still leaves an entry for this object.
        if (InstanceContainers.GetOrCreateValue(instance).TryGetValue(typeof(TService), out var svc))
            return (TService)svc;
        throw new InvalidOperationException($"Service {typeof(TService).Name} not found for instance {instance.GetType().Name}");
    }

    //   Static DI
    private static class ModelHolder<T> where T : class, new()
    {
        /// <summary>
        /// Initialized on the first access to ModelHolder&lt;T&gt;. GetModel returns that
        /// default-constructed T until SetModel replaces it.
        /// </summary>
        public static T? Model = new();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T GetModel<T>() where T : class, new() => ModelHolder<T>.Model;
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T GetModelI<T>() where T : class
    {
        var inst = InstanceHolder<T>.Instance;
        return inst ?? throw new InvalidOperationException($"No instance registered for type {typeof(T).FullName}.");
    }
    
    /// <summary>
    /// The open generic definition of GetModelI&lt;T&gt;(). It is closed over a concrete type with
    /// MakeGenericMethod whenever the type is known only at run time.
    /// </summary>
    private static readonly MethodInfo GetModelIMethod =
        new Func<object>(DIExtensions.GetModelI<object>).Method.GetGenericMethodDefinition();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T? GetModelI<T>(Type serviceType)
    {
        ArgumentNullException.ThrowIfNull(serviceType);
        var genericMethod = GetModelIMethod.MakeGenericMethod(serviceType);
        // An InvalidOperationException thrown inside the generic method arrives wrapped in a
        // TargetInvocationException, as with any reflection Invoke.
        var result = genericMethod.Invoke(null, null);
        return (T?)result;
    }
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T GetModelT<T>() where T : class
    {
        var factory = FactoryHolder<T>.Factory;
        // The registered factory runs on every call, so this returns a new object whenever the
        // factory builds one.
        return factory != null ? factory() : throw new InvalidOperationException($"No factory registered for type {typeof(T).FullName}.");
    }
    
    private static readonly MethodInfo GetModelTMethod =
        new Func<object>(DIExtensions.GetModelT<object>).Method.GetGenericMethodDefinition();
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static T GetModelT<T>(Type serviceType)
    {
        ArgumentNullException.ThrowIfNull(serviceType);
        var genericMethod = GetModelTMethod.MakeGenericMethod(serviceType);
        var result = genericMethod.Invoke(null, null);
        return (T)result!;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetModel<T>(T instance) where T : class, new() => ModelHolder<T>.Model = instance;
    
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetModelI<T>(T instance) where T : class => InstanceHolder<T>.Instance = instance;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetModelI<TService, TImplementation>()
        where TService : class
        where TImplementation : class, TService
    {
        // The public constructor with the most parameters wins. Ties go to whichever constructor
        // GetConstructors lists first.
        var ctor = typeof(TImplementation).GetConstructors()
            .OrderByDescending(c => c.GetParameters().Length)
            .FirstOrDefault();
        if (ctor == null)
            throw new InvalidOperationException($"No public constructor found for {typeof(TImplementation).Name}");

        var parameters = ctor.GetParameters();
        if (parameters.Length == 0)
        {
            InstanceHolder<TService>.Instance = ParameterlessFactory<TImplementation>.Create();
            return;
        }
        // Each parameter is filled with GetModelI of its declared type, so every dependency must
        // already be registered with SetModelI, or the invocation below throws.
        var callExpressions = parameters.Select(p => { return Expression.Call(GetModelIMethod.MakeGenericMethod(p.ParameterType)); });
        // The compiled lambda runs once, right here. Dependencies are captured as they stand now,
        // and later re-registrations don't reach this instance.
        InstanceHolder<TService>.Instance = Expression.Lambda<Func<TService>>(Expression.New(ctor, callExpressions)).Compile()();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetModelI(Type serviceType, Type implementationType)
    {
        ArgumentNullException.ThrowIfNull(serviceType);
        ArgumentNullException.ThrowIfNull(implementationType);
        // Example: SetModelI(typeof(IFoo), typeof(Foo)) invokes SetModelI<IFoo, Foo>(). A pair
        // that breaks the TImplementation : TService constraint fails in MakeGenericMethod with an
        // ArgumentException.
        var genericMethod = SetModelIMethod.MakeGenericMethod(serviceType, implementationType);
        genericMethod.Invoke(null, null);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetModelT<T>(Func<T> factory) where T : class => FactoryHolder<T>.Factory = factory;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetModelT<TService, TImplementation>()
        where TService : class
        where TImplementation : class, TService
    {
        var ctor = typeof(TImplementation).GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault()
            ?? throw new InvalidOperationException($"No public constructor found for {typeof(TImplementation).Name}");
        var parameters = ctor.GetParameters();
        if (parameters.Length == 0)
        {
            // This stores a delegate to Create, so each resolution builds a new TImplementation.
            FactoryHolder<TService>.Factory = ParameterlessFactory<TImplementation>.Create;
            return;
        }
        // Unlike in SetModelI, these GetModelT calls sit inside the compiled factory and run on
        // every invocation. Dependencies therefore need factories only by the time the factory is
        // first called, and each resolution gets fresh dependencies.
        var callExpressions = parameters.Select(p =>
        {
            return Expression.Call(GetModelTMethod.MakeGenericMethod(p.ParameterType));
        });
        FactoryHolder<TService>.Factory = Expression.Lambda<Func<TService>>(
            Expression.New(ctor, callExpressions)).Compile();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetModelT(Type serviceType, Type implementationType)
    {
        ArgumentNullException.ThrowIfNull(serviceType);
        ArgumentNullException.ThrowIfNull(implementationType);
        var genericMethod = SetModelTMethod.MakeGenericMethod(serviceType, implementationType);
        genericMethod.Invoke(null, null);
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void DestroyModel<T>() where T : class, new() => ModelHolder<T>.Model = default;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void DestroyModelI<T>() where T : class => InstanceHolder<T>.Instance = null;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void DestroyModelT<T>() where T : class => FactoryHolder<T>.Factory = null;

    private static class InstanceHolder<T> where T : class
    {
        public static T? Instance;
    }

    private static class FactoryHolder<T> where T : class
    {
        public static Func<T>? Factory;
    }

    private static readonly MethodInfo SetModelIMethod =
         new Action(DIExtensions.SetModelI<object, object>).Method.GetGenericMethodDefinition();

    private static readonly MethodInfo SetModelTMethod =
        new Action(DIExtensions.SetModelT<object, object>).Method.GetGenericMethodDefinition();
    
    /// <summary>
    /// Registers a type as its own service; constructor injection still applies.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetModelI<T>() where T : class => SetModelI<T, T>();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetModelI(Type implementationType) => SetModelI(implementationType, implementationType);

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetModelT<T>() where T : class => SetModelT<T, T>();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static void SetModelT(Type implementationType) => SetModelT(implementationType, implementationType);

    /// <summary>
    /// Compiles a new-expression for T's parameterless constructor once per T, so repeated creation
    /// avoids reflection. If T has no such constructor, the static constructor throws and the first
    /// use surfaces a TypeInitializationException.
    /// </summary>
    internal static class ParameterlessFactory<T> where T : class
    {
        private static readonly Func<T> Factory;

        static ParameterlessFactory()
        {
            var ctor = typeof(T).GetConstructor(Type.EmptyTypes)
                       ?? throw new InvalidOperationException($"{typeof(T).Name} must have a parameterless constructor.");
            Factory = Expression.Lambda<Func<T>>(Expression.New(ctor)).Compile();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T Create() => Factory();
    }
}
