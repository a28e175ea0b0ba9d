/*
 * Shows an OK-only mail notice titled with the mail info key and the given text parameters.
 * Besides the inherited checks, it waits while the scene is in battle mode, while the tutorial is
 * started or while its final part is enabled.
 */
using System;
using ZENRAVIA.Server.Location.CastleManager;
using Logic;

using Common;
using UnityEngine;

using Object = UnityEngine.Object;
using Gui;

namespace Logic
{
	class MailNotifierTask : InfoMessageTask
	{
		public MailNotifierTask(params object[] infoTextParams)
			: base(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess)
		{
			setTitle("MT_Info");
			setText(infoTextParams);
		}

		public override bool canHandle()
		{
            if (!base.canHandle())
            {
                return false;
            }

			SceneMode mode = GameCore.getSession().sceneMode;
			if (mode == SceneMode.Battle)
				return false;

			if (Gui.TutorialManager.Singleton.Enabled(Gui.TutorialPart.FinalPart) ||
			    Gui.TutorialManager.Singleton.Started)
			{
				return false;
			}

			return true;
		}
	}
}
