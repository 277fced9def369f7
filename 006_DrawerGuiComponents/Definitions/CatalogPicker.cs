using System;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Data;
using CalvaRex.Drawer.ViewModel.Catalog;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// Lists the items of a catalogue and sets the one picked as the property Path of its
    /// DataContext. It shows the current value by its DisplayMemberPath, also when that value is
    /// a copy and so not one of the items.
    /// </summary>
    public class CatalogPicker : ComboBox
    {
        public CatalogPicker()
        {
            IsEditable = true;
            IsReadOnly = true;
        }

        public string Path { get; set; }

        /// <summary>
        /// The catalogue view model type whose Items are listed.
        /// </summary>
        public Type Catalog { get; set; }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            ItemsSource = ((CatalogViewModel)Activator.CreateInstance(Catalog)).Items;
            SetBinding(TextProperty, new Binding(Path + "." + DisplayMemberPath) { Mode = BindingMode.OneWay });
        }

        /// <summary>
        /// Set through the property descriptor, so the bindings on the property see the change.
        /// </summary>
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            if (SelectedItem != null && DataContext != null)
                TypeDescriptor.GetProperties(DataContext)[Path]?.SetValue(DataContext, SelectedItem);
        }
    }
}
