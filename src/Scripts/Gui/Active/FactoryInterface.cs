using Geom2d;

using Log4Unity.Logging;

namespace Gui
{
	public interface IFactory
	{
		Widget 	CreateWidget(string theTypeName, string theAlias);
		Form 	CreateForm(string theTypeName, string theAlias);
	}
}
