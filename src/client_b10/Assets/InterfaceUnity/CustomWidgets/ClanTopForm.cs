/*
 * Builds a clan leaderboard panel. ClanTopWidget asks the server for the top clans once and parses
 * the parallel arrays of the reply into ClanTopItem records, sorted by descending rating. It then
 * rebuilds the panel with one ClanTopItemWidget row per clan. If the player's clan was not in the
 * list, it adds an extra row for that clan. Empty dummy rows then fill the rest of the panel
 * height. Rows reach their owning ClanTopWidget through the parent chain, so that selecting one
 * row deselects every other row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Geom2d;
using Common;
using Logic;
using Common.Serialization;

namespace Gui
{
	#region ClanTopItemWidget
	public sealed class ClanTopItemWidget : CustomWidget
	{
		public const String TypeName = "ClanTopItemWidget";
		/// <summary>
		/// True for filler rows, whose text children stay hidden and which skip text refresh in
		/// OnUpdateData.
		/// </summary>
		private bool _dummy;
		private bool _odd;
		private bool _bSelected;
		private ClanTopWidget _clanTopWidget;
		/// <summary>
		/// Challenge state, tier and win counts are copied from the item in Init and only turned
		/// into text later in _updateText.
		/// </summary>
		private SharedTypes.ClanDescription.ChallengeProgress.Subchallenge.State _challengeState;
		private SharedTypes.ClanPvPChallenge.Subchallenge.IndexNumber _curChallenge;
		private UInt16 _chWinsDone, _chWinsNeed;
		[BindWidget("place")]
		private readonly RichTextWidget _place = null;
		[BindWidget("alias")]
		private readonly RichTextWidget _alias = null;
		[BindWidget("clan")]
		private readonly RichTextWidget _clan = null;
		[BindWidget("rating")]
		private readonly RichTextWidget _rating = null;
		[BindWidget("challenges")]
		private readonly RichTextWidget _challenges = null;
		[BindWidget("level")]
		private readonly RichTextWidget _level = null;
		[BindWidget("odd")]
		private readonly ImageWidget _oddBack = null;
		[BindWidget("selected")]
		private readonly ImageWidget _selected = null;
		/// <summary>
		/// Display strings are cached here by Init, so that Selected and OnUpdateData can reformat
		/// the row without the source item.
		/// </summary>
		private String _sPlace = String.Empty, _sAlias = String.Empty, _sName = String.Empty,
			_sRating = String.Empty, _sLevel = String.Empty;

		public ClanTopItemWidget()
		{
			this.Reset();
		}
        /// <summary>
        /// Setting this toggles every text child at once. Only the odd and selected backgrounds are
        /// left alone, so a dummy row still shows its stripe.
        /// </summary>
        private bool dummy
        {
			get
			{
				return this._dummy;
			}
			set
			{
				this._dummy = value;
				this._place.Visible = !value;
				this._alias.Visible = !value;
				this._clan.Visible = !value;
				this._rating.Visible = !value;
                this._challenges.Visible = !value;
				this._level.Visible = !value;
			}
		}
		/// <summary>
		/// Drives the alternate-row background. The panel sets it from the row index parity.
		/// </summary>
		public bool odd
		{
			get
			{
				return this._odd;
			}
			set
			{
				this._oddBack.Visible = value;
				this._odd = value;
			}
		}
		public bool Selected
		{
			get
			{
				return this._bSelected;
			}
			set
			{
				// The guard stops a second set with the same value from notifying the parent
				// again. It also means onSelectItem's own deselect calls go no further.
				if (this._bSelected != value)
				{
					this._bSelected = value;
					// Only selecting notifies the parent, which then clears Selected on every
					// other row. Deselecting stays local.
					if (null != this.clanTopWidget && value == true)
					{
						this.clanTopWidget.onSelectItem(this);
					}
					this._selected.Visible = value;
					this._updateText();
				}
			}
		}
		/// <summary>
		/// Walks up from this widget itself to the first ClanTopWidget ancestor and caches it. The
		/// result is null while the row has no such ancestor, and a null result is not cached.
		/// </summary>
		public ClanTopWidget clanTopWidget
		{
			get
			{
				if (null == this._clanTopWidget)
				{
					for (Widget parent = this; parent != null; parent = parent.Parent)
					{
						if (parent is ClanTopWidget)
						{
							this._clanTopWidget = parent as ClanTopWidget;
							break;
						}
					}
				}
				return this._clanTopWidget;
			}
		}
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			// Every row starts as a dummy when attached. Init must run after AddChild to turn it
			// into a real row.
			this.dummy = true;
		}
        public void Init(ClanTopWidget.ClanTopItem clanTop, int iIndex)
		{
			this.dummy = false;

            // Place is one-based: index 0 shows "1".
            this._sPlace = (iIndex + 1).ToString();
            this._sAlias = clanTop.shortName;
            this._sName = clanTop.fullName;
            // The rating is truncated, not rounded: 1234.9 shows as "1234".
            this._sRating = ((int)clanTop.rating).ToString();
            this._sLevel = clanTop.level.ToString();

            // No progress means Locked and shows the no-challenges text. completeAll wins over any
            // tier index.
            if (clanTop.progress == null)
                _challengeState = SharedTypes.ClanDescription.ChallengeProgress.Subchallenge.State.Locked;
            else if (clanTop.progress.completeAll)
                _challengeState = SharedTypes.ClanDescription.ChallengeProgress.Subchallenge.State.Finished;
            else
                _challengeState = SharedTypes.ClanDescription.ChallengeProgress.Subchallenge.State.Available;

            // The progress index byte is cast straight to the tier enum. Without progress the tier
            // is Unknown and both win counts are 0.
            _curChallenge = clanTop.progress == null ? SharedTypes.ClanPvPChallenge.Subchallenge.IndexNumber.Unknown : (SharedTypes.ClanPvPChallenge.Subchallenge.IndexNumber)clanTop.progress.indexNumber;
            _chWinsDone = clanTop.progress == null ? (UInt16)0 : clanTop.progress.currWins;
            _chWinsNeed = clanTop.progress == null ? (UInt16)0 : clanTop.progress.commonWins;

			// Only marks data invalid. The text is written later in OnUpdateData, once dummy is
			// false.
			this.InvalidateData();
		}


        private void _updateText()
        {
            _place.Format(_sPlace);
            _alias.Format(_sAlias);
            _clan.Format(_sName);
            _rating.Format(_sRating);
            _level.Format(_sLevel);

            // Only Available looks at the tier. Its Unknown tier shares the no-challenges text
            // with Locked.
            switch (_challengeState)
            {
                case SharedTypes.ClanDescription.ChallengeProgress.Subchallenge.State.Available:
                    {
                        switch (_curChallenge)
                        {
                            case SharedTypes.ClanPvPChallenge.Subchallenge.IndexNumber.Unknown:
                                _challenges.Format("CTIW_NoChallenges");
                                break;
                            case SharedTypes.ClanPvPChallenge.Subchallenge.IndexNumber.Bronze:
                                // Arguments are the tier's color key, its text key, the wins done
                                // and the wins needed, for example 3 of 10.
                                _challenges.Format("CTIW_ChallengeCurrent", "CTIW_BronzeColor", "CTIW_BronzeText", _chWinsDone, _chWinsNeed);
                                break;
                            case SharedTypes.ClanPvPChallenge.Subchallenge.IndexNumber.Silver:
                                _challenges.Format("CTIW_ChallengeCurrent", "CTIW_SilverColor", "CTIW_SilverText", _chWinsDone, _chWinsNeed);
                                break;
                            case SharedTypes.ClanPvPChallenge.Subchallenge.IndexNumber.Gold:
                                _challenges.Format("CTIW_ChallengeCurrent", "CTIW_GoldColor", "CTIW_GoldText", _chWinsDone, _chWinsNeed);
                                break;
                        }
                    }
                    break;
                case SharedTypes.ClanDescription.ChallengeProgress.Subchallenge.State.Finished:
                    _challenges.Format("CTIW_DoneAllChallenges");
                    break;
                case SharedTypes.ClanDescription.ChallengeProgress.Subchallenge.State.Locked:
                    _challenges.Format("CTIW_NoChallenges");
                    break;
            }
        }

		public override string GetTypeName()
		{
			return ClanTopItemWidget.TypeName;
		}

		public override void OnUpdateData()
		{
			base.OnUpdateData();
			if (this.dummy)
			{
				return;
			}
			this._updateText();
		}
	}
	#endregion

	#region ClanTopWidget
	public sealed class ClanTopWidget : CustomWidget
	{
		/// <summary>
		/// Immutable leaderboard entry built from server data or from the player's own clan
		/// description. The constructor needs a live game session for the name coefficients.
		/// </summary>
		public class ClanTopItem : IComparable
        {
			public ClanTopItem(String id, Double rating, String fullName, String shortName, SharedTypes.SubchallengeProgress progress, UInt32 level)
			{
				this.id = id;
				this.rating = rating;
                // id must be an unsigned decimal number, since ulong.Parse throws otherwise. iId
                // is what gets compared with the player's clanId.
                this.iId = ulong.Parse(id);

                var baseCoefficients = GameCore.getSession().baseCoefficients;

                // Joining with an empty separator is plain concatenation: prefix, then the
                // filtered and transliterated name capped at the configured symbol count, then
                // suffix.
                this.shortName = String.Join(String.Empty, new String[] { 
                    baseCoefficients.clan_shortNamePrefix, 
                    Common.Translit.translit(ZENRAVIAClient.UnityClient.FoulFilter.Instance.fixString(shortName), baseCoefficients.clan_shortNameSymbolsMaxCount),
                    baseCoefficients.clan_shortNameSuffix });

                // The full name goes through the same filter and transliteration but gets no
                // length cap or affixes.
                this.fullName = Common.Translit.translit(ZENRAVIAClient.UnityClient.FoulFilter.Instance.fixString(fullName));
				this.progress = progress;
                this.level = level;
			}
			/// <summary>
			/// Compares the other item against this one, which gives descending order: with ratings
			/// 900 and 1200, the 1200 entry sorts first. A non-ClanTopItem always compares as
			/// greater.
			/// </summary>
			int IComparable.CompareTo(object obj)
			{
				ClanTopItem other = obj as ClanTopItem;
				if (null != other)
				{
					return other.rating.CompareTo(this.rating);
				}
				return 1;
			}
			public String id
			{
				get;
				private set;
			}
            public UInt64 iId
            {
                get;
                private set;
            }
			public String shortName
			{
				get;
				private set;
			}
			public String fullName
			{
				get;
				private set;
			}
			public Double rating
			{
				get;
				private set;
			}
			public SharedTypes.SubchallengeProgress progress
			{
				get;
				private set;
			}
            public UInt32 level
            {
                get;
                private set;
            }
		}

		public const String TypeName = "ClanTopWidget";
		/// <summary>
		/// Cached list filled by a single successful request. Later updates redraw from it without
		/// asking the server again.
		/// </summary>
		private readonly List<ClanTopItem> _clanTopCollection = new List<ClanTopItem>();
		/// <summary>
		/// Set while the server request is outstanding, so that redraws in that time do not start a
		/// second request.
		/// </summary>
		private bool _clanTopCollectionRequesting;
		/// <summary>
		/// True after a load only when the player has a clan and that clan was missing from the
		/// returned ids.
		/// </summary>
		private bool _bAddOurClan;
		/// <summary>
		/// Server-reported place of the player's clan. It is only used for the extra row.
		/// </summary>
		private int _selfClanPlaceInTheTop;
		[BindWidget("panel")]
		private readonly PanelWidget _panel = null;
        public ClanTopWidget()
		{
			this.Reset();
		}
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.@get(typeof(ClanTopWidget));
		public override void OnAddedToParent()
		{
			base.OnAddedToParent();
			// Invalidating on attach triggers OnUpdateData, which starts the first request.
			this.InvalidateData();
		}
		public override String GetTypeName()
		{
			return ClanTopWidget.TypeName;
		}

		/// <summary>
		/// The callback reaches every direct child that is a row except the chosen one. Dummy rows
		/// get Selected = false too, which is a no-op for them.
		/// </summary>
		public void onSelectItem(ClanTopItemWidget clanTopItemWidget)
		{
			this._panel.ForEachChild(false, (widget) => 
				{
					ClanTopItemWidget clanTop = widget as ClanTopItemWidget;
					if (null != clanTop && clanTop != clanTopItemWidget)
					{
						clanTop.Selected = false;
					}
				});
		}

		public override void OnUpdateData()
		{
			base.OnUpdateData();
			// With data cached, or with a request pending, only the panel is rebuilt. A pending
			// request therefore yields a panel of dummy rows until the reply arrives.
			if (this._clanTopCollection.Count > 0 || this._clanTopCollectionRequesting)
			{
				this._onUpdateData();
				return;
			}
			var session = GameCore.getSession();
			this._clanTopCollectionRequesting = true;
			session.serverLocation.getClanTop((result, status) =>
				{
					// The flag is cleared for any status. A failed reply leaves the collection
					// empty, so the next update sends the request again.
					this._clanTopCollectionRequesting = false;
					if (status == 0)
					{
                        var clanDescription = session.playerData.clanDescription;
                        // The default is to add our clan. It is cleared below if the clan appears
                        // in the list or the reply has no ids.
                        this._bAddOurClan = clanDescription != null;
                        this._clanTopCollection.Clear();
                        if (null != result && null != result.ids)
                        {
                            var deserializer = new StringDeserializer();

                            for (var i = 0; i < result.ids.Count; ++i)
                            {                         
                                // ids, data, ratings and subchallengeProgress are read at the same
                                // index i. An entry with empty data is skipped entirely.
                                if (string.IsNullOrEmpty(result.data[i]))
                                    continue;

                                var clanData = deserializer.deserialize<SharedTypes.ClanTop.Data>(result.data[i]);
                                // Progress comes as JSON, separate from the serialized clan data.
                                // An empty string means no progress and shows as Locked.
                                var clanChallengeN = string.IsNullOrEmpty(result.subchallengeProgress[i]) ? null :
                                    JsonConvert.DeserializeObject<SharedTypes.SubchallengeProgress>(result.subchallengeProgress[i]);

                                var clanTopItem = new ClanTopItem(
                                    result.ids[i],
                                    result.ratings[i],
                                    clanData == null ? "none" : clanData.fullName,
                                    clanData == null ? "none" : clanData.shortName,
                                    clanChallengeN,
                                    clanData == null ? 0 : (uint)session.baseCoefficients.clanLevelTable.getLevelByPoints(clanData.points)
                                );
                                this._clanTopCollection.Add(clanTopItem);

                                // Matching is done on the numeric id, so our clan found anywhere
                                // in the list suppresses the extra row.
                                if (this._bAddOurClan && clanDescription.clanId == clanTopItem.iId)
                                {
                                    this._bAddOurClan = false;
                                }
                            }

                            // The place is only updated when ids were returned. Otherwise the
                            // earlier value stays.
                            _selfClanPlaceInTheTop = result.selfClanPlaceInTheTop;
                        }
                        else
                        {
                            this._bAddOurClan = false;
                        }
                        // Sorting happens after parsing, so the row order follows rating, not the
                        // server's order.
                        this._clanTopCollection.Sort();
                        this._onUpdateData();
					}
				});
		}

        /// <summary>
        /// Rebuilds from scratch: the clan rows first, then at most one extra row for our clan,
        /// then filler rows. iIndex carries the next free slot through all three steps.
        /// </summary>
        private void _onUpdateData()
        {
            _panel.RemoveAllChilds();
            var session = GameCore.getSession();
            var clanDescription = session.playerData.clanDescription;
            int iIndex = 0;
            ClanTopItemWidget selectedItemWidget = null;
            for (; iIndex < this._clanTopCollection.Count; ++iIndex)
            {
                ClanTopItemWidget clanTopItemWidget = this._panel.AddChild(new ClanTopItemWidget()) as ClanTopItemWidget;
                clanTopItemWidget.Init(this._clanTopCollection[iIndex], iIndex);
                clanTopItemWidget.Position = new Vector(0, clanTopItemWidget.Height * iIndex);
                // Rows at indices 1, 3, 5 get the alternate background.
                clanTopItemWidget.odd = ((iIndex & 0x01) == 0x01);
                // Our clan row found in the list becomes the selection target.
                if (null != clanDescription &&
                    this._clanTopCollection[iIndex].iId == clanDescription.clanId)
                {
                    selectedItemWidget = clanTopItemWidget;
                }
            }
            // The extra row needs a clan, a positive server place and no match in the list. It
            // takes slot iIndex but shows place _selfClanPlaceInTheTop + 1, since Init adds one.
            if (this._bAddOurClan && null != clanDescription && this._selfClanPlaceInTheTop > 0 && selectedItemWidget == null)
            {
                var clanTopItem = new ClanTopItem(
                    clanDescription.clanId.ToString(),
                    clanDescription.rating,
                    clanDescription.name,
                    clanDescription.chevron,
                    getProgressFromClanDescription(clanDescription),
                    session.baseCoefficients.clanLevelTable.getLevelByPoints(clanDescription.points));
                var clanTopItemWidget = this._panel.AddChild(new ClanTopItemWidget()) as ClanTopItemWidget;
                // iIndex is not advanced, so the first filler row is placed at the same slot as
                // this extra row.
                clanTopItemWidget.Init(clanTopItem, this._selfClanPlaceInTheTop);
                clanTopItemWidget.Position = new Vector(0, clanTopItemWidget.Height * iIndex);
                clanTopItemWidget.odd = ((iIndex & 0x01) == 0x01);
                selectedItemWidget = clanTopItemWidget;
            }
            if (null != selectedItemWidget)
            {
                // Selecting after every real row exists lets onSelectItem clear the others through
                // the panel.
                selectedItemWidget.Selected = true;
            }
            // Adds dummy rows while the next slot fits. With a panel height of 300, rows of 30 and
            // iIndex 7, it adds slots 7, 8 and 9 and stops at 11 × 30 = 330.
            for (ClanTopItemWidget item = new ClanTopItemWidget(); this._panel.Height >= (iIndex + 1) * item.Height; ++iIndex, item = new ClanTopItemWidget())
            {
                this._panel.AddChild(item);
                item.Position = new Vector(0, iIndex * item.Height);
                item.odd = ((iIndex & 0x01) == 0x01);
            }
        }

        /// <summary>
        /// Builds a progress record from the player's own clan description. It returns null when
        /// the description, its challenge progress or a subchallenge with wins is missing.
        /// </summary>
        public static SharedTypes.SubchallengeProgress getProgressFromClanDescription(SharedTypes.ClanDescription desc)
        {
            SharedTypes.SubchallengeProgress ret = null;

            if (desc != null)
            {
                var chp = desc.challengeProgress;
                if (chp != null)
                {
                    var lastChallengeWithWins = chp.getLastSubchallengeWithWins();
                    if (lastChallengeWithWins != null)
                    {
                        SharedTypes.ClanPvPChallenge.Subchallenge chData = null;
                        // Needed wins come from the last loaded challenge set. If that set or the
                        // tier lookup is missing, commonWins stays 0.
                        if (ClanChallengeWidget.lastChallenge != null)
                            ClanChallengeWidget.lastChallenge.getChallengeByIndex(lastChallengeWithWins.index, out chData);

                        ret = new SharedTypes.SubchallengeProgress
                        {
                            indexNumber = (byte)lastChallengeWithWins.index,
                            currWins = lastChallengeWithWins.countAllWins(),
                            commonWins = chData == null ? (UInt16)0 : chData.win,
                            completeAll = chp.isFinishedAllSubchallenge()
                        };
                    }
                }
            }

            return ret;
        }
	}
	#endregion
}
