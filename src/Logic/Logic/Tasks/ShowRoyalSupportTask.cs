/*
 * Shows reinforcements only when there are any. showForm ends the task at once for null or empty
 * data. Otherwise it opens RoyalSupportForm and passes it this task, so the form reads data from
 * it. The ShowFormTask base then waits for the form to deactivate.
 */
using System;
using Gui;
using SharedTypes;

namespace Logic
{
    /// <summary>Показ формы королевского подкрепления (существа, которые получил герой); выполняется, пока форма открыта.</summary>
    class ShowRoyalSupportTask : ShowFormTask
    {
        /// <summary>Существа подкрепления (RoyalSupportForm.run читает их).</summary>
        public readonly ArmyStoreDescriptionList data;

        protected static bool _executing { get; set; }

        public override bool isExecuting
        {
            get { return _executing; }
            set { _executing = value; }
        }

        public ShowRoyalSupportTask(ArmyStoreDescriptionList data)
        {
            this.data = data;
        }

        protected override Form showForm()
        {
            if (data == null || data.armyStore == null || data.armyStore.Count == 0)
            {
                return null;
            }
            // A null form is returned unchanged, which also finishes the task.
            RoyalSupportForm form = RoyalSupportForm.show();
            if (form != null)
            {
                form.run(this);
            }
            return form;
        }
    }
}
