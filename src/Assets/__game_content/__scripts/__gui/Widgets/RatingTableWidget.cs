/*
 * Builds a ranking table with one row widget per entry in a column layout, from the entries,
 * groups and mainGroupSize set on it. OnUpdateData clears the rows, sorts both lists in place, and
 * for each entry fills in a place, a name with an optional clan tag, a legion and a rating. The
 * text ids end in the row's EntryType number, so the player, friends and others can be styled
 * apart. Each row's tooltip gets a context that answers next-threshold, tooltip-text and legion
 * keys from the session's rating data. ScrollToPlayer finds a row by hero id after the table is
 * built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SharedTypes;
using Common;
using Logic;
using UnityEngine;

namespace Gui
{
    public sealed class RatingTableWidget : ContainerWidget
    {
        /// <summary>
        /// The numeric values 0, 1 and 2 are appended to text ids such as AS_Rating_Table_Name_.
        /// </summary>
        private enum EntryType { Me, Friend, Other }

        private sealed class EntryWidget : CustomWidget
        {
            public const string TypeName = "rating_table.entry";

            public EntryWidget(ulong heroId)
            {
                this.heroId = heroId;
                Reset();
            }

            [BindWidget("Fill")]        public Widget       fill            { get; private set; }
            [BindWidget("Number")]      public RichTextWidget ratingPositon       { get; private set; }
            [BindWidget("Name")]        public RichTextWidget playerName        { get; private set; }
            [BindWidget("Legion")]      public RichTextWidget playerLegion      { get; private set; }
            [BindWidget("Rating")]      public RichTextWidget playerRating      { get; private set; }
            [BindWidget("ratingTooltip")] public HintAreaWidget ratingTooltip  { get; private set; }

            public ulong heroId { get; private set; }

            public override string GetTypeName()
            {
                return TypeName;
            }
        }

        public const string TypeName = "rating_table";
        
        const int playerNameLimit = 20;
        
        /// <summary>
        /// Entries above this index show their exact place. The rest show the group they reach.
        /// </summary>
        public uint mainGroupSize { get; set; }
        public List<PvpTopHeroEntry> entries { get; set; }
        public List<RatingTopValue> groups { get; set; }

        public RatingTableWidget()
        {
            Reset();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void Reset()
        {
            ContainerType = Gui.ContainerType.Column;
            base.Reset();
        }

        public override void OnUpdateData()
        {
            base.OnUpdateData();
        
            // Old rows are removed first, so missing data leaves the table empty.
            RemoveAllChilds();
        
            if (entries == null || groups == null) return;

            // Sorts groups from highest rating to lowest, which makes the first match in the Find
            // below the highest group an entry reaches.
            groups.Sort((RatingTopValue lhs, RatingTopValue rhs) => { return -lhs.rating.CompareTo(rhs.rating); });

            entries.Sort((PvpTopHeroEntry lhs, PvpTopHeroEntry rhs) => 
            {
                // The rating term is worth ±2 and the hero id term ±1, so rating decides and the
                // id only breaks ties. Equal ratings with ids 5 and 7 return 1, which puts 7
                // first, so both keys are descending.
                return Math.Sign(rhs.rating.CompareTo(lhs.rating)) * 2 + Math.Sign(rhs.heroId.CompareTo(lhs.heroId));
            });

            for (int i = 0; i < entries.Count; ++i)
            {
                var entry = entries[i];                

                EntryType entryType = _GetEntryType(entry.heroId);

                var entryWidget = AddChild(new EntryWidget(entry.heroId));

                // calculate place text
                if (i < mainGroupSize)
                {
                    // Places count from 1, so row 0 shows place 1.
                    entryWidget.ratingPositon.Text = Common.TextManager.Singleton.ParseAndFormat("AS_Rating_Table_Position_" + (int)entryType, (i + 1).ToString());
                }
                else
                {
                    // With group ratings 2000, 1500 and 1000, an entry rated 1600 matches the 1500
                    // group. An entry below 1000 matches none and gets the plain ranked text.
                    var group = groups.Find(g => entry.rating >= g.rating);

                    if (group != null)
                    {
                        entryWidget.ratingPositon.Text = Common.TextManager.Singleton.ParseAndFormat("AS_Rating_Table_Top", group.number.ToString());
                    }
                    else
                    {
                        entryWidget.ratingPositon.Text = Common.TextManager.Singleton.GetText("AS_Rating_Table_Ranked");
                    }
                }

                // calculate name text
                string szName = Translit.translit(entry.name);

                // A non-empty clan tag is shortened to the session's limit and placed before the
                // name, wrapped in the configured prefix and suffix.
                if (!string.IsNullOrEmpty(entry.chevron))
                {
                    var baseCoefficients = GameCore.getSession().baseCoefficients;
                    
                    string GuildHeaderName = Translit.translit(entry.chevron, (uint)baseCoefficients.clan_shortNameSymbolsMaxCount); ;
                    szName = string.Join(string.Empty, new string[]
                                                {
                                                    baseCoefficients.clan_shortNamePrefix,
                                                    GuildHeaderName,
                                                    baseCoefficients.clan_shortNameSuffix,
                                                    szName
                                                });
                }                

                // A 25-character name becomes its first 20 characters plus "...", 23 in total. The
                // clan tag counts toward the limit.
                if (szName.Length > playerNameLimit)
                {
                    szName = szName.Substring(0, 20);
                    szName += "...";
                }

                entryWidget.playerName.Text = Common.TextManager.Singleton.ParseAndFormat("AS_Rating_Table_Name_" + (int)entryType, szName);
                
                // calculate legion text
                entryWidget.playerLegion.Text = Common.TextManager.Singleton.ParseAndFormat("AS_Rating_Table_Legion_" + (int)entryType, 
                    Common.TextManager.Singleton.GetText("AS_PvP_Legion_" +
                        GameCore.getSession().ratingsManagerData.getLegion(entry.rating)));

                // print rating
                entryWidget.playerRating.Text = Common.TextManager.Singleton.ParseAndFormat("AS_Rating_Table_Rating_" + (int)entryType,
                    GameCore.getSession().ratingsManagerData.getLegion(entry.rating), Math.Floor(entry.rating).ToString());

                // Odd rows show the fill, so the background alternates.
                entryWidget.fill.Visible = i % 2 == 1;

                // The handler reads the entry variable declared inside the loop body, so each row
                // resolves its own entry and not the one from the last iteration. Each pass builds
                // a new row, so each row context gets one handler.
                entryWidget.ratingTooltip.ToolTip.Context += (string key, ref string value, ref bool result) =>
                {
                    switch (key)
                    {
                        // Yields the first legionRatingNeed value, in list order, that is above
                        // the entry's rating, or "0" when none is.
                        case "hero.rating.next":
                            value = "0";
                                
                            result = true;

                            var ratingManager = GameCore.getSession().ratingsManagerData;

                            foreach (int legionRatingNeed in ratingManager.legionRatingNeed)
                            {
                                if (entry.rating < legionRatingNeed)
                                {
                                    value = legionRatingNeed.ToString();
                                        
                                    break;
                                }
                            }

                            break;

                        case "hero.rating.tooltip":
                            var m = GameCore.getSession().ratingsManagerData;

                            // Picks between two tooltip text ids by comparing the rating with the
                            // last threshold in the list. The nested context then fills
                            // hero.rating.next in that text the same way as above.
                            value = m.legionRatingNeed[m.legionRatingNeed.Count - 1] > entry.rating ? "elo_rating.tooltip.l1" : "elo_rating.tooltip.l2";

                            result = true;

                            value = Common.TextManager.Singleton.ParseAndFormat(value, (string key1, ref string value1, ref bool result1) =>
                            {
                                if (key1 == "hero.rating.next")
                                {
                                    value1 = "0";
                                    
                                    result1 = true;

                                    foreach (int legionRatingNeed in m.legionRatingNeed)
                                    {
                                        if (entry.rating < legionRatingNeed)
                                        {
                                            value1 = legionRatingNeed.ToString();
                                            
                                            break;
                                        }
                                    }
                                }
                            });
                            break;

                        // Gives the legion name for the entry's rating, through the same text-id
                        // scheme as the legion column.
                        case "hero.rating.legion":
                            result = true;

                            var ratingManager2 = GameCore.getSession().ratingsManagerData;

                            value = Common.TextManager.Singleton.ParseAndFormat("AS_PvP_Legion_" + ratingManager2.getLegion(entry.rating));
                            break;
                    }

                };
            }
        }

        public void ScrollToPlayer(ulong heroId)
        {
            // Matches only rows built by the last OnUpdateData. An unknown id leaves the scroll
            // unchanged.
            var entry = FindWidget<EntryWidget>(item => { return item.heroId == heroId; });

            if (entry != null)
            {
                // Offsets by the row's position less half the table height plus half the row
                // height. A row at y 1000 with height 40 in a 400-high table gives a scroll of
                // -(0, 820).
                Scroll(-(entry.Position - new Geom2d.Vector(0, Height / 2) + new Geom2d.Vector(0, entry.Height / 2)));
            }
        }

        private EntryType _GetEntryType(ulong entryHeroId)
        {            
            // Checks the player first, then the friends cache; any other id counts as Other.
            if (entryHeroId == GameCore.getSession().playerData.description.heroId)
            {
                return EntryType.Me;
            }
            else if (GameCore.getFriendsBarCache().getAllFriends().ContainsKey(new Protocol.ObjectId(entryHeroId)))
            {
                return EntryType.Friend;
            }

            return EntryType.Other;
        }
    }
}
