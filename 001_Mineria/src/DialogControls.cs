/*
 * Provides the base button for building actions and two controls: a guild search panel and a pip
 * indicator. ActionButton routes its click through a check-then-act pair that subclasses override.
 * SearchPanel sizes itself from the UI size and requests guilds either at construction or on
 * search. It fills an observable list bound to a virtualized list view, keeps one guild selected
 * and passes selections to registered handlers. PipIndicator redraws its icons or count label when
 * its troop stack or wide flag changes, then sizes its sprite to fit.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Mineria.GUI;


public class ActionButton : Mineria.GUI.UIControl
{
   protected BuildingDialog ownerScreen;

   /// <summary>
   /// Clicks go to _OnClick from construction on. The owner dialog supplies both the city and the
   /// building that the checks read.
   /// </summary>
   public ActionButton( string objectName, GameObject parent, BuildingDialog owner )
      : base( objectName, parent )
   {
      ownerScreen = owner;
      UIObject.GetEventListener().onClick = _OnClick;
   }


   protected PlayerCity ResolveTarget()
   {
      return ownerScreen.GetCity();
   }

   protected Building GetModel()
   {
      return ownerScreen.GetBuilding();
   }

   public bool IsActionAvailable()
   {
      return CheckAvailability();
   }


   protected virtual void OnAction() { }

   /// <summary>
   /// Default rule: a building exists and its State is not -1. Subclasses replace it, and both
   /// clicks and IsActionAvailable use the override.
   /// </summary>
   protected virtual bool CheckAvailability()
   {
      return( ( GetModel() != null ) && ( GetModel().State != -1 ) );
   }

   /// <summary>
   /// Re-checks availability at click time, so a button that was shown while available does nothing
   /// once the state has changed.
   /// </summary>
   private void _OnClick( GameObject source )
   {
      if( CheckAvailability() )
      {
         OnAction();
      }
   }
}

public sealed class SearchPanel : Mineria.GUI.UIControl
{
   private VirtualizedListView m_ListView;
   private UILabel m_LoadingLabel;
   private UILabel m_RootLoadingLabel;
   private UIInput m_Input;
   private UISprite m_UISpinner;

   private Mineria.Data.ObservableList<Guild> m_Data;

   /// <summary>
   /// Chooses between searching by name across all factions and listing or searching within the
   /// player's faction.
   /// </summary>
   private bool searchAllFactions;

   private Mineria.Data.DisposableEvent m_OnItemSelected = new Mineria.Data.DisposableEvent();

   public SearchPanel( GameObject aParent, bool aSearchAllFactions ) : base( StringTable.Get2( 1990707294 ), aParent )
   {
      Vector2 screenResolution = StorageHelper.GetUiSize();

      UIWidget filterLabelRoot = UIObject.GetChild<UIWidget>( StringTable.Get2( 1990699686 ) );
      // Layout follows the UI size. At 1920 × 1080 the filter root is 1340 wide and sits at y =
      // (1080 − 128) / 2 − 360 = 116. The input label set below is 1920 − 1108 = 812 wide.
      filterLabelRoot.width = (int)( screenResolution.x - 580.0f );
      filterLabelRoot.transform.localPosition = new Vector3( 0, ( screenResolution.y - 128.0f ) / 2.0f - 360.0f, 0.0f );

      searchAllFactions = aSearchAllFactions;

      m_Data = new Mineria.Data.ObservableList<Guild>();

      // Setup list view ui
      m_ListView = UIObject.GetChild<VirtualizedListView>( StringTable.Get2( 1990712750 ), StringTable.Get2( 1990699686 ) );
      m_ListView.Factory = new GuildListItemFactory( _OnItemSelected );
      m_ListView.Data = m_Data;

      m_UISpinner = m_ListView.GetChild<UISprite>( StringTable.Get2( 1990711370 ) );
      m_RootLoadingLabel = m_ListView.GetChild<UILabel>( StringTable.Get2( 1990705846 ) );

      m_LoadingLabel = UIObject.GetChild<UILabel>( StringTable.Get2( 1990706685 ), StringTable.Get2( 1990699542 ) );

      m_Input = UIObject.GetChild<UIInput>( StringTable.Get2( 1990707321 ), StringTable.Get2( 1990707318 ) );
      m_Input.GetEventListener().onSubmit = _OnItemSearch;
      m_Input.label.width = (int)StorageHelper.GetUiSize().x - 1108;

      UIObject.GetChild( StringTable.Get2( 1990707321 ), StringTable.Get2( 1990707207 ) ).GetEventListener().onClick = _OnItemSearch;

      // In all-factions mode nothing is requested before the first search, so the spinner is
      // hidden and a prompt is shown. Otherwise the faction's guild list is requested right away.
      if( searchAllFactions )
      {
         m_LoadingLabel.text = Localization.Get( StringTable.Get2( 1990707243 ) );
         m_UISpinner.gameObject.SetActive( false );
         m_RootLoadingLabel.gameObject.SetActive( true );
         m_RootLoadingLabel.text = Localization.Get( StringTable.Get2( 1990707254 ) );
      }
      else
      {
         m_LoadingLabel.text = Localization.Get( StringTable.Get2( 1990708181 ) );

         UncachedRequest930 request = new UncachedRequest930();
         request.Send( new GuildJoinRequest() ).SetMainThreadHandler( _OnListReceived );
      }
   }

   // Set up event listeners
   public void AddSelectionHandler( Callback<GuildListItem> aOnItemSelected )
   {
      m_OnItemSelected.Register( aOnItemSelected );
   }

   // Remove event listeners
   public void RemoveSelectionHandler( Callback<GuildListItem> aOnItemSelected )
   {
      m_OnItemSelected.Unregister( aOnItemSelected );
   }

   protected override void _DisposeInternal()
   {
      m_OnItemSelected.Dispose();

      ReferenceUtil.DestroyAndClear( ref m_ListView );

      base._DisposeInternal();
   }

   /// <summary>
   /// Keeps at most one guild selected by clearing every other selected guild before setting this
   /// one. Handlers are still invoked when the item's data is not a Guild.
   /// </summary>
   private void _OnItemSelected( GuildListItem aItem )
   {
      Guild guild = aItem.Data as Guild;

      if( guild != null )
      {
         // Deselect other items that are selected
         for( int guildIndex = 0; guildIndex < m_Data.Count; guildIndex++ )
         {
            if( m_Data[ guildIndex ].IsSelected && ( (object)m_Data[ guildIndex ] != (object)guild ) )
            {
               m_Data[ guildIndex ].IsSelected = false;
            }
         }

         guild.IsSelected = true;
      }

      m_OnItemSelected.Invoke( aItem );
   }

   private void _OnItemSearch( GameObject aTarget )
   {
      // Empty terms and terms shorter than three characters show an error and send nothing.
      if( !string.IsNullOrEmpty( m_Input.value ) && ( m_Input.value.Length >= 3 ) )
      {
         // Lets clear some UI stuff
         m_UISpinner.gameObject.SetActive( true );
         m_RootLoadingLabel.gameObject.SetActive( false );
         m_LoadingLabel.text = Localization.Get( StringTable.Get2( 1990707243 ) );

         // Clears the list before sending, so old results are not shown while waiting.
         m_Data.Clear();

         GuildJoinRequest query;
         // The faction search sends the same kind of query with the player's faction added and
         // reports through its own handler.
         if( searchAllFactions )
         {
            GuildNameSearchRequest searchRequest = new GuildNameSearchRequest();
            query = new GuildJoinRequest();
            query.NameFilter = m_Input.value;

            searchRequest.Send( query ).SetMainThreadHandler( _OnSearchReceived );
         }
         else
         {
            UncachedRequest930 factionRequest = new UncachedRequest930();
            query = new GuildJoinRequest();
            query.NameFilter = m_Input.value;
            query.Faction = Player.Current.Faction;

            factionRequest.Send( query ).SetMainThreadHandler( _OnFactionSearchReceived );
         }
         
      }
      else
      {
         MessageBox.ShowError( ServerErrorCode.ERROR_SEARCH_TERM_TOO_SHORT );
      }
   }

   /// <summary>
   /// Dropped once the panel is disposed. Otherwise the whole list is replaced with the results,
   /// and an empty result shows a no-results label whose text depends on the search mode.
   /// </summary>
   private void _OnGuildsReceived( Guild[] aGuilds )
   {
      if( !_isDisposed )
      {
         m_UISpinner.gameObject.SetActive( false );

         m_Data.Clear();
         m_Data.AddRange( aGuilds );

         if( aGuilds.Length == 0 )
         {
            m_RootLoadingLabel.gameObject.SetActive( true );
            m_RootLoadingLabel.text = Localization.Get( searchAllFactions ? StringTable.Get2( 1990708105 ) : StringTable.Get2( 1990708116 ) );
         }
      }
   }

   /// <summary>
   /// A missing response, or one with an error, changes nothing. A successful but empty list shows
   /// its own message instead of going through _OnGuildsReceived.
   /// </summary>
   private void _OnListReceived( GuildResponse aResult, Message aMessage )
   {
      if( aResult != null && aResult.Error == null )
      {
         if( aResult.Guilds != null && aResult.Guilds.Length > 0 )
         {
            _OnGuildsReceived( aResult.Guilds );
         }
         else
         {
            m_UISpinner.gameObject.SetActive( false );
            m_RootLoadingLabel.gameObject.SetActive( true );
            m_RootLoadingLabel.text = Localization.Get( StringTable.Get2( 1990708042 ) );
         }
      }
   }

   private void _OnSearchReceived( GuildResponse aResult, Message aMessage )
   {
      if( aResult != null && aResult.Error == null )
      {
         // A missing guild array is treated as empty, so the no-results label still appears.
         _OnGuildsReceived( aResult.Guilds ?? new Guild[ 0 ] );
      }
   }

   private void _OnFactionSearchReceived( GuildResponse aResult, Message aMessage )
   {
      if( aResult != null && aResult.Error == null )
      {
         _OnGuildsReceived( aResult.Guilds ?? new Guild[ 0 ] );
      }
   }
}

public sealed class PipIndicator : Mineria.Data.DisposableObject
{
   private UISprite m_AssistsSprite;
   private UILabel m_CustomLabel;

   /// <summary>
   /// In wide mode one pip is drawn per unit; otherwise a single count label is drawn.
   /// </summary>
   private bool _isWide;

   private GameObject m_AttentionRoot;

   private GridCell _troopStack;

   /// <summary>
   /// Cap on the sprite width. SetMaxWidth and SetScale do not redraw, so they take effect at the
   /// next SetIsWide or SetTroopStack.
   /// </summary>
   private int _maxLabelSize = 200;
   private float _scaleFactor = 1.0f;

   public PipIndicator( GameObject aRoot )
   {
      m_AttentionRoot = aRoot;

      m_AssistsSprite = m_AttentionRoot.GetChild<UISprite>( StringTable.Get2( 1990709959 ) );
   }

   public bool GetIsWide()
   {
      return _isWide;
   }

   public void SetIsWide( bool aIsWide )
   {
      _isWide = aIsWide;
      _UpdateDisplay();
   }

   public int GetMaxWidth()
   {
      return _maxLabelSize;
   }

   public void SetMaxWidth( int aMaxLabelSize )
   {
      _maxLabelSize = aMaxLabelSize;
   }

   public float GetScale()
   {
      return _scaleFactor;
   }

   public void SetScale( float aScaleFactor )
   {
      _scaleFactor = aScaleFactor;
   }

   public GameObject GetRootObject()
   {
      return m_AttentionRoot;
   }

   public GridCell GetTroopStack()
   {
      return _troopStack;
   }

   public void SetTroopStack( GridCell aTroopStack )
   {
      _troopStack = aTroopStack;
      _UpdateDisplay();
   }

   protected override void _DisposeInternal()
   {
      ReferenceUtil.DestroyAndClear( ref m_CustomLabel );

      _DestroyAllChildren();
   }

   // Clear all the child
   private void _DestroyAllChildren()
   {
      // Removes child 0 repeatedly until the sprite has no children left.
      while( m_AssistsSprite.transform.childCount > 0 )
      {
         GameObject child = m_AssistsSprite.transform.GetChild( 0 ).gameObject;

         ReferenceUtil.DestroyAndClear( ref child );
      }
   }

   // Update the widget on the control UI
   private void _UpdateDisplay()
   {
      // As a first step, cleanup all the display
      _DestroyAllChildren();

      // Tracks the right edge of the content; the first pip starts 20 units in, scaled.
      float offset = 20.0f * _scaleFactor;

      if( _troopStack != null )
      {
         if( GetIsWide() )
         {
            // One icon per unit
            for( int pipIndex = 0; pipIndex < Math.Max( 1, _troopStack.Count ); ++pipIndex )
            {
               GameObject newPipIcon = ReferenceUtil.AddChildComponent( StringTable.Get2( 1990716793 ), m_AssistsSprite.gameObject );

               newPipIcon.transform.localPosition = new Vector3( Mathf.Round( offset ), 0.0f, 0.0f );
               newPipIcon.transform.localScale = Vector3.one * _scaleFactor;

               offset += 32.0f * _scaleFactor;

               UISprite newPipIconSprite = newPipIcon.GetComponent<UISprite>();

               if( newPipIconSprite != null )
               {
                  // One depth above the background sprite, so the pip draws on top of it.
                  newPipIconSprite.depth = m_AssistsSprite.depth + 1;
               }
            }
         }
         else
         {
            // A single label showing the amount
            if( m_CustomLabel == null )
            {
               m_CustomLabel = ReferenceUtil.AddChildComponent( StringTable.Get2( 1990716684 ), m_AssistsSprite.gameObject ).GetComponent<UILabel>();
            }

            m_CustomLabel.transform.localPosition = new Vector3( 8, -3, 0 );
            // Shows the unit count, at least 1, 8 units in. The offset becomes 8 plus the label's
            // printed width.
            m_CustomLabel.text = TimeFormatter.FormatLocalized( StringTable.Get2( 1990716716 ), new object[] { Math.Max( 1, _troopStack.Count ) } );

            offset = 8 + m_CustomLabel.printedSize.x;
         }
      }

      // Size the sprite in order to always show the textual information fully
      m_AssistsSprite.width = (int)Math.Min( _maxLabelSize, offset + 44 );
   }
}
