/*
 * Checks HighLightSet batching: between BeginMultipleSelection and EndMultipleSelection,
 * highlighting items and adding one that is already highlighted raise CollectionChanged only once.
 * SingleItem stays the first highlighted item, and Clear unhighlights the members and empties
 * SingleItem.
 */
using CalvaRex.Drawer.ViewModel;
using Xunit;

namespace Drawer.Tests.ViewModel
{
    public class HighLightSetTests
    {
        [Fact]
        public void AMultipleSelectionIsAnnouncedOnceAndKeepsItsFirstItem()
        {
            var set = new HighLightSet();
            // Each item is bound to the set, so setting its HighLight affects the set's contents.
            var first = new BaseViewModelItem("a", set);
            var second = new BaseViewModelItem("b", set);
            int announced = 0;
            set.CollectionChanged += (s, e) => announced++;

            set.BeginMultipleSelection();
            first.HighLight = true;
            second.HighLight = true;
            // Adding the already highlighted item again still leaves a single announcement.
            set.Add(second);
            set.EndMultipleSelection();

            Assert.Equal(1, announced);
            Assert.Same(first, set.SingleItem);
            set.Clear();
            // Clearing the set also turns off HighLight on its former members.
            Assert.False(second.HighLight);
            Assert.Null(set.SingleItem);
        }
    }
}
