/*
 * Popup that shows the details of a text event taken from the actor widget that opened it. show
 * activates the form, stores the source widget and then runs _init, which reads that widget, so
 * the order matters. _init hides the form until the plank image loads, and OnUpdate refreshes the
 * remaining-time text every frame. Each click first sends a statistics event when a social network
 * API is present. The close button then closes the form, while the action button runs the event's
 * action callback before closing.
 */
using Common.Logger;
using Logic;
using Geom2d;
using SharedTypes;
using Loot;
using System.Text;
using Gui.Customs;

namespace Gui
{
	public class TextEventForm : Form
	{
		private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(TextEventForm));		

		public const string TypeName = "TextEventForm";
		
		public TextEventForm()
		{
			if (GetType() == typeof(TextEventForm))
				Reset();
		}
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		
		
		public override void OnButtonEvent( ButtonWidget theButton, ButtonEvent theEvent, object theParam )
		{
			base.OnButtonEvent( theButton, theEvent, theParam );

			if( theEvent != ButtonEvent.Click )
				return;
			
			SocialNetworkApi api = GameCore.getSocialNetworkApi();
			LogicSession session = GameCore.getSession();
			// Stays null unless the event is a royal shop with at least one collection; in that
			// case it holds the template id list sent as the last statistics argument.
			StringBuilder sb = null;

			{
				TextEventInfoSimple eInfo = _srcWidget.EventData.textEventInfoSimple;
				if (eInfo != null
					&& eInfo.buttonType == TextEventButtonType.RoyalShop
					&& eInfo.collectionsInfo != null
					&& eInfo.collectionsInfo.collections != null
					&& eInfo.collectionsInfo.collections.Count > 0)
				{
					sb = new StringBuilder();
					sb.Append("{{\"goods\":[");

					int count = eInfo.collectionsInfo.collections.Count;
					for (int i = 0; i < count; ++i)
					{
						CraftEventCollections.Collection c = eInfo.collectionsInfo.collections[i];
						// Each template id is quoted and followed by a comma except the last one,
						// so ids 7 and 9 give "7","9".
						sb.AppendFormat("\"{0}\"{1}", c.templateId, (i + 1 == count) ? string.Empty : ",");
					}
					sb.Append("]}}");
				}
				if (api != null && eInfo != null)
				{
					// Sends "Leave" for the close button and "Enter" for any other clicked button,
					// before the form closes.
					api.SendCustomEventStatisticsJS(
						(theButton == _mCloseBtn) ? "Leave" : "Enter",
						"Textevent",
						eInfo.buttonType.ToString(),
						null,
						null,
						session.playerData.description.level.ToString(),
						((sb == null) ? string.Empty : sb.ToString())
						);
				}
			}

			if (theButton == _mCloseBtn)
				close();
			if (theButton == _mActionBtn)
			{
				// The action callback is optional; the form closes either way.
				if (_srcWidget.EventData.formButtonAction != null)
					_srcWidget.EventData.formButtonAction();
				
				close();
			}
		}

		public void close()
		{
			Manager.Singleton.DeactivateForm(GetTypeName());
		}

		public static TextEventForm show(TextEventActorWidget widget)
		{
			// If the manager does not produce a TextEventForm, the result is null and nothing is
			// initialised.
			TextEventForm form = Manager.Singleton.ActivateForm(TypeName, true) as TextEventForm;
			if (form != null)
			{
				form._srcWidget = widget;
				form._init();
			}
			return form;
		}
		
		[BindWidget("plank")]
		protected ImageWidget _mPlank;
		
		[BindWidget("globalCloseBtn")]
		protected ButtonWidget _mCloseBtn;
		
		[BindWidget("actionBtn")]
		protected ButtonWidget _mActionBtn;
		
		[BindWidget("timeLeft")]
		protected RichTextWidget _mTimeLeft;
		
		[BindWidget("timer")]
		protected Widget _mTimer;
		
		protected TextEventActorWidget _srcWidget;
		
		protected void _init()
		{
			// The form stays hidden until the image callback below runs; both success and failure
			// make it visible again.
			this.Visible = false;
			TextEventActorWidget.TextEventActorData.imageLoader.load(_srcWidget.EventData.formPlankId, delegate(Graphics.Image image) {
				if (image == null)
				{
					_log.Error("Error on load image - {0}", _srcWidget.EventData.formPlankId);
					// On a failed load the plank is cleared and given a fixed 300 by 300 size, so
					// the form still appears.
					_mPlank.ImageId = string.Empty;
					_mPlank.Size = new Size(300, 300);
					Visible = true;
				}
				else
				{
					_mPlank.Image = image;
					// The plank takes the loaded image's own size.
					_mPlank.Size = _mPlank.Image.Rect.Size;
						Visible = true;
				}
			});
			
			_mTimeLeft.Format(_srcWidget.EventData.timeLeft);
			_mTimer.Visible = _srcWidget.EventData.showTimer;
			_mActionBtn.Format(_srcWidget.EventData.formButtonText);
		}

		protected void _updateText()
		{
			_mTimeLeft.Format(_srcWidget.EventData.timeLeft);
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			_updateText();
		}
	}
}
