/*
 * Shows a continent map dialog with a zoomable, draggable map view and an overview layer that is
 * built the first time it is needed and drawn over the map. Pinch, scroll wheel, the compass
 * buttons and the short zoom animation all change the zoom through ApplyZoom. ApplyZoom sets the
 * map's detail level, rescales the map position and picks a view mode from thresholds fixed at
 * initialization. SetMode fades the overview and the two compass panels in or out, and when it
 * leaves the overview it switches to the continent under the dialog centre. UpdateOverview copies
 * the map's position and zoom to the overview after each change so the two layers stay aligned.
 */
using System;
using System.Collections;
using Mineria.GUI;
using Mineria.HumanInput;
using Mineria.Utils;
using UnityEngine;


public sealed partial class ContinentDialog : Mineria.GUI.UIDialog
{
   private ContinentMapView m_MapView;
   private ContinentOverview m_Overview;
   private Action m_CloseEvent;
   /// <summary>
   /// Zoom below which the Overview mode is used. It is set once in _InitializeDialog, halfway
   /// between the default zoom and the map's overview zoom.
   /// </summary>
   private float m_OverviewZoom;
   /// <summary>
   /// Zoom at which the map height fills the UI height. It is also the upper bound of the Middle
   /// mode.
   /// </summary>
   private float m_DefaultZoom;
   private ContinentDialog.ViewMode m_Mode;
   /// <summary>
   /// True while AnimateZoom runs. OnTap ignores taps until it is false again.
   /// </summary>
   private bool m_IsAnimating;
   /// <summary>
   /// UI scale captured at drag start. It turns screen-pixel drag deltas into local units.
   /// </summary>
   private float m_DragScale;
   /// <summary>
   /// Map position at drag start. Each drag update offsets from it instead of adding to the
   /// previous update.
   /// </summary>
   private Vector3 m_DragStartPosition;
   /// <summary>
   /// Zoom at pinch start. The ratio of finger spacings multiplies it.
   /// </summary>
   private float m_PinchStartZoom;

   private ContinentDialog.ViewMode GetMode()
   {
      return (this.m_Mode);
   }

   /// <summary>
   /// Acts only when the mode actually changes, so repeated calls with the same mode start no
   /// tweens. Zoomed and Middle both fade the overview out and select the continent under the
   /// dialog centre. They differ only in whether the two compass panels fade out or in. Overview
   /// builds the overview layer on first entry.
   /// </summary>
   private void SetMode(ContinentDialog.ViewMode aMode)
   {
      if (this.m_Mode != aMode)
      {
         this.m_Mode = aMode;
         switch (this.m_Mode)
         {
            case ContinentDialog.ViewMode.Zoomed:
               if (this.m_Overview != null)
               {
                  TweenAlpha.Begin(this.m_Overview.UIObject, 0.5f, 0.0f);
                  // Takes the dialog origin into world space and then into the overview child's
                  // local space, which is the space GetContinentAt reads.
                  Vector3 overview_position = this.DialogObject.transform.TransformPoint(Vector3.zero);

                  overview_position = this.m_Overview.UIObject.GetChild(StringTable.Get2(1990718023)).transform.InverseTransformPoint(overview_position);

                  this.SetContinent(this.m_Overview.GetContinentAt(overview_position));
               }
               TweenAlpha.Begin(this.DialogObject.GetChild(StringTable.Get2(1990670271)), 0.5f, 0.0f);
               TweenAlpha.Begin(this.DialogObject.GetChild(StringTable.Get2(1990670158)), 0.5f, 0.0f);
               break;
            case ContinentDialog.ViewMode.Middle:
               {
                  if (this.m_Overview != null)
                  {
                     TweenAlpha.Begin(this.m_Overview.UIObject, 0.5f, 0.0f);
                     Vector3 overview_position = this.DialogObject.transform.TransformPoint(Vector3.zero);

                     overview_position = this.m_Overview.UIObject.GetChild(StringTable.Get2(1990718023)).transform.InverseTransformPoint(overview_position);

                     this.SetContinent(this.m_Overview.GetContinentAt(overview_position));
                  }
                  TweenAlpha.Begin(this.DialogObject.GetChild(StringTable.Get2(1990670271)), 0.5f, 1.0f);
                  TweenAlpha.Begin(this.DialogObject.GetChild(StringTable.Get2(1990670158)), 0.5f, 1.0f);
                  break;
               }
            case ContinentDialog.ViewMode.Overview:
               if (this.m_Overview == null)
               {
                  // The overview is squashed to 3/4 height to match the scale _InitializeDialog
                  // gives the map view. Picking a section in it calls OnSectionSelected.
                  this.m_Overview = new ContinentOverview(this.DialogObject, this.m_MapView.GetContinent());
                  this.m_Overview.UIObject.transform.localScale = new Vector3(1.0f, 3f / 4f, 1f);
                  this.m_Overview.SetSectionSelectedHandler(new ContinentOverview.SectionSelectedHandler(this.OnSectionSelected));
               }
               if (this.m_Overview != null)
               {
                  this.m_Overview.SetContinent(this.m_MapView.GetContinent());
                  // Starting the tween from alpha 0 makes the overview fade in again after an
                  // earlier fade-out.
                  TweenAlpha.Begin(this.m_Overview.UIObject, 0.5f, 1).from = 0;
               }
               TweenAlpha.Begin(this.DialogObject.GetChild(StringTable.Get2(1990670271)), 0.5f, 0.0f);
               TweenAlpha.Begin(this.DialogObject.GetChild(StringTable.Get2(1990670158)), 0.5f, 0.0f);
               break;
         }
      }
   }

   public float GetZoom()
   {
      return (this.m_MapView.GetZoom());
   }

   /// <summary>
   /// Does nothing when the zoom is unchanged. Worked example with default zoom 1 and map overview
   /// zoom 0.5: the overview threshold is 0.75 and the detail threshold is Lerp(1, 0.5, 0.2) = 0.9.
   /// A zoom of 0.7 then gives detail 0 and Overview; 0.8 gives detail 1 and Middle; 0.95 gives
   /// detail 2 and Middle; 1.2 gives detail 2 and Zoomed.
   /// </summary>
   public void ApplyZoom(float aWorldZoom)
   {
      if (this.m_MapView.GetZoom() != aWorldZoom)
      {
         if (aWorldZoom < this.m_OverviewZoom)
            this.m_MapView.SetDetailLevel(0);
         else if (aWorldZoom < Mathf.Lerp(this.m_DefaultZoom, this.m_MapView.GetOverviewZoom(), 0.2f))
            this.m_MapView.SetDetailLevel(1);
         else
            this.m_MapView.SetDetailLevel(2);

         float oldZoom = this.m_MapView.GetZoom();
         this.m_MapView.SetZoom(aWorldZoom);
         // Scaling the position by the zoom ratio keeps the point under the dialog origin fixed.
         // Going from zoom 1 to 2 moves a map at (100, 0) to (200, 0). The ratio uses the zoom the
         // map reports after SetZoom.
         this.m_MapView.UIObject.transform.localPosition *= this.m_MapView.GetZoom() / oldZoom;

         if (aWorldZoom < this.m_OverviewZoom)
            this.SetMode(ContinentDialog.ViewMode.Overview);
         else if (aWorldZoom <= this.m_DefaultZoom)
            this.SetMode(ContinentDialog.ViewMode.Middle);
         else
            this.SetMode(ContinentDialog.ViewMode.Zoomed);

         // Runs after SetMode, so an overview created by the switch also receives the new position
         // and zoom.
         this.UpdateOverview();
      }
   }

   public Continent GetContinent()
   {
      return (this.m_MapView.GetContinent());
   }

   /// <summary>
   /// Ignores null and the continent already shown, comparing by reference. It reads the overview's
   /// origin and child, so the overview layer has to exist before this is called.
   /// </summary>
   public void SetContinent(Continent aContinent)
   {
      if ((object)this.m_MapView.GetContinent() != (object)aContinent && aContinent != null)
      {
         // Places the map at the continent's grid offset from the overview origin, 128 units per
         // section cell. For example, with a section width of 4, a continent one column right of
         // the origin lies 4 × 128 = 512 units right in the overview child's space.
         int continentSectionPixelWidth = ContinentRegistry.Current.ContinentSectionWidth * 128;
         int continentSectionPixelHeight = ContinentRegistry.Current.ContinentSectionHeight * 128;

         this.m_MapView.UIObject.transform.position = this.m_Overview.UIObject.GetChild(StringTable.Get2(1990718023)).transform.TransformPoint(
             (float)((aContinent.X - this.m_Overview.GetOrigin().X) * continentSectionPixelWidth),
             (float)((aContinent.Y - this.m_Overview.GetOrigin().Y) * continentSectionPixelHeight),
         0);

         this.m_MapView.SetContinent(aContinent);
         this.m_Overview.SetContinent(aContinent);

         this.UpdateOverview();
      }
   }

   public ContinentMapView GetMapView()
   {
      return (this.m_MapView);
   }

   /// <summary>
   /// Builds the map view, fills the header and faction labels, derives the zoom limits and
   /// registers input handlers. The callbacks object carries the continent, the close action and
   /// this dialog for the button handlers.
   /// </summary>
   protected void _InitializeDialog(Continent aContinent, Material aBackgroundMaterial, Action aCloseEvent)
   {
      DialogCallbacks callbacks = new DialogCallbacks();
      callbacks.continent = aContinent;
      callbacks.onClose = aCloseEvent;
      callbacks.dialog = this;

      this._backgroundMode = BackgroundMode.Blocked;
      this._fullScreenEffect = FullScreenEffect.Blur;

      this.m_CloseEvent = callbacks.onClose;
      this.m_MapView = new ContinentMapView(this.DialogObject, aBackgroundMaterial);
      this.m_MapView.UIObject.transform.localScale = new Vector3(1, 3f / 4f, 1);
      this.m_MapView.SetContinent(aContinent);
      UILabel headerLabel = this.DialogObject.GetChild<UILabel>(StringTable.Get2(1990719329), StringTable.Get2(1990699542));
      // System continents show only their name in a shared format. Other continents also show
      // their region.
      if (aContinent.IsSystemContinent)
      {
         headerLabel.text = string.Format(StringTable.Get2(1990670174), Localization.Get(StringTable.Get2(1990670190)), aContinent.Name);
      }
      else
      {
         headerLabel.text = string.Format(Localization.Get(StringTable.Get2(1990670207)), aContinent.Name, aContinent.Region, Localization.Get(StringTable.Get2(1990670190)));
      }
      // The header is neutral when the continent contains the player's continent and highlighted
      // otherwise.
      headerLabel.color = aContinent.Contains(Player.Current.Continent) ? DialogRoot.GetNeutralColor() : DialogRoot.GetHighlightColor();

      this.DialogObject.GetEventListener(StringTable.Get2(1990662316)).onClick = new UIEventListener.VoidDelegate(callbacks.OnExit);
      this.DialogObject.GetEventListener(StringTable.Get2(1990670107)).onClick = callbacks.OnInfo;

      this.DialogObject.GetChild(StringTable.Get2(1990670271), StringTable.Get2(1990711622)).GetEventListener().onClick = callbacks.OnZoomInCompass;
      this.DialogObject.GetChild(StringTable.Get2(1990670158), StringTable.Get2(1990660734), StringTable.Get2(1990711622)).GetEventListener().onClick = callbacks.OnOverviewCompass;
      this.DialogObject.GetChild(StringTable.Get2(1990719329), StringTable.Get2(1990659163)).GetEventListener().onClick = callbacks.OnBack;

      // Fits the map height to the UI height: a UI 768 tall and a map 1536 tall give a default
      // zoom of 0.5.
      this.m_DefaultZoom = StorageHelper.GetUiSize().y / this.m_MapView.GetHeight();
      this.m_MapView.SetReferenceZoom(this.m_DefaultZoom * (this.m_MapView.GetReferenceWidth() + this.m_MapView.GetReferenceHeight()) / 4);
      // Runs before the ApplyZoom call below, so the minimum is half the zoom the map view starts
      // with, not half the default zoom.
      this.m_MapView.SetMinimumZoom(this.GetZoom() / 2.0f);
      // Centres the map horizontally: a UI 1920 wide and a map 1280 wide give x = 320.
      this.m_MapView.UIObject.transform.localPosition = new Vector3(Mathf.Abs(StorageHelper.GetUiSize().x - this.m_MapView.GetWidth()) / 2f, 0, 0);
      // The overview threshold lies halfway between the default and the map's overview zoom.
      this.m_OverviewZoom = Mathf.Lerp(this.m_DefaultZoom, this.m_MapView.GetOverviewZoom(), 0.5f);
      // Set directly rather than through SetMode. The ApplyZoom call below lands in Middle at the
      // default zoom, so it starts no fades and never touches the overview, which does not exist
      // yet.
      this.m_Mode = ContinentDialog.ViewMode.Middle;

      this.ApplyZoom(this.m_DefaultZoom);

      // All three gesture handlers use priority 100. _DestroyDialog removes them together with the
      // tap handler.
      TouchGestureListener.RegisterDragHandler(100, this.OnDrag);
      TouchGestureListener.RegisterPinchHandler(100, this.OnPinch);
      TouchGestureListener.RegisterScrollWheelHandler(100, this.OnScrollWheel);
      // If they drag across any UI at all then we will consider this a drag.
      TouchGestureListener.ListenToEventsFromUI(new TouchGestureListener.DragHandler(this.OnDrag), true);
      TouchGestureListener.ListenToEventsFromUI(new TouchGestureListener.PinchHandler(this.OnPinch), true);

      UpdateManager.BeginInvoke(new Action(callbacks.ListenForTaps));

      // Highlight the faction labels
      this.DialogObject.GetChild<UILabel>(StringTable.Get2(1990670271), StringTable.Get2(1990659438), StringTable.Get2(1990702797)).color = DialogRoot.GetHighlightColor();
      this.DialogObject.GetChild<UILabel>(StringTable.Get2(1990670271), StringTable.Get2(1990659448), StringTable.Get2(1990702797)).color = DialogRoot.GetHighlightColor();
      this.DialogObject.GetChild<UILabel>(StringTable.Get2(1990670271), StringTable.Get2(1990659328), StringTable.Get2(1990702797)).color = DialogRoot.GetHighlightColor();
      this.DialogObject.GetChild<UILabel>(StringTable.Get2(1990670271), StringTable.Get2(1990659444), StringTable.Get2(1990702797)).color = DialogRoot.GetHighlightColor();

      // Determine the label of the player's faction
      UILabel factionTerm = null;

      switch (Player.Current.Faction)
      {
         case 0:
            factionTerm = this.DialogObject.GetChild<UILabel>(StringTable.Get2(1990670271), StringTable.Get2(1990659438), StringTable.Get2(1990702797));
            break;
         case 2:
            factionTerm = this.DialogObject.GetChild<UILabel>(StringTable.Get2(1990670271), StringTable.Get2(1990659448), StringTable.Get2(1990702797));
            break;
         case 1:
            factionTerm = this.DialogObject.GetChild<UILabel>(StringTable.Get2(1990670271), StringTable.Get2(1990659328), StringTable.Get2(1990702797));
            break;
         case 3:
            factionTerm = this.DialogObject.GetChild<UILabel>(StringTable.Get2(1990670271), StringTable.Get2(1990659444), StringTable.Get2(1990702797));
            break;
      }

      // Colour accordingly.
      if (aContinent.Id == Player.Current.Continent.Id)
      {
         factionTerm.GetComponent<UILocalize>().enabled = false;
         factionTerm.text = String.Format(StringTable.Get2(1990700555), Player.Current.FactionName, Localization.Get(StringTable.Get2(1990670122)));
         factionTerm.color = DialogRoot.GetOwnedColor();
      }
      else
      {
         factionTerm.color = DialogRoot.GetNeutralColor();
      }

   }

   /// <summary>
   /// Unregisters every handler added in _InitializeDialog and ListenForTaps, destroys both views,
   /// then lets the base class finish.
   /// </summary>
   protected override void _DestroyDialog()
   {
      TouchGestureListener.UnregisterDragHandler(this.OnDrag);
      TouchGestureListener.UnregisterPinchHandler(this.OnPinch);
      TouchGestureListener.UnregisterScrollWheelHandler(this.OnScrollWheel);
      TouchGestureListener.UnregisterTapHandler(this.OnTap);
      ReferenceUtil.DestroyAndClear(ref this.m_MapView);
      ReferenceUtil.DestroyAndClear(ref this.m_Overview);

      base._DestroyDialog();
   }

   /// <summary>
   /// Moves the zoom to the target in five equal steps 0.02 s apart while sliding the map back to
   /// the local origin. From zoom 1 to 2 the steps are 1.2, 1.4, 1.6, 1.8 and 2.0.
   /// </summary>
   private IEnumerator AnimateZoom(float aTargetZoom)
   {
      this.m_IsAnimating = true;
      float startZoom = this.GetZoom();
      Vector3 startPosition = this.m_MapView.UIObject.transform.localPosition;

      for (int step = 1; step <= 5; step++)
      {
         this.ApplyZoom(Mathf.Lerp(startZoom, aTargetZoom, step / 5f));
         // Overrides the position ApplyZoom just rescaled, so the map ends exactly at the origin.
         this.m_MapView.UIObject.transform.localPosition = Vector3.Lerp(startPosition, Vector3.zero, step / 5f);
         this.UpdateOverview();
         yield return new WaitForSeconds(0.02f);
      }

      this.m_IsAnimating = false;
   }

   private bool OnDrag(TouchGesturePhase aTouchGesturePhase, Vector3 aStartPosition, Vector3 aCurrentPosition)
   {
      if (!this._isDisposed)
         switch (aTouchGesturePhase)
         {
            case TouchGesturePhase.Start:
               this.m_DragStartPosition = this.m_MapView.UIObject.transform.localPosition;
               this.m_DragScale = StorageHelper.GetUiScale();
               // Converts the touch from screen to world through the UI camera, then into the map
               // child's local space. That child's plane uses x and z, so z is copied into y
               // before BeginDrag.
               Vector3 distance = this.m_MapView.UIObject.GetChild(StringTable.Get2(1990702403)).transform.InverseTransformPoint(UICamera.currentCamera.ScreenToWorldPoint(aStartPosition));
               distance.y = distance.z;
               this.m_MapView.BeginDrag(distance);
               break;
            case TouchGesturePhase.Progress:
               // A 200-pixel drag at UI scale 2 moves the map 100 units from where it started.
               this.m_MapView.UIObject.transform.localPosition = this.m_DragStartPosition + (aCurrentPosition - aStartPosition) / this.m_DragScale;
               this.UpdateOverview();
               break;
            case TouchGesturePhase.Stop:
               this.m_MapView.EndDrag();
               break;
         }
      return (!this._isDisposed);
   }

   private bool OnPinch(TouchGesturePhase aTouchGesturePhase, Vector3 aTouch1StartPosition, Vector3 aTouch2StartPositon, Vector3 aTouch1CurrentPosition, Vector3 aTouch2CurrentPosition)
   {
      if (!this._isDisposed)
         switch (aTouchGesturePhase)
         {
            case TouchGesturePhase.Start:
               this.m_PinchStartZoom = this.GetZoom();
               break;
            case TouchGesturePhase.Progress:
               // Zoom follows the change in finger spacing: starting at zoom 1 with fingers 200
               // apart, spreading them to 300 gives 1.5.
               this.ApplyZoom(this.m_PinchStartZoom * Vector3.Distance(aTouch2CurrentPosition, aTouch1CurrentPosition) / Vector3.Distance(aTouch2StartPositon, aTouch1StartPosition));
               break;
            case TouchGesturePhase.Stop:
               break;
         }
      return (!this._isDisposed);
   }

   /// <summary>
   /// Ignored while AnimateZoom runs. Otherwise the map focuses on the tapped point, which is
   /// mapped the same way as a drag start.
   /// </summary>
   private bool OnTap(Vector3 aScreenCoordiant)
   {
      if (!this._isDisposed)
      {
         if (!this.m_IsAnimating)
         {
            Vector3 distance = this.m_MapView.UIObject.GetChild(StringTable.Get2(1990702403)).transform.InverseTransformPoint(UICamera.currentCamera.ScreenToWorldPoint(aScreenCoordiant));
            distance.y = distance.z;
            this.m_MapView.FocusOn(distance);
         }
      }
      return (!this._isDisposed);
   }

   private bool OnScrollWheel(float zoomAmmount)
   {
      if (!this._isDisposed)
      {
         // Each wheel event moves the zoom by a fixed 0.05 regardless of its size. An amount of
         // zero counts as zooming out.
         this.ApplyZoom(this.GetZoom() + (zoomAmmount > 0 ? 0.05f : (-0.05f)));
      }
      return (!this._isDisposed);
   }

   /// <summary>
   /// Lays the overview exactly over the map by copying the map's position and zoom. Does nothing
   /// before the overview exists.
   /// </summary>
   private void UpdateOverview()
   {
      if (this.m_Overview != null)
      {
         this.m_Overview.UIObject.transform.localPosition = this.m_MapView.UIObject.transform.localPosition;
         this.m_Overview.SetZoom(this.m_MapView.GetZoom());
      }
   }

   private void OnSectionSelected(Continent aZoomDestination)
   {
      this.SetContinent(aZoomDestination);
      // Animating to the current zoom leaves the zoom unchanged and only slides the map back to
      // the origin.
      UpdateManager.BeginCoroutine(this.AnimateZoom(this.GetZoom()));
   }


   public static ContinentDialog Show(Continent aContinent, Action aCloseEvent)
   {
      return UIDialog.CreateDialog<ContinentDialog>(DialogRoot.GetRoot(), StringTable.Get2(1990670140), aContinent, DialogRoot.OverlayMaterial, aCloseEvent);
   }

   private sealed partial class DialogCallbacks
   {
      /// <summary>
      /// Continent given to _InitializeDialog. OnInfo shows its name.
      /// </summary>
      internal Continent continent;
      /// <summary>
      /// Close action given to _InitializeDialog, possibly null.
      /// </summary>
      internal Action onClose;
      internal ContinentDialog dialog;

      // Taps count from the frame after the dialog opens, so the opening tap is not one.
      internal void ListenForTaps()
      {
         TouchGestureListener.RegisterTapHandler(100, this.dialog.OnTap);
      }

      /// <summary>
      /// Closes without calling the close action; only OnBack calls it.
      /// </summary>
      internal void OnExit(GameObject go)
      {
         this.dialog.CloseDialog();
      }

      internal void OnBack(GameObject go)
      {
         this.dialog.CloseDialog();
         if (this.onClose != null)
            this.onClose();
      }

      internal void OnInfo(GameObject go)
      {
         MessageBox.ShowInfo(this.continent.KingdomNameWithID);
      }

      internal void OnZoomInCompass(GameObject go)
      {
         // Both compass buttons run the same five-step AnimateZoom, one towards the map's maximum
         // zoom and one towards its overview zoom.
         UpdateManager.BeginCoroutine(this.dialog.AnimateZoom(this.dialog.m_MapView.GetMaximumZoom()));
      }

      internal void OnOverviewCompass(GameObject go)
      {
         UpdateManager.BeginCoroutine(this.dialog.AnimateZoom(this.dialog.m_MapView.GetOverviewZoom()));
      }
   }

   /// <summary>
   /// ApplyZoom picks the mode from the zoom: Overview below the overview threshold, Middle up to
   /// the default zoom, and Zoomed above it.
   /// </summary>
   public enum ViewMode
   {
      Zoomed,
      Middle,
      Overview
   }
}
