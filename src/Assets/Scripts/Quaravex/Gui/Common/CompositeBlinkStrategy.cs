/*
 * Forwards a blink strategy's start, stop and update calls to a list of child strategies, in the
 * order they were added, so several highlight effects run as one. The list only grows, through
 * AddComponent.
 */
using System.Collections.Generic;

namespace Gui
{
    /// <summary> Составная стратегия подсвечивания. </summary>
    internal class CompositeBlinkStrategy : BlinkStrategy
    {
        private readonly List<BlinkStrategy> _components = new List<BlinkStrategy>();

        protected override void startImpl()
        {
            _components.ForEach(strategy => strategy.start());
        }

        protected override void stopImpl()
        {
            _components.ForEach(strategy => strategy.stop());
        }

        /// <summary>
        /// Passes delta unchanged to every child, whether or not this composite has been started.
        /// </summary>
        public override void update(float delta)
        {
            _components.ForEach(strategy => strategy.update(delta));
        }

        /// <summary> Добавляет новую стратегию в список. </summary>
        public void AddComponent(BlinkStrategy strategy)
        {
            _components.Add(strategy);
        }
    }
}
