/*
 * Shows a minishop limited to license items. Each static show overload stores a license-type
 * filter in a static field, then activates the form through the GUI manager. The constructor
 * registers _findLicence as onFindItems, and it reads that static filter to accept or reject each
 * item description. The static _form holds the instance from the latest show call and is cleared
 * when the form deactivates.
 */
using Common;
using Shared.GlobalImpacts;

namespace Gui
{
	using Logic;

	public sealed class LicenseMinishopForm : MinishopGoodsForRealForm
	{
		public const string TypeName = "LicenseMinishopForm";
	    
		/// <summary>
		/// Static because show sets it before ActivateForm returns an instance, so the filter is
		/// already in place when that instance is used. The last show call sets it for every
		/// instance.
		/// </summary>
		private static GlobalImpactsIds _licenseType;
		private static LicenseMinishopForm _form;


	    public class LicenseShopItem : MinishopForRealItemWidget.IShopItemDesc
	    {
            public ulong itemsCount { get; set; }
            public string buyItemBtnTooltip { get { return string.Empty; } }
            public string useItemBtnTooltip { get { return string.Empty; } }
            public string itemNameText { get; set; }
            public string itemEffectDescText { get; set; }
            public string itemCountText 
            { 
                get
                {
                    // A zero count gives an empty string, so no count label appears. A count of 3
                    // is formatted through "MS_ItemsCount" with 3.
                    return itemsCount > 0 ? TextManager.Singleton.ParseAndFormat("MS_ItemsCount", itemsCount) : string.Empty;
                }
            }
            public string itemDescIcon { get { return itemDesc.icon; } }
            public bool isHaveItem { get; set; }

            public SharedTypes.ItemForCredits2 creditsInfo { get; set; }
            public Loot.ItemDesc itemDesc { get; set; }
            public MinishopForRealItemWidget shopItemWidget { get; set; }
            
            public LicenseShopItem(Loot.ItemDesc itemDesc)
            {
                this.itemDesc = itemDesc;
                this.itemNameText = itemDesc.name;
                this.itemEffectDescText = string.Empty;
            }

            private void _OnContextParam(string theName, ref string theValue, ref bool theResult)
            {
                ItemTooltipHelper.OnContextParam(itemDesc, null, creditsInfo, null, theName, ref theValue, ref theResult);
            }
	    }


		public LicenseMinishopForm()
		{
		    onFindItems = _findLicence;

		    Reset();
		}

		public static LicenseMinishopForm show()
		{
			// None means no filter, so every License item passes _findLicence.
			_licenseType = GlobalImpactsIds.None;
		    _form = Manager.Singleton.ActivateForm(TypeName, true) as LicenseMinishopForm;
			return _form;
		}
		
		public static LicenseMinishopForm show(GlobalImpactsIds licenseType)
		{
			_licenseType = licenseType;
			_form = Manager.Singleton.ActivateForm(TypeName, true) as LicenseMinishopForm;
			return _form;
		}
        
		public override string GetTypeName()
		{
			return TypeName;
		}

        public override void OnDeactivate()
        {
            base.OnDeactivate();
            _form = null;
        }

        private bool _findLicence(Loot.ItemDesc desc, bool findAvaliableOnly)
        {
	        // Non-license items are rejected before desc.value is read as an impact id.
	        if (desc.type != Loot.ItemDecl.ItemTypes.License)
		        return false;
	        GlobalImpactsIds licType = SharedTypes.GlobalImpacts.GlobalImpactDescription.getImpactType(desc.value);
	        // With _licenseType None, any license passes. Otherwise only a license whose impact
	        // type equals the stored one passes.
	        return _licenseType == GlobalImpactsIds.None || _licenseType == licType;
        }
	}
}
