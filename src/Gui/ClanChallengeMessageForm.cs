/*
 * Simple message popup: setMessage formats its arguments into the message text, and a click on any
 * button closes it.
 */
#region


#endregion

namespace Gui
{
	public sealed class ClanChallengeMessageForm : Form
	{
		public const string TypeName = "ClanChallengeMessageForm";

        [BindWidget("globalCloseBtn")] private ButtonWidget _closeBtn;
        [BindWidget("message")] private RichTextWidget _message;

		public ClanChallengeMessageForm()
		{
			Reset();
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		#region public static method

		public static ClanChallengeMessageForm show()
		{
            var clanChallengeMessageForm = Manager.Singleton.ActivateForm(TypeName, true) as ClanChallengeMessageForm;

            return clanChallengeMessageForm;
		}

		#endregion

		public void close()
		{
			Manager.Singleton.DeactivateForm(GetTypeName());
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			switch (theEvent)
			{
				// Every button click closes the form, not only clicks on the close button.
				case ButtonEvent.Click:
                    close();
					break;
			}
		}

		/// <summary>
		/// Arguments are passed straight to the message widget's format, so their order must match
		/// its placeholders.
		/// </summary>
		public void setMessage(params object[] args)
		{
			_message.Format(args);
		}
	}
}
