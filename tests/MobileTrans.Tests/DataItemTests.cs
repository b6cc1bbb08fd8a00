/*
 * Tests the change tracking of DataItem and DataItemList on a minimal record with one name. Items
 * added through Add count as Added, while items set up with ListAdd and AcceptChanges count as
 * loaded and Unchanged. Each test then edits, removes, deletes, accepts or rejects, and checks
 * item states, the list's contents, its change lists and the committed event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZALRELIN.Device;

namespace MobileTrans.Tests
{
    // The change tracking that every content list rests on: DataItem<T> and DataItemList<T,TI>.
    public class DataItemTests
    {
        /// <summary>
        /// Clone copies the fields, so the original record kept on edit is a separate object from
        /// the one being changed.
        /// </summary>
        public class Rec : ICloneable
        {
            public string Name;
            public object Clone() { return MemberwiseClone(); }
        }

        public class Item : DataItem<Rec>
        {
            /// <summary>
            /// The change is wrapped in BeginEdit and EndEdit; the tests rely on this to get
            /// Modified and an OriginalRecord that still holds the old name.
            /// </summary>
            public string Name { get { return Record.Name; } set { BeginEdit(); Record.Name = value; EndEdit(); } }
            /// <summary>
            /// ListAdd followed by AcceptChanges leaves an Unchanged item, as if it had been read
            /// from the phone, unlike Add, which leaves it Added.
            /// </summary>
            public static Item Loaded(DataItemList<Item, Item> list, string name)
            {
                var item = new Item();
                item.Record.Name = name;
                list.ListAdd(item);
                item.AcceptChanges();
                return item;
            }
        }

        [Fact]
        public void AddedItemIsCommittedAndReportedOnce()
        {
            var list = new DataItemList<Item, Item>();
            var committed = new List<DataItemState>();
            list.ItemCommited += (s, e) => committed.Add(e.ItemState);
            var item = new Item();
            Assert.Equal(DataItemState.Detached, item.ItemState);
            list.Add(item);
            Assert.Equal(DataItemState.Added, item.ItemState);
            Assert.True(list.Modified);
            Assert.Single(list.GetChanges());
            list.AcceptChanges();
            Assert.Equal(DataItemState.Unchanged, item.ItemState);
            Assert.False(list.Modified);
            Assert.Equal(DataItemState.Added, Assert.Single(committed));
        }

        [Fact]
        public void ChangeIsModifiedAndRejectRestoresTheOriginal()
        {
            var list = new DataItemList<Item, Item>();
            var item = Item.Loaded(list, "Ann");
            item.Name = "Bob";
            Assert.Equal(DataItemState.Modified, item.ItemState);
            Assert.Equal("Ann", item.OriginalRecord.Name);
            list.RejectChanges();
            Assert.Equal(DataItemState.Unchanged, item.ItemState);
            Assert.Equal("Ann", item.Name);
        }

        [Fact]
        public void RemoveMarksLoadedItemsDeletedAndDropsNewOnes()
        {
            var list = new DataItemList<Item, Item>();
            var loaded = Item.Loaded(list, "Ann");
            var added = new Item();
            list.Add(added);
            list.Clear();
            // Clear drops the item that was only added, but keeps the loaded one as Deleted until
            // the changes are accepted.
            Assert.Equal(1, list.Count);
            Assert.Equal(DataItemState.Deleted, loaded.ItemState);
            Assert.Equal(new[] { loaded }, list.GetChanges(DataItemState.Deleted));
            list.AcceptChanges();
            Assert.Equal(0, list.Count);
        }

        [Fact]
        public void RejectedAddLeavesTheListAndDeleteIsUndone()
        {
            var list = new DataItemList<Item, Item>();
            var loaded = Item.Loaded(list, "Ann");
            list.Add(new Item());
            list.Remove(loaded);
            list.RejectChanges();
            // Rejecting takes the added item out again and brings the removed one back.
            Assert.Equal(new[] { loaded }, list.ToArray());
            Assert.Equal(DataItemState.Unchanged, loaded.ItemState);
            Assert.Equal("Ann", loaded.Name);
        }

        [Fact]
        public void DeleteKeepsTheOriginalAndDropsANewItem()
        {
            var list = new DataItemList<Item, Item>();
            var item = Item.Loaded(list, "Ann");
            item.Name = "Bob";
            item.Delete();
            Assert.Equal(DataItemState.Deleted, item.ItemState);
            list.RejectChanges();
            Assert.Equal("Ann", item.Name);
            var added = new Item();
            list.Add(added);
            added.Delete();
            Assert.Equal(new[] { item }, list.ToArray());
            // An item added and then deleted leaves no change behind, and only the loaded item
            // stays in the list.
            Assert.Empty(list.GetChanges());
        }

        [Fact]
        public void SubChangesFollowTheMainRecordState()
        {
            var list = new DataItemList<Item, Item>();
            Item.Loaded(list, "Ann");
            var changed = Item.Loaded(list, "Bob");
            changed.Name = "Rob";
            // Both loaded items, the Unchanged one and the Modified one, are returned for Added,
            // while Modified returns only the changed one.
            Assert.Equal(2, list.GetSubChanges(DataItemState.Added).Length);
            Assert.Equal(new[] { changed }, list.GetSubChanges(DataItemState.Modified));
            Assert.Empty(list.GetSubChanges(DataItemState.Unchanged));
        }

        [Fact]
        public void SetModifiedAndSetAddedNeedAnUnchangedItem()
        {
            var list = new DataItemList<Item, Item>();
            var item = Item.Loaded(list, "Ann");
            item.SetModified();
            Assert.Equal(DataItemState.Modified, item.ItemState);
            // SetModified works on an Unchanged item, but calling SetAdded on the now Modified
            // item throws a plain Exception.
            Assert.Throws<Exception>(() => item.SetAdded());
        }
    }
}
