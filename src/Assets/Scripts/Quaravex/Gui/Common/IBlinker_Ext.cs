namespace Gui
{
    /** \addtogroup Gui
    *  @{
    */
    
    /// <summary> Методы-расширения для IBlinker, позволяют работать с подсвечиванием. </summary>
    public static class BlinkerExtensions
    {
        /// <summary> Запускает подсвечивание. </summary>
        public static void startBlink(this IBlinker blinker)
        {
            if (blinker.blinkStrategy == null)
                blinker.blinkStrategy = blinker.makeDefaultBlinkStrategy();
            blinker.blinkStrategy.start();
        }

        /// <summary> Останавливает подсвечивание. </summary>
        public static void stopBlink(this IBlinker blinker)
        {
            if (blinker.blinkStrategy == null) return;
            blinker.blinkStrategy.stop();
        }
    }
    
    /** @}*/
}
