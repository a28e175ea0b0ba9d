/*
 * Records a form together with its Modal and Tool flags. The constructor resets first and then
 * sets all three values; Reset clears them back to null and false.
 */
namespace Gui
{
    public class FormData
    {
        public Form Form { get; private set; }
        public bool Modal { get; private set; }
        public bool Tool { get; private set; }

        public FormData(Form theForm, bool theModal, bool theTool)
        {
            Reset();
            Form = theForm;
            Modal = theModal;
            Tool = theTool;
        }

        public void Reset()
        {
            Form = null;
            Modal = false;
            Tool = false;
        }
    }
}
