using System.Runtime.CompilerServices;

namespace ElleVia.DSA
{
    /// <summary>
    /// A high-performance spatial partitioning grid implementation optimized for real-time game entity management
    /// and fast spatial queries in 2D environments. Uses a flat 1D array for memory locality and maintains zero allocations
    /// during hot paths.
    /// </summary>
    /// <typeparam name="T">The type of game entities being managed in the grid.</typeparam>
    /// <remarks>
    /// This implementation avoids LINQ and delegate allocations in performance-critical paths.
    /// All spatial queries are optimized to use squared distances to avoid expensive square root calculations.
    /// Memory usage and query performance are heavily optimized for high entity counts and frequent updates.
    /// </remarks>
    public sealed class SpatialGrid<T>
    {
        #region Data

        /// <summary>
        /// Represents a node in the spatial partitioning grid, containing an entity and its linked list pointer
        /// </summary>
        private struct Entry
        {
            /// <summary>
            /// Next is the index of the following entry in the same cell, and -1 ends the list.
            /// </summary>
            public T Item;
            public float X, Y;
            public int Next;
        }

        private readonly float _invCellSize;
        private readonly int _cols;
        private readonly int _rows;
        private readonly float _minX;
        private readonly float _minY;
        private readonly float _maxX;
        private readonly float _maxY;

        /// <summary>
        /// One list head per cell, with cell (row, col) at row * _cols + col. -1 marks an empty
        /// cell.
        /// </summary>
        private readonly int[] heads;
        private Entry[] nodes;
        private int count;

        public int Count => count;

        #endregion

        /// <summary>
        /// Initializes a new instance of the SpatialGrid class with the specified parameters.
        /// Pre-allocates all required memory to avoid runtime allocations.
        /// </summary>
        /// <param name="minX">The minimum X coordinate of the grid bounds.</param>
        /// <param name="minY">The minimum Y coordinate of the grid bounds.</param>
        /// <param name="width">The total width of the grid area.</param>
        /// <param name="height">The total height of the grid area.</param>
        /// <param name="cellSize">The size of each grid cell in world units.</param>
        /// <param name="initialCapacity">Initial capacity of the node storage array.</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when cellSize is less than or equal to zero.</exception>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public SpatialGrid(float minX, float minY, float width, float height, float cellSize, int initialCapacity = 2048)
        {
            if (cellSize <= 0f)
                throw new ArgumentOutOfRangeException(nameof(cellSize), "Cell size must be greater than zero.");

            // Queries multiply by the inverse instead of dividing on every lookup.
            _invCellSize = 1f / cellSize;
            _minX = minX;
            _minY = minY;
            _maxX = minX + width;
            _maxY = minY + height;

            // Rounding up makes a partial cell at the edge count, so width 100 with cell size 30
            // gives 4 columns.
            _cols = (int)MathF.Ceiling(width * _invCellSize);
            _rows = (int)MathF.Ceiling(height * _invCellSize);

            heads = new int[_cols * _rows];
            Array.Fill(heads, -1);

            // A capacity of 0 is accepted because Insert grows the storage to at least 4.
            nodes = new Entry[initialCapacity];
            count = 0;
        }

        /// <summary>
        /// Inserts an entity into the spatial grid at the specified coordinates.
        /// Uses O(1) insertion by adding to the head of the cell's linked list.
        /// Automatically expands node storage if needed.
        /// </summary>
        /// <param name="item">The entity to insert into the grid.</param>
        /// <param name="x">The X coordinate for entity placement.</param>
        /// <param name="y">The Y coordinate for entity placement.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Insert(T item, float x, float y)
        {
            // Storage doubles when full, with a minimum of 4 for a zero capacity.
            if (count == nodes.Length)
                Array.Resize(ref nodes, Math.Max(count * 2, 4));

            // Positions outside the bounds are filed in the nearest edge cell but keep their true
            // coordinates for the distance checks.
            int cellIdx = GetCellIndex(x, y);

            ref var node = ref nodes[count];
            node.Item = item;
            node.X = x;
            node.Y = y;
            // New entries are pushed onto the front of the cell list, so each list runs newest
            // first. Entries leave only through Clear, and inserting the same item twice stores it
            // twice.
            node.Next = heads[cellIdx];

            // The entry index is the insertion order.
            heads[cellIdx] = count++;
        }

        /// <summary>
        /// Finds the nearest entity to the specified position within a given radius.
        /// Optimized for performance using squared distances and minimal branching.
        /// </summary>
        /// <param name="x">The X coordinate of the search center.</param>
        /// <param name="y">The Y coordinate of the search center.</param>
        /// <param name="radius">The search radius in world units.</param>
        /// <returns>
        /// A tuple containing:
        /// - found: True if an entity was found within the radius
        /// - item: The nearest entity found (default(T) if none found)
        /// - distance: The actual distance to the nearest entity (float.MaxValue if none found)
        /// </returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public (bool found, T item, float distance) FindNearest(float x, float y, float radius)
        {
            // This is the block of cells covering the circle's bounding box. Clamping keeps it
            // inside the grid and still includes the edge cells that hold clamped outside
            // positions.
            int minCol = Math.Clamp((int)((x - radius - _minX) * _invCellSize), 0, _cols - 1);
            int maxCol = Math.Clamp((int)((x + radius - _minX) * _invCellSize), 0, _cols - 1);
            int minRow = Math.Clamp((int)((y - radius - _minY) * _invCellSize), 0, _rows - 1);
            int maxRow = Math.Clamp((int)((y + radius - _minY) * _invCellSize), 0, _rows - 1);

            // Starting at radius squared admits only entities within the radius, and one exactly
            // on the radius counts.
            float bestSq = radius * radius;
            bool found = false;
            T best = default;

            for (int row = minRow; row <= maxRow; row++)
            {
                int rowOffset = row * _cols;
                for (int col = minCol; col <= maxCol; col++)
                {
                    int nodeIdx = heads[rowOffset + col];

                    while (nodeIdx != -1)
                    {
                        ref var node = ref nodes[nodeIdx];

                        float dx = node.X - x;
                        float dy = node.Y - y;
                        float distSq = dx * dx + dy * dy;

                        // With <=, an equally distant entity visited later replaces the earlier
                        // one.
                        if (distSq <= bestSq)
                        {
                            bestSq = distSq;
                            best = node.Item;
                            found = true;
                        }

                        nodeIdx = node.Next;
                    }
                }
            }

            // The square root is taken once, only for the winner.
            return (found, best, found ? MathF.Sqrt(bestSq) : float.MaxValue);
        }

        /// <summary>
        /// Finds all entities within a specified radius of a position and adds them to the provided list.
        /// Uses squared distance calculations for optimal performance.
        /// </summary>
        /// <param name="x">The X coordinate of the search center.</param>
        /// <param name="y">The Y coordinate of the search center.</param>
        /// <param name="radius">The search radius in world units.</param>
        /// <param name="results">The list to populate with found entities.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void QueryRadius(float x, float y, float radius, List<T> results)
        {
            int minCol = Math.Clamp((int)((x - radius - _minX) * _invCellSize), 0, _cols - 1);
            int maxCol = Math.Clamp((int)((x + radius - _minX) * _invCellSize), 0, _cols - 1);
            int minRow = Math.Clamp((int)((y - radius - _minY) * _invCellSize), 0, _rows - 1);
            int maxRow = Math.Clamp((int)((y + radius - _minY) * _invCellSize), 0, _rows - 1);

            float radiusSq = radius * radius;

            for (int row = minRow; row <= maxRow; row++)
            {
                int rowOffset = row * _cols;
                for (int col = minCol; col <= maxCol; col++)
                {
                    int nodeIdx = heads[rowOffset + col];

                    while (nodeIdx != -1)
                    {
                        ref var node = ref nodes[nodeIdx];

                        float dx = node.X - x;
                        float dy = node.Y - y;

                        if (dx * dx + dy * dy <= radiusSq)
                            results.Add(node.Item!);

                        nodeIdx = node.Next;
                    }
                }
            }
        }

        /// <summary>
        /// Clears all entities from the grid while preserving allocated memory.
        /// Resets all cell linked lists and node storage.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Clear()
        {
            // The list heads must reset along with count, or they would point at stale entries.
            Array.Fill(heads, -1);
            // Drops item references so they can be collected, while the node array keeps its size
            // for reuse.
            Array.Clear(nodes, 0, count);
            count = 0;
        }

        /// <summary>
        /// Calculates the cell index for the given world coordinates.
        /// Ensures coordinates are within grid bounds using clamping.
        /// </summary>
        /// <param name="x">The X coordinate to convert.</param>
        /// <param name="y">The Y coordinate to convert.</param>
        /// <returns>The calculated cell index in the flat array.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private int GetCellIndex(float x, float y)
        {
            // The int cast truncates toward zero, so offsets just below the minimum also map to
            // cell 0, and farther ones are clamped below.
            int col = (int)((x - _minX) * _invCellSize);
            int row = (int)((y - _minY) * _invCellSize);

            if (col < 0) col = 0;
            else if (col >= _cols) col = _cols - 1;

            if (row < 0) row = 0;
            else if (row >= _rows) row = _rows - 1;

            return row * _cols + col;
        }
    }
}
