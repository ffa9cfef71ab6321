/*
 * Drives a building action button that harvests certain building kinds during two city modes.
 * CheckAvailability first picks the icon for the kind, then reports the button as available only
 * in HALLOWEEN or ANNIVERSARY_1YR mode when the model's State is 1 and its kind is one of six
 * listed. An available button is grayed while AccumulatedResource is below 1, and OnAction
 * harvests through the resolved city and reruns the check to redraw.
 */
using UnityEngine;
using Mineria.GUI;

public sealed class GuildStatusIconControl : ActionButton {
    #region methods: constructors
    public GuildStatusIconControl(GameObject go, BuildingDialog dialog) 
        : base(StringTable.Get2(1990710072), go, dialog) {}
    #endregion
    
    #region methods: protected
    protected override bool CheckAvailability () {
        UISprite spriteBg = UIObject.FindChildComponentByName<UISprite>(StringTable.Get2(1990709959));
        UI2DSprite sprite2DIcon = UIObject.GetChild<UI2DSprite>(StringTable.Get2(1990697867));
        if(GetModel() != null)
        {
            // Kinds 1 and 58, and 2 and 59, show the background sprite with one of two names; 0
            // and 61 show the 2D icon instead; any other kind leaves both as they were.
            switch(GetModel().BuildingKind)
            {
                case 1:
                case 58:
                    spriteBg.gameObject.SetActive(true);
                    sprite2DIcon.gameObject.SetActive(false);
                    spriteBg.spriteName = StringTable.Get2(1990710010);
                    break;
                case 2:
                case 59:
                    spriteBg.gameObject.SetActive(true);
                    sprite2DIcon.gameObject.SetActive(false);
                    spriteBg.spriteName = StringTable.Get2(1990709992);
                    break;
                case 0:
                case 61:
                    spriteBg.gameObject.SetActive(false);
                    sprite2DIcon.gameObject.SetActive(true);
                    break;
            }
        }

        bool processed;
        if(GetModel() != null) {
            if (ResolveTarget().mode == PlayerCity.CityMode.HALLOWEEN || ResolveTarget().mode == PlayerCity.CityMode.ANNIVERSARY_1YR) {
                if (GetModel().State == 1) {
                    processed = (GetModel().BuildingKind == 1
                         || GetModel().BuildingKind == 2
                         || GetModel().BuildingKind == 58
                         || GetModel().BuildingKind == 59
                         || GetModel().BuildingKind == 61
                         || GetModel().BuildingKind == 0);
                } else {
                    processed = false;
                }
            } else {
                processed = false;
            }
        } else {
            processed = false;
        }

        if(processed) {
            // Grayed while under one unit, for example 0.6, and shown normally from 1 upward.
            UIObject.Grayscale(GetModel().AccumulatedResource < 1f);
        }

        return processed;
    }
    protected override void OnAction () {
        ResolveTarget().HarvestBuilding(GetModel());
        // Rerunning the check updates the icon and grayscale right after harvesting.
        CheckAvailability();
    }
    #endregion
}
