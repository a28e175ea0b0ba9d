/*
 * Renders one row of the clan member list. A row built with a member shows that member's name,
 * level, weekly contribution, invested points and rating. A row built without a member becomes a
 * blank filler. Each row finds its owning ClanInfoWidget by walking up the parent chain and caches
 * it. A click sets Selected, which notifies that owner so it can deselect the other rows and place
 * the setup panel. The filler flag is decided when the row is attached, and OnUpdateData returns
 * early for rows with no member, so only member rows format data.
 */
using Clans;
using Common;
using Logic;
using UnityEngine;
using Object = UnityEngine.Object;
using SharedTypes;
using System;

namespace Gui
{
	public sealed class ClanInfoItemWidget : CustomWidget
	{
        public const string TypeName = "ClanInfoItemWidget";

        /// <summary>
        /// Names longer than this are cut to this many characters and get "..." appended, so a
        /// shown name is at most 28 characters.
        /// </summary>
        public const int NameLength = 25;

        #region Variables
        private bool _dummy = false;
        private bool _odd = false;
        private bool _bSelected = false;
        /// <summary>
        /// Owner found by clanInfoWidget, cached after the first successful lookup.
        /// </summary>
        private ClanInfoWidget _clanInfoWidget = null;

        [BindWidget("nameImage")]
        private readonly ImageWidget _nameImage = null;

        [BindWidget("name")]
        private readonly RichTextWidget _name = null;

        [BindWidget("ratingImage")]
        private readonly ImageWidget _ratingImage = null;

        [BindWidget("rating")]
        private readonly RichTextWidget _rating = null;

        [BindWidget("level")]
        private readonly RichTextWidget _level = null;

        [BindWidget("contributionShare")]
        private readonly RichTextWidget _contributionShare = null;

        [BindWidget("investment")]
        private readonly RichTextWidget _investment = null;

        [BindWidget("odd")]
        private readonly ImageWidget _oddBack = null;

        [BindWidget("selected")]
        private readonly ImageWidget _selected = null;
        #endregion

		#region Properties
        /// <summary>
        /// Setting it hides every data label and icon of a filler row, or shows them for a member
        /// row. The odd background and the selection frame are not touched, so filler rows keep the
        /// striped look.
        /// </summary>
        private bool dummy
        {
            get { return _dummy; }
            set
            {
                _dummy = value;

                _nameImage.Visible = !value;
                _name.Visible = !value;
                _ratingImage.Visible = !value;
                _rating.Visible = !value;
                _level.Visible = !value;
                _contributionShare.Visible = !value;
                _investment.Visible = !value;
            }
        }

        /// <summary>
        /// The odd background image is visible only while this is true, giving alternating stripes.
        /// </summary>
        public bool odd
        {
            get { return _odd; }
            set
            {
                _oddBack.Visible = value;
                _odd = value;
            }
        }

	    /// <summary>
	    /// Only a real change does anything. Turning it on notifies the owning list through
	    /// onSelectItem, which sets Selected to false on all other rows. Because those rows are set
	    /// to false, their setters do not call back, so there is no recursion. The selection frame
	    /// is updated after the notification.
	    /// </summary>
	    public bool Selected
	    {
            get { return _bSelected; }
	        set
	        {
	            if (_bSelected != value)
	            {
	                _bSelected = value;
                    if (clanInfoWidget != null && value)
                        clanInfoWidget.onSelectItem(this);
                    _selected.Visible = _bSelected;
	            }
	        }
	    }

        /// <summary>
        /// Walks from this row, itself included, up through Parent links to the first
        /// ClanInfoWidget and caches it. While the row is not under one, it returns null and
        /// searches again on the next call.
        /// </summary>
        public ClanInfoWidget clanInfoWidget
        {
            get
            {
                if (_clanInfoWidget == null)
                    for (Widget w = this; w != null; w = w.Parent)
                        if (w is ClanInfoWidget)
                        {
                            _clanInfoWidget = w as ClanInfoWidget;
                            break;
                        }

                return _clanInfoWidget;
            }
        }

        /// <summary>
        /// Null for filler rows created by the parameterless constructor.
        /// </summary>
        public ClanInfoManager.ClanMemberInfo clanMember { get; private set; }

        /// <summary>
        /// Anchor inside the row. The owner adds this anchor's position to the row's position to
        /// place the shared setup panel.
        /// </summary>
        [BindWidget("setupPanelItem")]
        public Widget setupPanelItem { get; private set; }

		#endregion

		#region Widget's members

        public ClanInfoItemWidget()
        {
            Reset();
        }

        public ClanInfoItemWidget(ClanInfoManager.ClanMemberInfo clanMember)
        {
            // The member is stored before InvalidateData, so the requested data update has it
            // available.
            this.clanMember = clanMember;

            Reset();
            InvalidateData();
        }

        public override string GetTypeName()
        {
            return TypeName;
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            // A row counts as a filler exactly when it carries no member, and this is decided on
            // attach.
            dummy = clanMember == null;
        }

        public override void MouseButtonClick(KeyCode theKey, Geom2d.Vector thePos, int theClickCount)
        {
            base.MouseButtonClick(theKey, thePos, theClickCount);

            // Filler rows cannot be selected.
            if (dummy)
                return;

            Selected = true;
        }

        public override void OnUpdateData()
        {
            base.OnUpdateData();

            if (clanMember == null || dummy)
                return;

            LogicSession session = GameCore.getSession();
            String NameBuild = clanMember.sHeroName;
            // Example: a 30-character name becomes its first 25 characters plus "...".
            if (NameBuild.Length > NameLength)
                NameBuild = NameBuild.Substring(0, NameLength) + "...";
            _name.Format(NameBuild);
            // The weekly rating picks the text key. A magnitude below Double.Epsilon counts as
            // zero and uses the black key, a positive value uses green and a negative one red. The
            // value is shown with one decimal, e.g. 2.36 becomes "2.4".
            _contributionShare.Format(
                Math.Abs(clanMember.fWeekRating) < Double.Epsilon ? "CIIW_contributionShareBlack" :
                (clanMember.fWeekRating > 0.0 ? "CIIW_contributionShareGreen" : "CIIW_contributionShareRed"),
                clanMember.fWeekRating.ToString("0.0"));
            _level.Format(clanMember.iLevel.ToString());
            _investment.Format(clanMember.iPoints);

            // The leader icon takes precedence over the officer icon. Without a clan description
            // only the officer check applies, and other members keep the image the row already
            // has.
            if (session.playerData.clanDescription != null && clanMember.iHeroId == GameCore.getSession().playerData.clanDescription.leaderHeroId)
            {
                _nameImage.ImageId = "textures/interface/clans/view/ic_leader";
            }
            else if( clanMember.iMemberType ==
                ClanDescription.ClanMember.MemberType.OFFICER )
            {
                _nameImage.ImageId = "textures/interface/clans/view/ic_officer";
            }

            // The rating label resolves its placeholders through OnContextResolveEvent, which
            // supplies this row's rating values.
            _rating.Context += OnContextResolveEvent;
        }

        /// <summary>
        /// Answers two keys from this row's member: the raw rating, and the legion index derived
        /// from that rating by the session's ratings data. Any other key leaves value and result
        /// untouched.
        /// </summary>
        private void OnContextResolveEvent(string key, ref string value, ref bool result)
        {
            switch (key)
            {
                case "hero.elo_rating":
                    value = clanMember.iRating.ToString();
                    result = true;
                    break;
                case "hero.legion_index":
                    value = GameCore.getSession().ratingsManagerData.getLegion(clanMember.iRating).ToString();
                    result = true;
                    break;
            }
        }
		#endregion
	}
}
