using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// The content of a definition dialog. Its DataContext is the Definition of the selected
    /// elements: once it is set, Load gives each part a copy to edit (its draft), which OK applies.
    /// </summary>
    public class DefinitionContent : UserControl
    {
        public DefinitionContent()
        {
            DataContextChanged += (s, e) =>
            {
                if (DataContext is Definition)
                    Load();
            };
        }

        protected Definition Definition => (Definition)DataContext;

        protected virtual void Load()
        {
        }

        /// <summary>
        /// A copy of the first value of type T the selected elements hold, else of otherwise.
        /// </summary>
        protected T Draft<T>(Func<BaseElement, object> value, T otherwise) where T : class =>
            ModelCopy.Copy((T)Definition.SelectedElements.Select(value).FirstOrDefault(v => v?.GetType() == typeof(T)) ?? otherwise);

        /// <summary>
        /// The first catalogue template of exactly type T.
        /// </summary>
        protected static T Template<T>(IEnumerable<object> templates) => (T)templates.First(t => t.GetType() == typeof(T));

        /// <summary>
        /// Selects the tab whose draft has the type of the first value the selected elements
        /// hold, else the first tab. The drafts are the tabs' DataContexts.
        /// </summary>
        protected void SelectTab(TabControl tabs, Func<BaseElement, object> value)
        {
            var current = Definition.SelectedElements.Select(value).FirstOrDefault(v => v != null);
            tabs.SelectedItem = tabs.Items.Cast<TabItem>().FirstOrDefault(t => t.DataContext.GetType() == current?.GetType()) ?? tabs.Items[0];
        }

        /// <summary>
        /// Applies the edit to the selected elements as one action and closes the dialog.
        /// </summary>
        protected void Apply(string actionName, Action<BaseElement> edit)
        {
            Definition.Apply(actionName, edit);
            Window.GetWindow(this)?.Close();
        }

        protected void OnOk(object sender, RoutedEventArgs e) => Apply();

        protected virtual void Apply()
        {
        }
    }

    /// <summary>
    /// A draft of a plain value, for binding.
    /// </summary>
    public class Box<T>
    {
        public T Value { get; set; }
    }
}
