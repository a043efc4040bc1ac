using System.Collections.Generic;

/// <summary>
/// All item templates the server has sent, by template id.
/// </summary>
public class ItemTemplates
{
    private static readonly Dictionary<int, ItemTemplate> templates = new Dictionary<int, ItemTemplate>();

    /// <summary>
    /// Returns null for an id no template has been sent for.
    /// </summary>
    public static ItemTemplate get(short id)
    {
        lock (templates)
        {
            templates.TryGetValue(id, out ItemTemplate template);
            return template;
        }
    }

    /// <summary>
    /// Templates are sent from id 0, so every id at or above count is one the server no longer has.
    /// </summary>
    public static void RemoveObsoleteIds(int count)
    {
        lock (templates)
        {
            List<int> obsolete = new List<int>();
            foreach (int id in templates.Keys)
                if (id >= count)
                    obsolete.Add(id);
            foreach (int id in obsolete)
                templates.Remove(id);
        }
    }

    /// <summary>
    /// Adds the template, or replaces the one with the same id.
    /// </summary>
    public static void UpsertAtomic(ItemTemplate itemTemplate)
    {
        lock (templates)
            templates[itemTemplate.id] = itemTemplate;
    }
}
