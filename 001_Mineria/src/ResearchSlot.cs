/*
 * Displays one research slot. Type 0 binds to a Technology and shows its name and level out of max
 * level. While research runs, it also shows a progress bar and remaining time, and it turns
 * grayscale when the next level is locked. Other types load a different prefab and only get a
 * rotation, and for them SetResearch, RefreshView and the progress update do nothing. Change
 * notifications from the bound technology refresh either the whole view or only the progress.
 */
using UnityEngine;
using Mineria.Data;
using Mineria.GUI;
using Mineria.Utils;

public sealed class ResearchSlot : UIControl {
	int _positionType;
	bool _lockedPositionType;
	
	Technology _researchData;
	
	/// <summary>
	/// Type 0 selects one prefab name and any other value selects the other.
	/// </summary>
	public ResearchSlot(GameObject rootObject, int type) : base(type == 0 ? StringTable.Get2(1990716337) : StringTable.Get2(1990716241), rootObject) {
		_positionType = type;
		// Types -4 to -1 rotate the slot around z by 180, 0, 90 and -90 degrees. Other values keep
		// the prefab's rotation.
		switch (_positionType) {
		case -4:
			UIObject.transform.localRotation = Quaternion.Euler(0, 0, 180);
			break;
		case -3:
			UIObject.transform.localRotation = Quaternion.Euler(0, 0, 0);
			break;
		case -2:
			UIObject.transform.localRotation = Quaternion.Euler(0, 0, 90);
			break;
		case -1:
			UIObject.transform.localRotation = Quaternion.Euler(0, 0, -90);
			break;
		}
	}
	
	public int GetSlotIndex() { return _positionType; }

	public bool IsGrayed() { return _lockedPositionType; }
	
	public void SetGrayed(bool locked) {
		_lockedPositionType = locked;
		UIObject.Grayscale(_lockedPositionType);
	}
	
	
	public Technology GetResearch() { return _researchData; }

	/// <summary>
	/// The handler is moved from the old technology to the new one before refreshing, so only the
	/// bound technology triggers updates.
	/// </summary>
	public void SetResearch(Technology value) {
		if (_positionType == 0) {
			if (_researchData != null) {
				_researchData.PropertyChanged -= this.researchData_PropertyChanged;
			}
			_researchData = value;
			if (_researchData != null) {
				_researchData.PropertyChanged += this.researchData_PropertyChanged;
			}
			RefreshView();
		}
	}

	protected override void _DisposeInternal() {
		// Passing null removes the change handler from the technology.
		SetResearch(null);
		base._DisposeInternal();
	}
	
	
	
	public void RefreshView() {
		if (_researchData != null && _positionType == 0) {
			UIObject.GetComponent<UIPrefabLoader>().Prefab = _researchData.Info.prefab;
			
			UIObject.GetChild<UILabel>(StringTable.Get2(1990702797)).text = _researchData.Info.Name;
			UIObject.GetChild<UILabel>(StringTable.Get2(1990702876)).text = string.Format(StringTable.Get2(1990716280), _researchData.Level, _researchData.MaxLevel);

			UiRefresh.ResetAnchorsRecursive(UIObject);

			// While research runs, the level label and one other child are hidden and the progress
			// child is shown. The progress is then filled in at once rather than waiting for a
			// notification.
			if (_researchData.IsResearching) {
				UIObject.GetChild(StringTable.Get2(1990702876)).SetActive(false);
				UIObject.GetChild(StringTable.Get2(1990716278)).SetActive(false);
				UIObject.GetChild(StringTable.Get2(1990711370)).SetActive(true);
				this.PropertyChanged2();
			} else {
				UIObject.GetChild(StringTable.Get2(1990702876)).SetActive(true);
				UIObject.GetChild(StringTable.Get2(1990716278)).SetActive(true);
				UIObject.GetChild(StringTable.Get2(1990711370)).SetActive(false);
			}
			
			SetGrayed(_researchData.IsNextLevelLocked);
		}
	}
	
	private void PropertyChanged2() {
		// Also called directly from change notifications, so it checks again that a type 0 slot is
		// bound and researching.
		if (_researchData != null && _positionType == 0 && _researchData.IsResearching) {
			UIObject.GetChild<UISlider>(StringTable.Get2(1990711370)).value = _researchData.ResearchProgress;
			UIObject.GetChild<UILabel>(StringTable.Get2(1990711370), StringTable.Get2(1990711633)).text = TimeFormatter.FormatDuration(_researchData.ResearchTime);
		}
	}
	
	
	
	private void researchData_PropertyChanged(object target, System.ComponentModel.PropertyChangedEventArgs e) {
		PropertyNameCollection property = new PropertyNameCollection(e);
		
		// A change to either of two properties rebuilds the whole view. A change to a third
		// updates only the progress bar and time label.
		if (property.Contains(StringTable.Get2(1990702876), StringTable.Get2(1990711486))) {
			RefreshView();
		}
		
		if (property.Contains(StringTable.Get2(1990716165))) {
			PropertyChanged2();
		}
	}
}
