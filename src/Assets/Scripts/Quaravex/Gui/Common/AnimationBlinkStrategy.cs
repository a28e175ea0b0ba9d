namespace Gui
{
    /// <summary>
    /// Стратегия подсвечивания анимацией: виджет анимации (обычно "blink") показывается и проигрывается по кругу,
    /// пока подсвечивание запущено, и скрывается после остановки. Кадры ведёт сам AnimationWidget.
    /// </summary>
    internal class AnimationBlinkStrategy : BlinkStrategy
    {
        /// <summary> Виджет анимации, которым подсвечивается владелец (может отсутствовать в разметке). </summary>
        public readonly AnimationWidget animation;

        public AnimationBlinkStrategy(AnimationWidget animation)
        {
            this.animation = animation;
        }

        protected override void startImpl()
        {
            if (animation == null)
            {
                return;
            }
            animation.Visible = true;
            animation.Loop = true;
            animation.Start();
        }

        protected override void stopImpl()
        {
            if (animation == null)
            {
                return;
            }
            animation.Stop();
            animation.Visible = false;
        }

        /// <summary> Ничего не делает: кадры анимации меняет сам виджет в своём OnUpdate. </summary>
        public override void update(float delta) { }
    }
}
