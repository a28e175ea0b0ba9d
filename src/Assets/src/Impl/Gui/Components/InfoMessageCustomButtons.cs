/*
 * Base for custom button panels inside an info message form: subclasses refresh their state
 * through updateGUIState and close the bound form through _closeForm, which does nothing until
 * bindCustom is called.
 */
namespace Gui
{
    public abstract class InfoMessageCustomButtons : CustomWidget
    {
        public abstract void updateGUIState();

        private InfoMessageForm _infoForm;
        
        public void bindCustom(InfoMessageForm parentForm)
        {
            _infoForm = parentForm;
        }
        
        protected void _closeForm()
        {
            if (_infoForm != null)
            {
                _infoForm.customClose();
            }
        }
    }
}
