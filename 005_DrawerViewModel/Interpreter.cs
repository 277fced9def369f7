using System;
using System.Collections.ObjectModel;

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
        /// The lines the console shows: each line typed, and the interpreter's answers.
        /// </summary>
        public ObservableCollection<string> Messages { get; } = new ObservableCollection<string>();

        /// <summary>
        /// Runs a line typed in the console. An empty line ends the running command; no command
        /// is known by name yet, so any other line is answered as unknown.
        /// </summary>
        public void Execute(string line)
        {
            line = line.Trim();
            Messages.Add("> " + line);
            if (line.Length == 0)
                CancelOperation();
            else
                Messages.Add("Unknown command: " + line);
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
