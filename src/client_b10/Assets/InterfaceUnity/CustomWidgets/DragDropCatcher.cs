/*
 * Passes a drag-drop on to the first child whose AllowDrop is true, and a cancel to every child.
 * Every child is expected to implement IDragDropElement, since the as-cast gives null otherwise.
 */
namespace Gui
{
	class DragDropCatcherWidget : Widget, IDragDropElement
	{
		public new const string TypeName = "dragDropCatcher";

		public DragDropCatcherWidget()
		{
			if (GetType() == typeof(DragDropCatcherWidget))
				Reset();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		#region IDragDropElement Members

		public bool AllowDrop
		{
			get;
			set;
		}

		public void OnDragDrop(object theData)
		{
			for (var curr = FirstChild; curr != null; curr = curr.Next)
			{
				var elem = curr.Value as IDragDropElement;
				if (elem.AllowDrop)
				{
					elem.OnDragDrop(theData);
					break;
				}
			}
		}

		public void OnDragCancel(object theData)
		{
			for (var curr = FirstChild; curr != null; curr = curr.Next)
			{
				var elem = curr.Value as IDragDropElement;
				elem.OnDragCancel(theData);
			}
		}

		#endregion
	}
}
