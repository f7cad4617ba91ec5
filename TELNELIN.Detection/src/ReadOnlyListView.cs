using System.Collections.ObjectModel;

namespace TELNELIN.Detection;

/// <summary>A read-only view over a list its builder no longer changes.</summary>
internal sealed class ReadOnlyListView<T>(IList<T> items) : ReadOnlyCollection<T>(items);
