/*
 * DIExtensions holds three kinds of registration: singletons (SetModelI), per-call factories
 * (SetModelT) and services attached to one object (Inject). Getting an unregistered or destroyed
 * entry throws InvalidOperationException.
 */
using ElleVia.Extensions;

namespace ElleVia.Tests;

public class DIExtensionsTests
{
    public interface IGreeter { string Greet(); }
    public class Name { public string Value = "ann"; }
    public class Greeter(Name name) : IGreeter { public string Greet() => "hi " + name.Value; }
    public class Counter { public static int Made; public Counter() => Made++; }

    [Fact]
    public void Singletons_resolve_their_constructor_dependencies()
    {
        DIExtensions.SetModelI<Name>();
        // Greeter's constructor parameter Name is filled from the Name singleton, giving "hi ann".
        DIExtensions.SetModelI<IGreeter, Greeter>();

        Assert.Equal("hi ann", DIExtensions.GetModelI<IGreeter>().Greet());
        // The generic and Type overloads return the same instance.
        Assert.Same(DIExtensions.GetModelI<IGreeter>(), DIExtensions.GetModelI<IGreeter>(typeof(IGreeter)));

        DIExtensions.DestroyModelI<IGreeter>();
        Assert.Throws<InvalidOperationException>(() => DIExtensions.GetModelI<IGreeter>());
    }

    [Fact]
    public void Factories_build_a_new_instance_per_call()
    {
        DIExtensions.SetModelT(typeof(Counter));
        // The count is taken after registering, so only the two Get calls below add to it.
        var before = Counter.Made;

        var first = DIExtensions.GetModelT<Counter>();
        var second = DIExtensions.GetModelT<Counter>(typeof(Counter));

        Assert.NotSame(first, second);
        Assert.Equal(before + 2, Counter.Made);
        DIExtensions.DestroyModelT<Counter>();
        Assert.Throws<InvalidOperationException>(() => DIExtensions.GetModelT<Counter>());
    }

    [Fact]
    public void Services_injected_into_an_instance_are_found_by_their_type()
    {
        var owner = new object();
        owner.Inject<IGreeter>(new Greeter(new Name { Value = "bo" }));

        Assert.Equal("hi bo", owner.GetService<IGreeter>().Greet());
        // Services are attached per instance, so another object has none.
        Assert.Throws<InvalidOperationException>(() => new object().GetService<IGreeter>());
    }
}
