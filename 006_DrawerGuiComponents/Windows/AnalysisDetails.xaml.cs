using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CalvaRex.Drawer.Model;
using CalvaRex.Drawer.ViewModel;

namespace CalvaRex.Drawer.GuiComponents
{
    /// <summary>
    /// The results the project's annotation holds for the project and for each element: one row
    /// per result, or per combination for results kept by combination name; or the dynamic modes.
    /// </summary>
    public partial class AnalysisDetails
    {
        public AnalysisDetails()
        {
            InitializeComponent();
        }

        public static void ShowInWindow(DrawerViewModel viewModel)
        {
            var project = viewModel.ModelProject;
            Show(viewModel, "Analysis details", project.Annotation == null ? null : new object[] { project }.Concat(project.Elements).SelectMany(e => project.Annotation.GetValues(e)
                .SelectMany(v => v.Value is IDictionary d ? d.Keys.Cast<object>().Select(k => Row(e, v.Key + " / " + k, d[k])) : new[] { Row(e, v.Key, v.Value) })));
        }

        /// <summary>
        /// The modes of the last analysis: their direction, period and share of the mass.
        /// </summary>
        public static void ShowModes(DrawerViewModel viewModel) => Show(viewModel, "Dynamic modes", viewModel.Analysis.DynamicModes.Value.SelectMany(m => new[]
            { Row(m.Name, "Direction", m.Name.Substring(0, 1)), Row(m.Name, "Period (s)", m.Period), Row(m.Name, "Share of the mass", m.MassRatio) }));

        private static void Show(DrawerViewModel viewModel, string title, IEnumerable<object> rows)
        {
            var details = new AnalysisDetails();
            details.list.ItemsSource = rows?.ToList();
            DialogWindow.Create(details, viewModel, title).ShowDialog();
        }

        private static object Row(object element, string path, object value) =>
            new { Element = element as string ?? (element as BaseElement)?.Name ?? "Project", Path = path, Value = Text(value, 0) };

        /// <summary>
        /// Numbers to four digits, elements by name, lists item by item and other objects by their
        /// properties, three levels deep.
        /// </summary>
        private static string Text(object value, int depth)
        {
            switch (value)
            {
                case null:
                    return "";
                case double number:
                    return number.ToString("G4", CultureInfo.CurrentCulture);
                case BaseElement element:
                    return element.Name;
                case IEnumerable items when !(value is string):
                    return string.Join("; ", items.Cast<object>().Select(i => Text(i, depth + 1)));
            }
            var properties = value.GetType().GetProperties().Where(p => p.GetIndexParameters().Length == 0).ToList();
            return value is IConvertible || depth > 2 || properties.Count == 0 ? value.ToString()
                : string.Join(", ", properties.Select(p => p.Name + " = " + Text(p.GetValue(value), depth + 1)));
        }
    }
}
