using System.Runtime.CompilerServices;

namespace ElleVia.DSA
{
    /// <summary>
    /// Provides high-performance random sampling from a collection with minimal allocations.
    /// Uses Fisher-Yates shuffle on an index array for efficient subset selection.
    /// </summary>
    /// <typeparam name="T">Type of items being sampled</typeparam>
    public sealed class SubsetSampler<T>
    {
        /// <summary>
        /// Backing array containing all items to sample from
        /// </summary>
        private readonly T[] _items;
        /// <summary>
        /// Array of shuffled indices used for sampling
        /// </summary>
        private readonly int[] _indices;
        /// <summary>
        /// Reusable result buffer preallocated to maximum possible sample size
        /// </summary>
        private readonly T[] _result;
        /// <summary>
        /// Random number generator used for sampling
        /// </summary>
        private readonly Random _random;

        /// <summary>
        /// Tracks how many items were returned in the last sampling call
        /// </summary>
        public int LastSampledCount { get; private set; }

        /// <summary>
        /// Gets the total number of items available for sampling
        /// </summary>
        public int TotalItems => _items.Length;

        /// <summary>
        /// Initializes a new instance of the SubsetSampler class
        /// </summary>
        /// <param name="items">The collection to sample from (cannot be empty)</param>
        /// <param name="random">Optional random number generator (defaults to Random.Shared)</param>
        /// <exception cref="ArgumentException">Thrown when input collection is empty</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public SubsetSampler(IReadOnlyList<T> items, Random? random = null)
        {
            int n = items.Count;
            if (n == 0)
                throw new ArgumentException("Items collection cannot be empty.", nameof(items));

            _random = random ?? Random.Shared;
            // Items are copied, so later changes to the source list do not affect sampling.
            _items = new T[n];
            _indices = new int[n];
            // The result buffer is sized to the whole set, the largest sample Take can return.
            _result = new T[n];

            for (int i = 0; i < n; i++)
            {
                _items[i] = items[i];
                _indices[i] = i;
            }

            LastSampledCount = 0;
        }

        /// <summary>
        /// Retrieves a random subset of items without allocations
        /// </summary>
        /// <param name="count">Desired number of items to sample (will be clamped to available items)</param>
        /// <returns>
        /// A ReadOnlySpan containing the sampled items. Valid until the next call to Take().
        /// If count is 0, returns an empty span.
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ReadOnlySpan<T> Take(int count)
        {
            int total = _items.Length;
            // A negative count becomes 0, and a count above the total becomes the total.
            int sampleSize = Math.Clamp(count, 0, total);

            if (sampleSize == 0)
            {
                LastSampledCount = 0;
                return ReadOnlySpan<T>.Empty;
            }

            // Partial Fisher-Yates shuffle
            for (int i = 0; i < sampleSize; i++)
            {
                // The upper bound is exclusive, so each draw comes from slots not yet picked in
                // this call. The permutation carries over between calls, and each draw still picks
                // uniformly from the remaining slots.
                int randomIndex = _random.Next(i, total);
                int temp = _indices[randomIndex];
                _indices[randomIndex] = _indices[i];
                _indices[i] = temp;
                // The sampled item is written straight from the index that was just chosen.
                _result[i] = _items[temp];
            }

            LastSampledCount = sampleSize;

            // The span views the shared buffer, so the next Take overwrites its contents.
            return new ReadOnlySpan<T>(_result, 0, sampleSize);
        }
    }
}
