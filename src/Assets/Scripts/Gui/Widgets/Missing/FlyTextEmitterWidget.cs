using System.Collections.Generic;
using Common;
using Geom2d;

namespace Gui
{
	/// <summary>
	/// Launches fly texts: PushText queues a text, and every "interval" seconds the next queued text flies off
	/// from the emitter as a copy of its first FlyTextWidget child (the template, kept hidden) or, without one,
	/// of a plain fly text the size of the emitter. A launched text removes itself when its flight ends.
	/// </summary>
	public class FlyTextEmitterWidget : AnchorWidget
	{
		public new const string TypeName = "fly_text_emitter";

		private class Entry
		{
			public string TextId;
			public object[] Args;
		}

		[BindAttribute("interval")]
		protected float mInterval = 0.3f;

		private Queue<Entry> mQueue = new Queue<Entry>();
		protected float mSinceLaunch = float.MaxValue;
		protected FlyTextWidget mTemplate;

		public FlyTextEmitterWidget() : base()
		{
			if (GetType() == typeof(FlyTextEmitterWidget))
			{
				Reset();
			}
		}

		/// Texts pushed and not launched yet.
		public int QueuedCount
		{
			get { return mQueue.Count; }
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			FlyTextEmitterWidget aWidget = theWidget as FlyTextEmitterWidget;
			if (aWidget != null)
			{
				mInterval = aWidget.mInterval;
				mTemplate = null;
			}
			return this;
		}

		public override void Reset()
		{
			base.Reset();
			mInterval = 0.3f;
			mQueue.Clear();
			mSinceLaunch = float.MaxValue;
			mTemplate = null;
			mMouseVisible = false;
		}

		public override Widget Clone()
		{
			return new FlyTextEmitterWidget().Copy(this);
		}

		/// Queues a text (a text id or format, with its arguments) to fly.
		public void PushText(string theTextId, params object[] theArgs)
		{
			mQueue.Enqueue(new Entry { TextId = theTextId, Args = theArgs });
		}

		/// Drops the queued texts and the texts in flight.
		public void Clear()
		{
			mQueue.Clear();
			RemoveChilds(w => w is FlyTextWidget && w != mTemplate, false);
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);

			RemoveChilds(w => w is FlyTextWidget && ((FlyTextWidget)w).IsFinished, false);

			if (mSinceLaunch < float.MaxValue)
			{
				mSinceLaunch += theDelta;
			}
			if (mQueue.Count > 0 && mSinceLaunch >= mInterval)
			{
				Launch(mQueue.Dequeue());
				mSinceLaunch = 0.0f;
			}
		}

		private void Launch(Entry theEntry)
		{
			FlyTextWidget aTemplate = FindTemplate();
			FlyTextWidget aText;
			if (aTemplate != null)
			{
				aText = (FlyTextWidget)new FlyTextWidget().Copy(aTemplate);
			}
			else
			{
				aText = new FlyTextWidget();
				aText.Rect = LocalRect;
			}
			aText.Name = "fly_text";
			aText.AutoRemove = true;
			object[] args = theEntry.Args ?? new object[0];
			object[] list = new object[args.Length + 1];
			list[0] = theEntry.TextId;
			args.CopyTo(list, 1);
			aText.Format(list);
			aText.Start();
			AddChild(aText);
		}

		public override void OnChildAdded(Widget theWidget)
		{
			base.OnChildAdded(theWidget);
			// a fly text of the layout is the template of the launched ones: it is not shown itself
			FlyTextWidget aText = theWidget as FlyTextWidget;
			if (aText != null && !aText.IsPlaying && mTemplate == null)
			{
				FindTemplate();
			}
		}

		protected FlyTextWidget FindTemplate()
		{
			if (mTemplate != null && mTemplate.Parent == this)
			{
				return mTemplate;
			}
			mTemplate = null;
			for (LinkedListNode<Widget> it = mChilds.First; it != null; it = it.Next)
			{
				FlyTextWidget aText = it.Value as FlyTextWidget;
				if (aText != null && !aText.IsPlaying)
				{
					mTemplate = aText;
					mTemplate.Visible = false;
					mTemplate.AutoRemove = false;
					break;
				}
			}
			return mTemplate;
		}
	}
}
