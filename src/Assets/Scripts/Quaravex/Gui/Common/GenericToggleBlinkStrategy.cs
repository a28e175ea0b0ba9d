/*
 * Toggle blink strategy whose highlight and unhighlight steps are delegates assigned from outside.
 * A null delegate makes that step do nothing, while the base class still flips its highlighted
 * state.
 */
using System;

namespace Gui
{
    /// <summary> Стратегия подсвечивания, работающая с помощью делегатов. </summary>
    internal class GenericToggleBlinkStrategy : ToggleBlinkStrategy
    {
        public Action highlightAction;
        public Action nohighlightAction;

        protected override void highlightImpl()
        {
            if (highlightAction != null) highlightAction();
        }

        protected override void nohighlightImpl()
        {
            if (nohighlightAction != null) nohighlightAction();
        }
    }
}
