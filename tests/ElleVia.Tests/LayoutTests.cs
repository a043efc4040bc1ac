/*
 * Checks records that keep their fields in one byte buffer, where a variable-length field can grow
 * or shrink and a child record can live inside a field of its parent. Each class sets _totalFields
 * in its constructor and maps its properties to field indexes. The tests write through one
 * instance, then attach a second instance to the same buffer and read the values back from the
 * bytes.
 */
using System.Text;
using ElleVia.Extensions;
using ElleVia.Model;
using ElleVia.Pool;

namespace ElleVia.Tests;

public class LayoutTests
{
    internal class Item : LayoutModel<Item>
    {
        public Item() => _totalFields = 2;
        public int Count { get => GetField<int>(0); set => SetField(0, value); }
        public string Name { get => Encoding.UTF8.GetString(GetFieldSpan(1)); set => SetFieldSpan(1, Encoding.UTF8.GetBytes(value)); }
    }

    internal class Bag : LayoutModel<Bag>
    {
        private Item? item;
        public Bag() => _totalFields = 3;
        public int Id { get => GetField<int>(0); set => SetField(0, value); }
        /// <summary>
        /// GetChildLayout binds the cached child to field 1, so writes through Item land inside the
        /// bag's own field, as ItemSize shows below.
        /// </summary>
        public Item Item { get { GetChildLayout(1, ref item); return item!; } }
        public int ItemSize => GetFieldSpan(1).Length;
        public string Owner { get => Encoding.UTF8.GetString(GetFieldSpan(2)); set => SetFieldSpan(2, Encoding.UTF8.GetBytes(value)); }
    }

    internal class Chest : LayoutModel<Chest>
    {
        private Bag? bag;
        public Chest() => _totalFields = 2;
        public Bag Bag { get { GetChildLayout(0, ref bag); return bag!; } }
        public int BagSize => GetFieldSpan(0).Length;
        public string Tail { get => Encoding.UTF8.GetString(GetFieldSpan(1)); set => SetFieldSpan(1, Encoding.UTF8.GetBytes(value)); }
    }

    [Fact]
    public void Record_fields_grow_shrink_and_reload_from_the_buffer()
    {
        DIExtensions.SetModelT<Item>();
        using var item = ObjectPool.Rent<Item>();
        item.Attach();
        // A long name followed by a short one makes the field shrink; Count, written in between,
        // must survive it.
        item.Name = "a long name";
        item.Count = 7;
        item.Name = "ok";

        using var copy = ObjectPool.Rent<Item>();
        copy.Attach(item.Buffer!);
        Assert.Equal(7, copy.Count);
        Assert.Equal("ok", copy.Name);
    }

    [Fact]
    public void Nested_record_lives_inside_its_parent_field()
    {
        DIExtensions.SetModelT<Item>();
        DIExtensions.SetModelT<Bag>();
        DIExtensions.SetModelT<Chest>();
        // Two levels: the item sits in the bag, the bag in the chest, ahead of the chest's tail.
        using var chest = ObjectPool.Rent<Chest>();
        chest.Attach();
        chest.Tail = "end";
        var bag = chest.Bag;
        bag.Id = 1;
        bag.Owner = "zoe";

        bag.Item.Name = "sword";
        bag.Item.Count = 3;

        Assert.Equal(1, bag.Id);
        Assert.Equal("zoe", bag.Owner);
        Assert.Equal("sword", bag.Item.Name);
        Assert.Equal(3, bag.Item.Count);
        // The field holds the whole nested record: header, 2 offsets, 2 lengths, 4 + 5 bytes.
        Assert.Equal(12 + 16 + 4 + 5, bag.ItemSize);
        // Owner grows from three bytes to four. With ItemSize at 37, the chest's bag field comes
        // to 12 + 24 + 4 + 37 + 4 = 81 bytes, where 24 is three offsets and three lengths for the
        // bag's three fields.
        bag.Owner = "zed!";
        Assert.Equal("sword", bag.Item.Name);
        // The item's growth reaches the chest too: its field holds the whole bag, and its tail moved.
        Assert.Equal(12 + 24 + 4 + bag.ItemSize + 4, chest.BagSize);
        Assert.Equal("end", chest.Tail);

        using var copy = ObjectPool.Rent<Chest>();
        // A fresh instance has no cached children, so every level is read again from the chest's
        // bytes alone.
        copy.Attach(chest.Buffer!);
        Assert.Equal("zed!", copy.Bag.Owner);
        Assert.Equal("sword", copy.Bag.Item.Name);
        Assert.Equal("end", copy.Tail);
    }
}
