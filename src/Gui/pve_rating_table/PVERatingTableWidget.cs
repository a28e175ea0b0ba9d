/*
 * Shows a column of PvE ladder records, one EntryWidget row per record. The caller sets entries
 * and mainGroupSize, and OnUpdateData then sorts the list and rebuilds every row. Each row gets a
 * position, a type-specific style for the player, friends and others, a shortened name, wave
 * counts and the time since the last win. ScrollToPlayer then centers the row of a given hero.
 */
using System;
using System.Collections.Generic;
using Common;
using Geom2d;
using Gui;
using ZENRAVIA.Server.Times;
using SharedTypes;
using UnityEngine;
using Guid = System.Guid;

namespace Gui
{
	public class PVERatingTableWidget : ContainerWidget
	{
		public new const string TypeName = "pve_rating_table";

		/// <summary>
		/// Longer names are cut to this many characters and followed by "...", so a 25-character
		/// name ends up 23 characters long.
		/// </summary>
		const int playerNameLimit = 20;

		//размер главной группы записей(верхняя группа)
		public uint mainGroupSize { get; set; }
		//список записей
		public List<PveChallengeLadderRecord> entries { get; set; }

		public PVERatingTableWidget() { Reset(); }

		public override string GetTypeName() { return TypeName; }

		public override void Reset()
		{
			ContainerType = ContainerType.Column;
			base.Reset();
		}
        
		/// <summary>
		/// The scroll centers the middle of the row vertically. For example, a row at y 500 with
		/// height 40 in a table of height 300 gives 500 - 150 + 20 = 370, and the table scrolls by
		/// -370.
		/// </summary>
		public void ScrollToPlayer(ulong heroId)
		{
			var entry = FindWidget<EntryWidget>(e => e.heroId == heroId);
			if (entry != null)
                Scroll(-(entry.Position - new Vector(0, Height / 2) + new Vector(0, entry.Height / 2)));
        }

        /// <summary>
        /// The numeric value of this type (Me 0, Friend 1, Other 2) is appended to the text keys in
        /// OnUpdateData.
        /// </summary>
        private enum EntryType
		{
			Me,
			Friend,
			Other,
		}

		/// <summary>
		/// The text shows time components rather than totals. For example, 90 minutes shows 1 hour
		/// 30 minutes, and 30 hours shows 1 day 6 hours.
		/// </summary>
		private void _formatTextTime(TimeSpan time, RichTextWidget textWidget)
		{
			if (time <= TimeSpan.FromMinutes(60))
				textWidget.Text = TextManager.Singleton.ParseAndFormat("PMS_TimeMin", time.Minutes);
			else if (time <= TimeSpan.FromHours(24))
				textWidget.Text = TextManager.Singleton.ParseAndFormat("PMS_TimeHoursMin", time.Hours, time.Minutes);
			else
				textWidget.Text = TextManager.Singleton.ParseAndFormat("PMS_TimeDayHours", time.Days, time.Hours);
		}

		private EntryType _GetEntryType(ulong entryHeroId)
		{
	    
			if (entryHeroId == GameCore.getSession().playerData.description.heroId)
				return EntryType.Me;
			else if (GameCore.getFriendsBarCache().getAllFriends().ContainsKey(new Protocol.ObjectId(entryHeroId)))
				return EntryType.Friend;
			else
				return EntryType.Other;
		}

		//Обновляет содержимое таблицы
		public override void OnUpdateData()
		{
			base.OnUpdateData();
            
			// Children are removed before the null check, so a null list leaves the table empty.
			RemoveAllChilds();

			if (entries == null)
				return;

			// Sorts the caller's list in place, replacing whatever order it arrived in. The wave
			// sign is doubled so it outweighs the hero id sign. Both keys are descending: with 10
			// waves against 8 the result is -2 ± 1, so the 10-wave row comes first, and equal
			// waves put the larger hero id first.
			entries.Sort((lhs, rhs) => Math.Sign(rhs.maxWavesDefeated.CompareTo(lhs.maxWavesDefeated)) * 2 + Math.Sign(rhs.heroId.CompareTo(lhs.heroId)));

			for (var index = 0; index < entries.Count; index++)
			{
				var entry = entries[index];
				EntryType type = _GetEntryType(entry.heroId);

				var heroWidget = AddChild(new EntryWidget(entry.heroId));
				// With mainGroupSize 3, rows 0 to 2 use the styled position key and row 3 shows a
				// plain "4".
				if (index < mainGroupSize)
				{
                    heroWidget.ratingPositon.Text = TextManager.Singleton.ParseAndFormat("AS_Rating_Table_Position_" + (int)type, (index + 1).ToString());
                }
				
				string heroName = Translit.translit(entry.heroName) ?? "-";

				if (heroName.Length > playerNameLimit)
				{
					heroName = heroName.Substring(0, playerNameLimit);
					heroName += "...";
				}

				heroWidget.playerName.Text = TextManager.Singleton.ParseAndFormat("AS_Rating_Table_Name_" + (int)type, heroName);

				heroWidget.fill.Visible = index % 2 == 1;
				
				if (index >= mainGroupSize)
					heroWidget.ratingPositon.Text = (index + 1).ToString();
				heroWidget.playerLevel.Text = entry.heroLevel.ToString();

				// The defeated-wave count is shown only when maxWavesDefeated is positive,
				// otherwise it shows "0".
				heroWidget.waveNumber.Text = entry.maxWavesDefeated > 0
                    ? entry.numWavesDefeated.ToString()
                    : "0";
                heroWidget.waveCount.Text = entry.maxWavesDefeated.ToString();

				if (entry.maxWavesDefeated < 1)
				{
					heroWidget.lastKill.Text = "-";
				}
				else
				{
					TimeSpan timePassed = DateTime.UtcNow - TimeManager.getDateTimeFromUnixTime(entry.time);
					_formatTextTime(timePassed, heroWidget.lastKill);
				}
            }
		}

		//Виджет, описывающий запись
		private sealed class EntryWidget : CustomWidget
		{
			public new const string TypeName = "pve_rating_table.entry";

			[BindWidget("Fill")] public Widget fill { get; private set; }
			[BindWidget("Number")] public RichTextWidget ratingPositon { get; private set; }
			[BindWidget("Level")] public RichTextWidget playerLevel { get; private set; }
			[BindWidget("Name")] public RichTextWidget playerName { get; private set; }
			[BindWidget("WaveNumber")] public RichTextWidget waveNumber { get; private set; }
			[BindWidget("WaveCount")] public RichTextWidget waveCount { get; private set; }
			[BindWidget("LastKill")] public RichTextWidget lastKill { get; private set; }

			/// <summary>
			/// ScrollToPlayer finds a row by matching this id.
			/// </summary>
			public ulong heroId { get; private set; }

			public EntryWidget(ulong heroId)
			{
				this.heroId = heroId;
				Reset();
			}

			public override string GetTypeName() { return TypeName; }
		}
	}
}
