/*
 * Keeps a flat array of the points of a project's elements, without duplicates, for views that
 * bind to it, and raises a Reset collection change whenever Refresh rebuilds it. Refresh must be
 * called after the elements change, since nothing here watches the project.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Media.Media3D;
using CalvaRex.Common.Gui;
using CalvaRex.Drawer.Model;

namespace CalvaRex.Drawer.ViewModel
{
    /// <summary>
    /// The points of the model's elements, and the level (m) suggested for new input.
    /// </summary>
    public class ProjectPoints : INotifyCollectionChanged
    {
        private readonly Project project;

        public ProjectPoints(Project project)
        {
            this.project = project;
            // Refresh runs first because SuggestedZ reads Points; SuggestedZ is the lowest Z, or 0
            // for a project with no points, and Refresh never updates it.
            Refresh();
            SuggestedZ = new Property<double>(nameof(SuggestedZ), Points.Select(p => p.Z).DefaultIfEmpty().Min());
        }

        public Property<double> SuggestedZ { get; }

        public IEnumerable<Point3D> Points { get; private set; }

        /// <summary>
        /// Reads the points again after the elements changed.
        /// </summary>
        public void Refresh()
        {
            // Distinct removes only points that are equal in all three coordinates.
            Points = project.Elements.SelectMany(GetPoints).Distinct().ToArray();
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private static IEnumerable<Point3D> GetPoints(BaseElement element)
        {
            switch (element)
            {
                case Wall w: return new[] { w.Point1, w.Point2, w.Point3, w.Point4 };
                case Pillar p: return new[] { p.Point1, p.Point2 };
                case Beam b: return new[] { b.Point1, b.Point2 };
                case FloorLinearLoad l: return new[] { l.Point1, l.Point2 };
                case Floor f: return f.Points;
                case Foundation f: return f.Points;
                case LoadArea a: return a.Points;
                // Other element kinds add no points, and walls' ExtendedTopPoints are not
                // included.
                default: return Enumerable.Empty<Point3D>();
            }
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
    }
}
