using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CalvaRex.Common.Gui;

namespace CalvaRex.Drawer.ViewModel
{
    /// <summary>
    /// Undo/redo history of whole states. Each state is stored as a copy and handed out as a
    /// copy, so later edits of a state in use never change the history. A new action after an
    /// undo drops the actions that could have been redone.
    /// </summary>
    public class GuiStoryboard<T>
    {
        private readonly List<Action> actions = new List<Action>();
        private readonly Func<T, T> copy;
        private int position;

        public GuiStoryboard(T initial, Func<T, T> copy)
        {
            this.copy = copy;
            actions.Add(new Action(this, null, copy(initial)));
        }

        public T CurrentState => copy(actions[position].State);

        /// <summary>
        /// Actions that Undo would revert, newest first.
        /// </summary>
        public IEnumerable<Action> UndoActions => actions.Take(position + 1).Skip(1).Reverse();

        /// <summary>
        /// Actions that Redo would repeat, next first.
        /// </summary>
        public IEnumerable<Action> RedoActions => actions.Skip(position + 1);

        public void AddAction(string name, T state)
        {
            actions.RemoveRange(position + 1, actions.Count - position - 1);
            actions.Add(new Action(this, name, copy(state)));
            position = actions.Count - 1;
            ActionAdded?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler ActionAdded;

        public bool CanUndo() => position > 0;

        public bool CanRedo() => position < actions.Count - 1;

        public T Undo()
        {
            if (CanUndo())
                position--;
            return CurrentState;
        }

        public T Redo()
        {
            if (CanRedo())
                position++;
            return CurrentState;
        }

        /// <summary>
        /// A recorded state. Execute moves the storyboard to the state before this action when it
        /// is undoable, or to this action's state when it is redoable.
        /// </summary>
        public class Action
        {
            internal Action(GuiStoryboard<T> owner, string name, T state)
            {
                Name = name;
                State = state;
                Execute = new RelayCommand(_ =>
                {
                    var index = owner.actions.IndexOf(this);
                    if (index >= 0)
                        owner.position = index <= owner.position ? index - 1 : index;
                }, _ => owner.actions.IndexOf(this) > 0);
            }

            public string Name { get; }

            internal T State { get; }

            public ICommand Execute { get; }
        }
    }
}
