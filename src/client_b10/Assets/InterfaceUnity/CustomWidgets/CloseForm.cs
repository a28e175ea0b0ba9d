/*
 * Declares a bare widget reporting type name "close"; Reset runs only for this exact type.
 */
namespace Gui
{
	public class CloseWidget : CustomWidget
	{
		public new const string TypeName = "close";

		public CloseWidget()
		{
			if (GetType() == typeof(CloseWidget))
				Reset();
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}
	}
}
