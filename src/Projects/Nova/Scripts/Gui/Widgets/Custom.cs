/*
 * Builds a widget from a layout loaded by alias, or by the type name when no alias is set, and
 * then binds the loaded widgets. Reset loads the layout through Manager.Singleton.LoadCustomWidget
 * and then walks the whole tree depth first, itself included. Each widget whose name WantWidget
 * accepts is passed to BindWidget, and every widget also goes to OnBindWidget. Clone passes the
 * alias along so the copy loads the same layout before Copy runs.
 */
using UnityEngine;

namespace Gui
{
    public class CustomWidget : AnchorWidget
	{
		#region TypeName
		public const string TypeName = "custom";
		public override string GetTypeName() { return TypeName; }
		#endregion
		
		public override Widget Copy(Widget theWidget)
		{	
			base.Copy(theWidget);
			CustomWidget aCustomWidget = theWidget as CustomWidget;
			if (aCustomWidget != null)
			{
				mAlias = aCustomWidget.mAlias;
			
			}
			return this;
		}

        public CustomWidget()
        {
            if (this.GetType() == typeof(CustomWidget))
                this.Reset();
        }
        public CustomWidget(string theAlias)
        {
            // The alias is set before Reset so that the constructor loads the layout it names.
            mAlias = theAlias;
            if (this.GetType() == typeof(CustomWidget))
                this.Reset();
        }
        #region Alias
        protected string mAlias = string.Empty;
        public string Alias
        {
            get { return mAlias; }
            protected set { mAlias = value; }
        }
        #endregion

        public override void Reset()
        {
            base.Reset();
            Manager.Singleton.LoadCustomWidget(this, !string.IsNullOrEmpty(mAlias) ? mAlias : GetTypeName());
            this.BindWidgets(this);
        }

		public override Widget Clone() { return (new CustomWidget(mAlias)).Copy(this); }
				
		/// <summary>
		/// Visits theWidget, then each child in list order recursively. OnBindWidget is called for
		/// every visited widget, whether or not its name was wanted.
		/// </summary>
		public void BindWidgets(Widget theWidget)
		{
            if (theWidget != null && WantWidget(theWidget.Name))
                BindWidget(theWidget.Name, theWidget);
            OnBindWidget(theWidget);
            for (System.Collections.Generic.LinkedListNode<Widget> it = theWidget.FirstChild; it != null; it = it.Next)
                BindWidgets(it.Value);
		}
				
		public virtual void OnBindWidget(Widget theChild) { }
	}
}
