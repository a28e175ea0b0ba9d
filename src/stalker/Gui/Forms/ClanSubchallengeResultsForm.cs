/*
 * Shows a clan subchallenge leaderboard: ranked players with their win counts, then the other clan
 * members without a place, then empty filler rows down to the panel's height. show first makes
 * sure every listed hero name is in the static namesCache, fetching names behind a waiting form
 * when any is missing, and only then activates the form and calls fill. A share button replaces OK
 * when sharing is supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Gui;
using Logic;
using Common;
using Common.Logger;
using Object = UnityEngine.Object;

namespace Gui
{
	public sealed class ClanSubchallengeResultsForm : Form
	{
		#region Fields
		/// <summary>
		/// Hero id to name, shared by all instances and never cleared here; filled by
		/// ensureAllNamesAreKnown, while fill skips ids still missing.
		/// </summary>
		public static Dictionary<ulong, string> namesCache = new Dictionary<ulong, string>();
		#endregion

		public const string TypeName = "ClanSubchallengeResultsForm";
		public override string GetTypeName() { return TypeName; }

		#region Lifespan
		public ClanSubchallengeResultsForm()
		{
			Reset();
		}

		private static readonly Logger _log = Logger.get(typeof(ClanSubchallengeResultsForm));

		[BindWidget("panel")] private readonly PanelWidget _panel;
		[BindWidget("ok")] private readonly ButtonExWidget _btnOk;
		[BindWidget("globalCloseBtn")] private readonly ButtonWidget _btnClose;
		[BindWidget("BR_share")] private ButtonExWidget _shareButton;

		public override void OnActivate()
		{
			base.OnActivate();

			SocialNetworkApi socialNetwork = GameCore.getSocialNetworkApi();
			if (socialNetwork != null)
			{
				_shareButton.Format(new object[] { socialNetwork.GetIcon() });
			}
		}

		private static void ensureAllNamesAreKnown(IEnumerable<SharedTypes.ClanDescription.ChallengeProgress.Subchallenge.Wins> playersWins, Action callback)
		{
			// A null list, or one whose hero ids are all cached, calls back at once. Otherwise all
			// clan hero names are requested; on failure the cache stays as it was but the callback
			// still runs.
			if (playersWins == null || playersWins.All(win => namesCache.ContainsKey(win.heroId)))
			{
				if (callback != null)
				{
					callback();
				}
				return;
			}

			WaitingForm.Activate(TextManager.Singleton.ParseAndFormat("CCRF_Waiting"));
			GameCore.getSession().serverLocation.getClanHeroNames((result, status) =>
			{
				if (status == 0 && result != null && result.list != null)
				{
					foreach (SharedTypes.ClanHeroNames.Name name in result.list)
						namesCache[name.heroId] = name.heroName;
				}

				WaitingForm.Deactivate();

				if (callback != null)
				{
					callback();
				}
			});
		}

		public static void show(List<SharedTypes.ClanDescription.ChallengeProgress.Subchallenge.Wins> playersWins)
		{
			ensureAllNamesAreKnown(playersWins, () =>
			{
				ClanSubchallengeResultsForm form = (ClanSubchallengeResultsForm)Manager.Singleton.ActivateForm(TypeName);
				form.fill(playersWins);
			});
		}

		public void close()
		{
			Manager.Singleton.DeactivateForm(GetTypeName());
		}
		#endregion

		#region Utilities
		public void fill(List<SharedTypes.ClanDescription.ChallengeProgress.Subchallenge.Wins> playerWins)
		{
			_panel.RemoveAllChilds();

			// Holds the ids already drawn, so its count is the next row index and ranked players
			// are not listed again as members.
			var placed = new HashSet<ulong>();

			if (playerWins != null)
			{
				foreach (var win in playerWins)
				{
					if (!namesCache.ContainsKey(win.heroId))
						continue;

					var widget = _panel.AddChild(new ClanSubchallengeResultsItemWidget());
					// Skipped entries take no place. Example: the second row drawn has
					// placed.Count 1, so place 2, odd true and y = 1 * row height.
					widget.place = placed.Count + 1;
					widget.heroName = namesCache[win.heroId];
					widget.wins = win.count;
					widget.odd = (placed.Count & 1) == 1;
					widget.Position = new Geom2d.Vector(0, placed.Count * widget.Height);
					placed.Add(win.heroId);
				}
			}

			SharedTypes.ClanDescription clan = GameCore.getSession().playerData.clanDescription;
			if (clan != null && clan.members != null)
			{
				// Unranked members follow in ascending hero id with place -1 and zero wins,
				// continuing the row numbering and striping.
				foreach (var member in clan.members.OrderBy(member => member.heroId))
				{
					if (placed.Contains(member.heroId))
						continue;

					if (!namesCache.ContainsKey(member.heroId))
						continue;

					var widget = _panel.AddChild(new ClanSubchallengeResultsItemWidget());
					widget.place = -1;
					widget.heroName = namesCache[member.heroId];
					widget.wins = 0;
					widget.odd = (placed.Count & 1) == 1;
					widget.Position = new Geom2d.Vector(0, placed.Count * widget.Height);
					placed.Add(member.heroId);
				}
			}

			int offset = placed.Count;
			// Rows are added while the next one fits: a 300-high panel, 30-high rows and 7 rows
			// placed add rows 7, 8 and 9, since 10 * 30 <= 300 but 11 * 30 > 300.
			for (var widget = new ClanSubchallengeResultsItemWidget(); _panel.Height >= (offset + 1) * widget.Height; offset++, widget = new ClanSubchallengeResultsItemWidget())
			{
				_panel.AddChild(widget);
				widget.odd = (offset & 1) == 1;
				widget.Position = new Geom2d.Vector(0, offset * widget.Height);
			}

			SocialNetworkApi socialNetworkApi = GameCore.getSocialNetworkApi();
			bool canSharePublish = socialNetworkApi != null && socialNetworkApi.IsSupportedShare();
			// Exactly one of share and OK is shown; without a social network API, OK is shown.
			if (_shareButton != null && _btnOk != null)
			{
				if (canSharePublish)
				{
					_shareButton.Visible = true;
					_btnOk.Visible = false;
				}
				else
				{
					_shareButton.Visible = false;
					_btnOk.Visible = true;
				}
			}
		}
		#endregion

		#region Events
		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);

			if (theEvent == ButtonEvent.Click)
			{
				if (theButton == _btnClose || theButton == _btnOk)
				{
					close();
				}
				else if (theButton == _shareButton)
				{
					// The form closes after publishing, and also when there is no social network
					// API to publish to.
					SharingInfo info = new SharingInfo();
					info.Title = TextManager.Singleton.ParseAndFormat("CEFT_WallPost_title");
					info.Text = TextManager.Singleton.GetText("CEFT_WallPost_text");
					info.Description = TextManager.Singleton.ParseAndFormat("CEFT_WallPost_description");
					info.SharingType = SharingInfo.Type.Sharing;


					SocialNetworkApi socialNetwork = GameCore.getSocialNetworkApi();
					if (socialNetwork != null)
					{
						socialNetwork.Publish(info);
					}

					close();
				}
			}
		}
		#endregion
	}
}
