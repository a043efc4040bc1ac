/*
 * Checks four samplers, each seeded with a fixed Random so that runs repeat. Count tallies 8000
 * draws, and AssertThreeToOne checks the split expected from weights 3, 1 and 0.
 */
using ElleVia.DSA;

namespace ElleVia.Tests;

public class RandomTests
{
    private const int Draws = 8000;

    private static Dictionary<string, int> Count(Func<string> next)
    {
        var counts = new Dictionary<string, int> { ["a"] = 0, ["b"] = 0, ["c"] = 0 };
        for (var i = 0; i < Draws; i++) counts[next()]++;
        return counts;
    }

    // Weights a=3, b=1, c=0: a about three times as often as b, c never.
    private static void AssertThreeToOne(Dictionary<string, int> counts)
    {
        Assert.Equal(0, counts["c"]);
        // a should take 3/4 of the draws, which is 6000; the band from 5760 to 6240 allows for
        // sampling spread.
        Assert.InRange(counts["a"], Draws * 0.72, Draws * 0.78);
    }

    [Fact]
    public void AliasTable_draws_by_weight()
    {
        var table = new AliasTable<string>([("a", 3.0), ("b", 1.0), ("c", 0.0)], new Random(1));
        AssertThreeToOne(Count(table.Next));
        // A table whose only weight is zero is rejected when it is built.
        Assert.Throws<ArgumentException>(() => new AliasTable<string>([("a", 0.0)]));
    }

    [Fact]
    public void FenwickRandom_draws_by_weight_and_follows_weight_changes()
    {
        var random = new FenwickRandom<string>(["a", "b", "c"], [3, 1, 5], new Random(2));
        // Zeroing c's weight of 5 leaves 3 and 1, the same split the other samplers get.
        random.SetWeight(2, 0);
        AssertThreeToOne(Count(random.Next));

        random.SetWeight(0, 0);
        random.SetWeight(1, 0);
        // With every weight at zero, there is nothing to draw.
        Assert.Throws<InvalidOperationException>(() => random.Next());
    }

    [Fact]
    public void WeightedRandom_draws_by_weight_and_skips_non_positive_weights()
    {
        var random = new WeightedRandom<string>(new Random(3)).Add(3, "a").Add(1, "b").Add(0, "c");
        // The item with weight zero is not added, so only two items count.
        Assert.Equal(2, random.Count);
        AssertThreeToOne(Count(random.Next));

        random.Clear();
        Assert.Throws<InvalidOperationException>(() => random.Next());
    }

    [Fact]
    public void SubsetSampler_takes_distinct_items_up_to_all()
    {
        var sampler = new SubsetSampler<int>([1, 2, 3, 4, 5], new Random(4));

        var three = sampler.Take(3).ToArray();
        Assert.Equal(3, three.Distinct().Count());
        Assert.All(three, n => Assert.InRange(n, 1, 5));

        // Asking for ten of five items yields all five, each once.
        Assert.Equal([1, 2, 3, 4, 5], sampler.Take(10).ToArray().Order());
        Assert.True(sampler.Take(0).IsEmpty);
    }
}
