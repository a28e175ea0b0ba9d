namespace Common
{
	/// <summary>
	/// A call put off until later: CommandManager calls Handler(Sender, Data) once Delay seconds have passed
	/// (a delay of 0: at the next frame).
	/// </summary>
	public class Command
	{
		public Command(CommandHandler theHandler, object theSender, object theData)
			: this(theHandler, theSender, theData, 0f)
		{
		}

		public Command(CommandHandler theHandler, object theSender, object theData, float theDelay)
		{
			Handler = theHandler;
			Sender = theSender;
			Data = theData;
			Delay = theDelay;
		}

		public CommandHandler Handler { get; private set; }

		public object Sender { get; private set; }

		public object Data { get; private set; }

		/// Seconds to wait from the post.
		public float Delay { get; private set; }

		/// Seconds waited so far.
		public float Elapsed { get; set; }

		public bool IsDue
		{
			get { return Elapsed >= Delay; }
		}

		public void Execute()
		{
			if (Handler != null)
			{
				Handler(Sender, Data);
			}
		}
	}
}
