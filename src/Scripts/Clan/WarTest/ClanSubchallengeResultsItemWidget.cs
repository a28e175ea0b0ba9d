/*
 * One row of the subchallenge results list, showing place, hero name and wins. All three labels
 * are hidden when the row is attached, and each becomes visible only when its setter is called, so
 * a value that is never assigned stays blank.
 */
namespace Gui
{
    public sealed class ClanSubchallengeResultsItemWidget : CustomWidget
    {
		public const string TypeName = "ClanSubchallengeResultsItemWidget";

        /// <summary>
        /// Longer names are cut to 17 characters plus "...", keeping the total at 20.
        /// </summary>
        private const int   _HeroNameMaxLength = 20;

        #region Variables
        [BindWidget("place")]
        private readonly RichTextWidget _place = null;

        [BindWidget("name")]
        private readonly RichTextWidget _name = null;

        [BindWidget("wins")]
        private readonly RichTextWidget _wins = null;

        [BindWidget("odd")]
        private readonly ImageWidget _oddBack = null;
        #endregion

		#region Properties
        /// <summary>
        /// Write-only; shows the striped background for alternate rows.
        /// </summary>
        public bool odd { set { _oddBack.Visible = value; } }
		#endregion

		#region Widget's members

        public ClanSubchallengeResultsItemWidget()
        {
            Reset();
        }

        public override void OnAddedToParent()
        {
            base.OnAddedToParent();

            _place.Visible = false;
            _name.Visible = false;
            _wins.Visible = false;
        }

        public int place
        {
            set
            {
                _place.Visible = true;
                // -1 means no place and is shown as a dash.
                _place.Format(value == -1 ? "-" : value.ToString());
            }
        }

        public string heroName
        {
            set
            {
                // Null is treated as an empty name.
                string name = value ?? string.Empty;
                if (name.Length > _HeroNameMaxLength)
                    name = name.Substring(0, _HeroNameMaxLength - 3) + "...";

                _name.Visible = true;
                _name.Format(name);
            }
        }

        public ushort wins
        {
            set
            {
                _wins.Visible = true;
                _wins.Format(value);
            }
        }

        public override string GetTypeName()
        {
            return TypeName;
        }
		#endregion
	}
}
