/*
 * Creates widgets and forms by name through a chain of sub-factories, asking each in turn until
 * one returns a result. The name is first looked up as an alias in DescriptionManager. If a
 * description exists, its type name is passed on together with the original alias. When no factory
 * succeeds, the error is logged and a plain Widget or Form is returned, so the result is never
 * null.
 */
using System.Collections.Generic;
using Common;
using Common.Logger;

namespace Gui
{
    public class Factory
    {
        public static readonly Factory Singleton = new Factory();

        private static Logger _Log = Logger.get(typeof(Factory));

        /// <summary>
        /// These built-in factories are asked first, in this order. AddFactory appends, so an added
        /// factory only sees names these three decline.
        /// </summary>
        protected List<IFactory> _factories = new List<IFactory> { BaseFactory.Singleton, UserWidgetFactory.Singleton, UserFormFactory.Singleton };

        private Factory() { }

        public void AddFactory(IFactory theFactory)
        {
            _factories.Add(theFactory);
        }

        public Widget CreateWidget(string typeName)
        {
            var alias = typeName;
            var desc = DescriptionManager.Singleton.GetWidgetDescription(alias);
            if (desc != null) typeName = desc.TypeName;
            Widget res = null;
            // The loop stops at the first non-null result, so later factories are not called.
            for (int i = 0; i < _factories.Count && res == null; ++i)
                res = _factories[i].CreateWidget(typeName, alias);

            if (res == null)
            {
                _Log.Error("Failed to create widget \"{0}\".", typeName);
                res = new Widget();
            }
            return res;
        }

        public Form CreateForm(string typeName)
        {
            var alias = typeName;
            var desc = DescriptionManager.Singleton.GetFormDescription(typeName);
            if (desc != null) typeName = desc.TypeName;
            Form res = null;
            for (int i = 0; i < _factories.Count && res == null; ++i)
                res = _factories[i].CreateForm(typeName, alias);

            if (res == null)
            {
                _Log.Error("Failed to create form \"{0}\".", typeName);
                res = new Form();
            }
            return res;
        }
    }
}
