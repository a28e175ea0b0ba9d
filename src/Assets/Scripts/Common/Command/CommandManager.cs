using System;
using System.Collections.Generic;

namespace Common
{
	/// <summary>
	/// Calls put off to a later frame or by a delay (GuiSystem calls Update every frame). Post gives the node of
	/// the command in the queue, by which RemoveCommand cancels it. A command posted while the queue runs (a
	/// handler that posts itself again) waits for the next Update.
	/// </summary>
	public class CommandManager
	{
		private static CommandManager _singleton;

		protected LinkedList<Command> mCommands = new LinkedList<Command>();
		private bool mExecuting;

		public static CommandManager Singleton
		{
			get
			{
				if (_singleton == null)
				{
					_singleton = new CommandManager();
				}
				return _singleton;
			}
		}

		public LinkedListNode<Command> Post(Command theCommand)
		{
			if (theCommand == null)
			{
				throw new ArgumentNullException("theCommand");
			}
			theCommand.Elapsed = 0f;
			return mCommands.AddLast(theCommand);
		}

		public LinkedListNode<Command> Post(CommandHandler theHandler, object theSender)
		{
			return Post(new Command(theHandler, theSender, null));
		}

		public LinkedListNode<Command> Post(CommandHandler theHandler, object theSender, object theData)
		{
			return Post(new Command(theHandler, theSender, theData));
		}

		public LinkedListNode<Command> Post(CommandHandler theHandler, object theSender, object theData, float theDelay)
		{
			return Post(new Command(theHandler, theSender, theData, theDelay));
		}

		/// Cancels a posted command (a command already run or removed is ignored).
		public void RemoveCommand(LinkedListNode<Command> theNode)
		{
			if (theNode != null && theNode.List == mCommands)
			{
				mCommands.Remove(theNode);
			}
		}

		/// One at a time (the arena's own queue, which Arena.LateUpdate drives): runs the first posted command when
		/// none is running; the work that the command started calls ended() when it is over.
		public void tryExecuteNextCmd()
		{
			if (mExecuting || mCommands.First == null)
			{
				return;
			}
			Command command = mCommands.First.Value;
			mCommands.RemoveFirst();
			mExecuting = true;
			command.Execute();
		}

		public void ended()
		{
			mExecuting = false;
		}

		/// Runs the commands that are due, in the order they were posted; the commands posted by the handlers
		/// wait for the next Update.
		public void Update(float theDelta)
		{
			List<LinkedListNode<Command>> nodes = new List<LinkedListNode<Command>>(mCommands.Count);
			for (LinkedListNode<Command> node = mCommands.First; node != null; node = node.Next)
			{
				nodes.Add(node);
			}
			foreach (LinkedListNode<Command> node in nodes)
			{
				if (node.List != mCommands)
				{
					continue; // removed by a handler that ran before
				}
				Command command = node.Value;
				command.Elapsed += theDelta;
				if (command.IsDue)
				{
					mCommands.Remove(node);
					command.Execute();
				}
			}
		}
	}
}
