using System;
using Gui;

namespace Logic
{
    /// <summary>Показ окна особого предложения (сервер просит показать рекламу покупки); выполняется, пока окно открыто.</summary>
    class ShowSpecialOfferTask : ShowFormTask
    {
        protected static bool _executing { get; set; }

        public override bool isExecuting
        {
            get { return _executing; }
            set { _executing = value; }
        }

        public override bool canHandle()
        {
            return base.canHandle() && !GameCore.getSession().isInterfaceLocked;
        }

        protected override Form showForm()
        {
            return SpecialOfferForm.Show();
        }
    }
}
