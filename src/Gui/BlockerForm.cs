#region


#endregion

namespace Gui
{
	public class BlockerForm : Form
	{
	    public const string TypeName = "BlockerForm";

		public BlockerForm()
		{
			// Only reset when the derived type is actually BlockerForm,
			// not one of it's derived types
			if (GetType() == typeof(BlockerForm))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		/// <summary>
		/// Activates the blocker, stretches it over the whole scaled screen rect and forces a
		/// relayout. Returns null if activation does not yield a BlockerForm.
		/// </summary>
		public static BlockerForm Show()
		{
            BlockerForm form = Manager.Singleton.ActivateForm(TypeName) as BlockerForm;
			if (form == null)
				return null;

            form.Rect = Manager.Singleton.ScaledRect;
            form.UpdateState();
            Manager.Singleton.InvalidateLayout();
			return form;
		}

		/// <summary>
		/// Deactivates the blocker by its type name.
		/// </summary>
		internal static void Close()
		{
			Manager.Singleton.DeactivateForm(TypeName);
		}
	}
}
