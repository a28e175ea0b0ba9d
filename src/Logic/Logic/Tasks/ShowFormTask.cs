using System;
using Gui;

namespace Logic
{
    /// <summary>
    /// Основа задач, которые показывают форму на карте приключения и выполняются, пока форма открыта:
    /// наследник показывает форму в showForm(), задача снимается, когда форма закрывается.
    /// </summary>
    abstract class ShowFormTask : AdventureTask
    {
        private Form _form;

        /// <summary>Показывает форму; null - показать нечего, задача выполнена.</summary>
        protected abstract Form showForm();

        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }

            _form = showForm();
            if (_form == null)
            {
                return true;
            }
            _form.Listener += _formListener;
            return false;
        }

        private void _formListener(Form theForm, FormEvent theEvent, object theParam)
        {
            if (theEvent == FormEvent.Deactivate)
            {
                theForm.Listener -= _formListener;
                removeTask();
            }
        }
    }
}
