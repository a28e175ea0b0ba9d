/*
 * Creates widgets and forms from a type name and an alias.
 */
using Geom2d;


namespace Gui
{
	public interface IFactory
	{
		Widget 	CreateWidget(string theTypeName, string theAlias);
		Form 	CreateForm(string theTypeName, string theAlias);
	}
}
