using System;

namespace CalvaRex.Drawer.ViewModel.CommandLine
{
    /// <summary>
    /// Runs the commands typed in the console; CommandChanged is raised whenever the running
    /// command changes.
    /// </summary>
    public class Interpreter
    {
        private Command command;

        public Command Command
        {
            get { return command; }
            set
            {
                if (command == value)
                    return;
                command = value;
                CommandChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Ends the running command, if any.
        /// </summary>
        public void CancelOperation()
        {
            Command = Command.None;
        }

        public event EventHandler CommandChanged;
    }
}
