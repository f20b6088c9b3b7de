using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using MemoryProfilerUi;
using Xunit;

namespace GaltaVan.Tests.UI
{
    // The preferences page binds through SingleItemBindingList; it also takes an array of items.
    public class SingleItemBindingListTests
    {
        public sealed class Row : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public string Name { get; set; }
            public void Raise() { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Name")); }
        }

        [Fact]
        public void AnArrayListsItsElementsAndAnEditIsReportedAtItsRow()
        {
            Row[] rows = { new Row(), new Row() };
            var list = new SingleItemBindingList(rows);
            // Count is read through the ICollection interface.
            Assert.Equal(2, ((ICollection)list).Count);
            Assert.NotNull(list.GetItemProperties(null)["Name"]);

            int changedIndex = -1;
            ((IBindingList)list).ListChanged += (s, e) => changedIndex = e.NewIndex;
            // An element's PropertyChanged is reported as a list change at that element's index,
            // here 1.
            rows[1].Raise();
            Assert.Equal(1, changedIndex);
        }

        [Fact]
        public void BindingListImpl_ListsTheElementsOfAnArray()
        {
            IBindingList list = new GaltaVan.Profiler.Gui.BindingListImpl(new[] { new Row(), new Row { Name = "b" } });
            Assert.Equal(2, list.Count);
            Assert.Equal("b", ((Row)list[1]).Name);
            Assert.NotNull(((ITypedList)list).GetItemProperties(null)["Name"]);
        }

        [Fact]
        public void ReadOnlyBindingList_AShrinkReportsEachDeletedRowWhileItStillExists()
        {
            var list = new ProfilerUi.ReadOnlyBindingList(typeof(Row));
            list.NotifyListChanges(new[] { new Row(), new Row(), new Row(), new Row() }, new int[0]);
            // This tracks the rows the bound view still has. Each delete's index must lie below
            // the current count, and shrinking 4 to 2 gives two deletes.
            int rows = 4;
            ((IBindingList)list).ListChanged += (s, e) =>
            {
                if (e.ListChangedType == ListChangedType.ItemDeleted)
                {
                    Assert.InRange(e.NewIndex, 0, rows - 1);
                    rows--;
                }
            };
            list.NotifyListChanges(new[] { new Row(), new Row() }, new int[0]);
            Assert.Equal(2, rows);
        }

        [Fact]
        public void ReadOnlyBindingList_SortingKeepsTheItemsPastTheCountHidden()
        {
            Row a = new Row { Name = "a" }, b = new Row { Name = "b" }, hidden = new Row { Name = "0" };
            var list = new ProfilerUi.ReadOnlyBindingList(typeof(Row));
            // Only the first 2 items are in the list; the third lies past the count.
            list.SetListWithCount(new[] { b, a, hidden }, 2);
            // Ordinally "0" sorts before "a", so the hidden item would come first if sorting
            // reached past the count.
            list.SortList(Comparer<Row>.Create((x, y) => string.CompareOrdinal(x.Name, y.Name)));
            Assert.Same(a, ((IList)list)[0]);
            Assert.Same(b, ((IList)list)[1]);
        }
    }
}
