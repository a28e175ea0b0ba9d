/*
 * Recomputes the full-image frame from mValue before each base state update, so the fill image
 * changes frame as the value crosses thresholds.
 */
namespace Gui
{
    /// <summary>
    /// Хамелеон-прогресс - меняет цвет при определенных значениях
    /// Пример: зелёный при значении > 0.8, желтый при > 0.3, красный в остальных случаях
    /// </summary>
    public class ChameleonProgressWidget : Gui.ProgressWidget
    {
        public const string TypeName = "chameleon_progress";

        public ChameleonProgressWidget()
        {
            if (GetType() == typeof(ChameleonProgressWidget))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void Reset()
        {
            base.Reset();
            // These defaults stand only until OnUpdateState replaces the full frame from the
            // value.
            mImageEmptyFrame = 0;
            mImageFullFrame = 1;
        }

        public override Widget Clone()
        {
            return new ChameleonProgressWidget().Copy(this);
        }

        public override void OnUpdateState()
        {
            mImageFullFrame = GetImageFullFrame(mValue);
            base.OnUpdateState();
        }

        protected uint GetImageFullFrame(float theValue)
        {
            // Without a valid image, frame 1 is used whatever the value.
            if (mImage == null || !mImage.IsValid)
            {
                return 1;
            }

            // The comparisons are strict: 0.8 exactly gives frame 2, 0.5 gives 2, and 0.3 or less
            // gives 3.
            if (theValue > 0.8f)
            {
                return 1;
            }
            if (theValue > 0.3)
            {
                return 2;
            }
            return 3;
        }
    }
}
