/*
 * Passes a license highlight to the adventure panel in a single step. handleTask uses the panel
 * given at construction, or else the current Location's panel, and starts the effect for the
 * impact id. It returns true on every path, so the task never waits.
 */
using System;
using Common;
using Gui;

namespace Logic
{
    /// <summary>
    /// Лицензия (глобальное воздействие) начала действовать или продлена: панель приключения подсвечивает
    /// её значок в полосе героя.
    /// </summary>
    class ShowLicenseTask : AdventureTask
    {
        private readonly uint _impactId;
        private readonly AdventurePanel _form;
        private readonly bool _isProlongation;

        public ShowLicenseTask(uint impactId, AdventurePanel form, bool isProlongation)
        {
            _impactId = impactId;
            _form = form;
            _isProlongation = isProlongation;
        }

        public uint impactId
        {
            get { return _impactId; }
        }

        public bool isProlongation
        {
            get { return _isProlongation; }
        }

        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }

            // The fallback is read when the task runs, not when it is queued. If both panels are
            // null, nothing is highlighted and the task still completes.
            AdventurePanel form = _form;
            if (form == null && Location.instance != null)
            {
                form = Location.instance.form;
            }
            if (form != null)
            {
                form.StartLicenseEffect(_impactId);
            }
            return true;
        }
    }
}
