/*
 * Panel registered as inventory_panel that accepts touch-scroll deltas through ITouchScrollWidget
 * and does nothing with them.
 */
using Gui.Interfaces;
using Geom2d;

namespace Gui
{
    public class InventoryPanelWidget : PanelWidget, ITouchScrollWidget
    {
        public const string TypeName = "inventory_panel";

        public InventoryPanelWidget()
        {
            if (GetType() == typeof(InventoryPanelWidget)) Reset();
        }

        void ITouchScrollWidget.OnTouchScroll(Vector thePosDelta)
        {
        }
    }
}
