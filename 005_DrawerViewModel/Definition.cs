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
            foreach (var element in SelectedElements.ToList())
                edit(element);
            owner.Storyboard.AddAction(actionName, owner.ModelProject);
            owner.UpdateAspect();
        }
    }
}
