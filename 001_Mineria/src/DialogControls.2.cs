/*
 * Holds small pieces used by building and list dialogs: an action button gated on building and
 * city state, a list item factory, a titled list row, two JSON records and two request types. The
 * records map each field to a one-letter JSON key. The requests only pass a numeric code and a
 * name to their base class.
 */
using UnityEngine;

using Mineria.GUI;

public sealed class ContinentActionButton : ActionButton
{
   public ContinentActionButton( GameObject aParent, BuildingDialog aOwner ) : base( StringTable.Get2( 1990710139 ), aParent, aOwner )
   {
   }

   /// <summary>
   /// Available only when a building exists, the owner city's mode is 0 and the building's State is
   /// 1. Only then is its Info.Status checked, which must be neither 0 nor 6. Because of this
   /// order, a null building is never read.
   /// </summary>
   protected override bool CheckAvailability()
   {
      Building building = GetModel();

      bool result = ( building != null && (int)ResolveTarget().mode == 0 && building.State == 1 );

      if( result )
      {
         result = ( building.Info.Status != 0 ) && !( building.Info.Status == 6 );
      }

      return result;
   }

   protected override void OnAction()
   {
      // Opens the building action dialog for the current building on the owner screen's
      // light-dismiss layer. ActionButton calls this only after CheckAvailability passes.
      ownerScreen.SetCurrentDialog( (UIDialog)BuildingActionDialog.Create( GetModel(), ownerScreen.LightDismissLayer ) );
   }
}

public sealed class ListItemFactory4 : Mineria.GUI.IVirtualizedItemFactory
{
   private Callback<SelectableListItem> m_OnItemSelected;

   /// <summary>
   /// Every item this factory creates shares the same selection callback.
   /// </summary>
   public ListItemFactory4( Callback<SelectableListItem> aOnItemSelected )
   {
      m_OnItemSelected = aOnItemSelected;
   }

   public Mineria.GUI.IVirtualizedListItem Create( GameObject aRoot )
   {
      return new SelectableListItem( aRoot, m_OnItemSelected );
   }
}

public sealed class TitledListItem : Mineria.GUI.UIControl
{
   private DetailsPanel m_DetailsPanel;

   public TitledListItem( GameObject aParent ) : base( StringTable.Get2( 1990705383 ), aParent )
   {
   }

   public DetailsPanel GetDetailsPanel()
   {
      return m_DetailsPanel;
   }

   /// <summary>
   /// Only stored for callers; this control does not use it.
   /// </summary>
   public void SetDetailsPanel( DetailsPanel aDetailsPanel )
   {
      m_DetailsPanel = aDetailsPanel;
   }

   public UIWidget GetWidget()
   {
      return UIObject.GetComponent<UIWidget>();
   }

   /// <summary>
   /// Title and subtitle are read from and written to the child labels directly, so this control
   /// caches nothing.
   /// </summary>
   public string GetTitle()
   {
      return UIObject.GetChild<UILabel>( StringTable.Get2( 1990705280 ) ).text;
   }

   public void SetTitle( string aTitle )
   {
      UIObject.GetChild<UILabel>( StringTable.Get2( 1990705280 ) ).text = aTitle;
   }

   public string GetSubtitle()
   {
      return UIObject.GetChild<UILabel>( StringTable.Get2( 1990702797 ) ).text;
   }

   public void SetSubtitle( string aSubtitle )
   {
      UIObject.GetChild<UILabel>( StringTable.Get2( 1990702797 ) ).text = aSubtitle;
   }
}

public sealed class ArmyData
{
   /// <summary>
   /// The one-letter names are the JSON keys, so changing one changes the JSON this class reads and
   /// writes.
   /// </summary>
   [fastJSON.SerializedName( "A" )]
   public int kind;
   [fastJSON.SerializedName( "B" )]
   public int unitId;
   [fastJSON.SerializedName( "C" )]
   public int tag;
   [fastJSON.SerializedName( "D" )]
   public int type;
   [fastJSON.SerializedName( "E" )]
   public int level;
   [fastJSON.SerializedName( "F" )]
   public int x;
   [fastJSON.SerializedName( "G" )]
   public int y;
   [fastJSON.SerializedName( "H" )]
   public SH.Model.Troop[] troops;
   [fastJSON.SerializedName( "I" )]
   public LootRecord commander;
   [fastJSON.SerializedName( "J" )]
   public bool isActive;
   [fastJSON.SerializedName( "K" )]
   public int amount;
}

public sealed class LocalizedItemInfo
{
   [fastJSON.SerializedName( "A" )]
   public string key;
   [fastJSON.SerializedName( "B" )]
   public string nameFormat;
   [fastJSON.SerializedName( "C" )]
   public string descriptionFormat;
   [fastJSON.SerializedName( "D" )]
   public string iconName;
   [fastJSON.SerializedName( "E" )]
   public int tier;
   [fastJSON.SerializedName( "F" )]
   public string category;
   [fastJSON.SerializedName( "G" )]
   public int quantity;
   [fastJSON.SerializedName( "H" )]
   public int cost;
   [fastJSON.SerializedName( "I" )]
   public int rarity;

   /// <summary>
   /// Marked transient, so it is not serialized. It is recomputed on every read from the format,
   /// with quantity and tier as arguments.
   /// </summary>
   [fastJSON.Transient]
   public string Name
   {
      get
      {
         return TimeFormatter.FormatLocalized( nameFormat, new object[] { quantity, tier } );
      }
   }

   [fastJSON.Transient]
   public string Description
   {
      get
      {
         return TimeFormatter.FormatLocalized( descriptionFormat, new object[] { quantity, tier } );
      }
   }
}

public sealed class UnitListRequest : RequestBase<PlayerRequest, AccountResponse>
{
   public UnitListRequest() : base( 104, StringTable.Get2( 1990681503 ) )
   {
   }
}

public sealed class ResourceRequest : RequestBase<GuildSearchRequest, SyncResponse>
{
   public ResourceRequest() : base( 300, StringTable.Get2( 1990683588 ) )
   {
   }
}
