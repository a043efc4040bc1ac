using System.Runtime.CompilerServices;

namespace ElleVia.DSA
{
    /// <summary>
    /// Represents a weighted collection for random selection based on cumulative distribution.
    /// </summary>
    /// <typeparam name="E">The type of elements stored in the collection.</typeparam>
    public class WeightedRandom<E>
    {
        /// <summary>
        /// Each entry is the running weight total through the matching item, so weights 2, 3 and 5
        /// are stored as 2, 5 and 10.
        /// </summary>
        private readonly List<double> cumulativeWeights = new();
        private readonly List<E> items = new();
        private readonly Random rand;
        private double totalWeight = 0;

        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public int Count { get { return this.items.Count; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="WeightedRandom{E}"/> class with a shared random generator.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public WeightedRandom() : this(Random.Shared)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WeightedRandom{E}"/> class with a specific random generator.
        /// </summary>
        /// <param name="random">The specific instance of the <see cref="System.Random"/> random number generator to be used.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public WeightedRandom(Random random)
        {
            rand = random;
        }

        #region Add/Next/Clear

        /// <summary>
        /// Adds an item to the collection with an associated weight.
        /// </summary>
        /// <param name="weight">The weight of the item, which determines its probability of being selected.</param>
        /// <param name="result">The item to be added to the collection.</param>
        /// <returns>The updated instance of the <see cref="WeightedRandom{E}"/> collection.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public WeightedRandom<E> Add(double weight, E result)
        {
            // Weights of zero or less are ignored, which keeps the running totals strictly
            // increasing for the binary search.
            if (weight <= 0d) return this;

            this.totalWeight += weight;
            cumulativeWeights.Add(totalWeight);
            items.Add(result);
            return this;
        }

        /// <summary>
        /// Retrieves the next random item from the collection, based on the cumulative weight distribution.
        /// </summary>
        /// <returns>A randomly selected item from the collection, weighted according to its assigned probability.</returns>
        /// <exception cref="InvalidOperationException">Thrown when the collection is empty.</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public E Next()
        {
            if (items.Count == 0)
                throw new InvalidOperationException("RandomCollection is empty.");

            // The draw falls in [0, total), scaled from NextDouble.
            double draw = rand.NextDouble() * this.totalWeight;
            int index = cumulativeWeights.BinarySearch(draw);

            // A miss gives the complement of the first larger total, and that item is picked. An
            // exact hit lies on a boundary and belongs to the next item. With totals 2, 5 and 10,
            // a draw of 4.2 picks the second item and 5.0 picks the third.
            index = index < 0 ? ~index : index + 1;

            // Handle edge cases where the index might be out of bounds
            return items[Math.Min(index, items.Count - 1)];
        }

        /// <summary>
        /// Clears all items and resets the collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Clear()
        {
            this.items.Clear();
            this.cumulativeWeights.Clear();
            this.totalWeight = 0;
        }

        #endregion
    }
}
