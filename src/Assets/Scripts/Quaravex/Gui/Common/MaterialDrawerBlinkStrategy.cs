namespace Gui
{
    /// <summary> Стратегия подсвечивания, работающая с материал-дровером. </summary>
    internal class MaterialDrawerBlinkStrategy : BlinkStrategy
    {
        /// <summary> Ссылка на материал-дровер, использующийся для подсвечивания. </summary>
        public MaterialDrawerWidget materialDrawer;

        /// <summary>
        /// A private constructor: only code inside this class can create instances.
        /// </summary>
        private MaterialDrawerBlinkStrategy() { }

        /// <summary> Запускает материал-дровер. </summary>
        protected override void startImpl()
        {
            // Checking IsPlaying makes repeated starts harmless. A null drawer turns the strategy
            // into a no-op.
            if (materialDrawer != null && !materialDrawer.IsPlaying)
                materialDrawer.StartAnimation(-1);
        }

        /// <summary> Останавливает материал-дровер. </summary>
        protected override void stopImpl()
        {
            // Stops only a playing drawer, so stop without a prior start does nothing.
            if (materialDrawer != null && materialDrawer.IsPlaying)
                materialDrawer.StopAnimation(false);
        }

        /// <summary> Ничего не делает, поскольку все графическое обеспечение уже реализовано в GUI. </summary>
        public override void update(float delta) { }
    }
}
