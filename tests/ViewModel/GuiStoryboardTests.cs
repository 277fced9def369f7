/*
 * Tests the GuiStoryboard undo/redo history and the Property wrapper. The board starts from a
 * State with N 0 and copies states through the given delegate, and the tests show that the history
 * keeps copies: changing a passed object or CurrentState afterwards does not alter the recorded
 * steps. Property tests cover validation and forced change notification.
 */
using System.Linq;
using CalvaRex.Common.Gui;
using CalvaRex.Drawer.ViewModel;
using Xunit;

namespace Drawer.Tests.ViewModel
{
    public class GuiStoryboardTests
    {
        private class State
        {
            public int N;
        }

        /// <summary>
        /// The copy delegate builds a new State with the same N.
        /// </summary>
        private static GuiStoryboard<State> Board() => new GuiStoryboard<State>(new State(), s => new State { N = s.N });

        [Fact]
        public void UndoAndRedoWalkTheHistoryInOrderOnCopies()
        {
            var board = Board();
            var state = new State { N = 1 };
            board.AddAction("one", state);
            state.N = 2;
            board.AddAction("two", state);
            // Changed after recording; the first undo still returns 1, so the board holds its own
            // copy.
            state.N = 99;

            Assert.Equal(1, board.Undo().N);
            Assert.Equal(0, board.Undo().N);
            Assert.False(board.CanUndo());
            // Editing CurrentState directly is not recorded; redo still returns the stored 1.
            board.CurrentState.N = 50;
            Assert.Equal(1, board.Redo().N);
            Assert.Equal(2, board.Redo().N);
            Assert.False(board.CanRedo());
        }

        [Fact]
        public void ANewActionAfterUndoDropsTheRedoBranch()
        {
            var board = Board();
            board.AddAction("one", new State { N = 1 });
            board.AddAction("two", new State { N = 2 });
            board.Undo();
            // Adding after an undo discards "two" from the redo list.
            board.AddAction("three", new State { N = 3 });

            Assert.False(board.CanRedo());
            // The undo list runs newest first.
            Assert.Equal(new[] { "three", "one" }, board.UndoActions.Select(a => a.Name));
            Assert.Equal(1, board.Undo().N);
        }

        [Fact]
        public void ExecutingAnActionUndoesOrRedoesUpToIt()
        {
            var board = Board();
            board.AddAction("one", new State { N = 1 });
            board.AddAction("two", new State { N = 2 });

            // The last undo entry is the oldest, "one", so executing it undoes everything back to
            // N 0; the last redo entry is then "two", redoing up to 2.
            board.UndoActions.Last().Execute.Execute(null);
            Assert.Equal(0, board.CurrentState.N);
            board.RedoActions.Last().Execute.Execute(null);
            Assert.Equal(2, board.CurrentState.N);
        }
    }

    public class PropertyTests
    {
        [Fact]
        public void ValidationFeedsHasError()
        {
            // Validate returns an error text or null; the initial null value already fails, so
            // HasError starts true.
            var property = new Property<string>("Name") { Validate = v => v != null && v.Length > 2 ? null : "too short" };
            Assert.True(property.HasError);
            property.Value = "abc";
            Assert.False(property.HasError);
        }

        [Fact]
        public void ProgramSetAskedForChangedRunsItOnAnEqualValue()
        {
            // Choosing the point of view already current must move the camera again.
            var runs = 0;
            var property = new Property<int>("View", 1) { Changed = _ => runs++ };
            // ProgramSet with true runs Changed although 1 equals the current value; the plain set
            // to the same 1 does not, so runs ends at 1.
            property.ProgramSet(1, true);
            property.Value = 1;
            Assert.Equal(1, runs);
        }
    }
}
