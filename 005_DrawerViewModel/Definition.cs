using System;
using System.Collections.Generic;
using System.Linq;
using CalvaRex.Drawer.Model;

namespace CalvaRex.Drawer.ViewModel
{
    /// <summary>
    /// What the definition dialogs (sections, loads, connections) edit: the selected elements of
    /// the project. Each change is recorded on the storyboard, so it can be undone.
    /// </summary>
    public class Definition
    {
        private readonly DrawerViewModel owner;

        public Definition(DrawerViewModel owner)
        {
            this.owner = owner;
        }

        public IEnumerable<BaseElement> SelectedElements =>
            owner.HighLight.Select(i => i.Model).OfType<BaseElement>().Where(owner.ModelProject.Elements.Contains);

        /// <summary>
        /// Applies the edit to every selected element and records the result as one action.
        /// </summary>
        public void Apply(string actionName, Action<BaseElement> edit)
        {
            SelectedElements.ToList().ForEach(edit);
            Record(actionName);
        }

        /// <summary>
        /// Applies the edit to every element of the project; the action is recorded only when the
        /// project changed.
        /// </summary>
        public void ApplyToAll(string actionName, Action<BaseElement> edit)
        {
            var before = owner.GetHashCode();
            owner.ModelProject.Elements.ForEach(edit);
            if (owner.GetHashCode() != before)
                Record(actionName);
        }

        private void Record(string actionName)
        {
            owner.Storyboard.AddAction(actionName, owner.ModelProject);
            owner.UpdateAspect();
        }
    }
}
