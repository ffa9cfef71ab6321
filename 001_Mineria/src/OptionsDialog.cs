/*
 * Settings dialog shown inside a hosting dialog, with four tabs that each load a different control
 * into a shared scroll view, plus music and sound toggles. The chosen tab index is saved in
 * PlayerPrefs under ping and restored on the next initialization. When another dialog is pushed
 * over it, the dialog only hides, and GoBack shows it again with the host title reset; removal
 * with nothing after it disposes the dialog.
 */
using System;
using Mineria.Audio;
using Mineria.GUI;
using Mineria.Utils;
using UnityEngine;

public sealed class OptionsDialog : UIDialog, IHostedDialog, IHostedDialogBackAction
{
	public bool OnBack(IHostingDialog host)
	{
		return true;
	}

	public void OnRemoved(IHostingDialog host, IHostedDialog next)
	{
		// A non-null next means this dialog stays underneath in the stack, so it is hidden rather
		// than destroyed.
		if (next != null)
		{
			DialogObject.SetActive(false);
			return;
		}
		Dispose();
	}

	public UIDialog Dialog
	{
		get
		{
			return this;
		}
	}

	public IHostedDialogBackAction BackAction
	{
		get
		{
			return this;
		}
	}

	public IHostedDialog GoBack(IHostingDialog host, IHostedDialog previous)
	{
		DialogObject.SetActive(true);
		_host.Title = Localization.Get("Youdie!");
		return this;
	}

	public override sealed Type DialogType
	{
		get
		{
			return base.GetType();
		}
	}

	protected override void _InitializeDialog()
	{
		_host.Title = Localization.Get("Youdie!");
		selectedButton = null;
		activeControl = null;
		GameObject scrollView = DialogObject.GetChild("Controls", "Scroll View");
		this.scrollView = scrollView;
		// Each tab click builds a fresh control and saves that tab's index, 0 to 3, matching the
		// restore switch below.
		GetEventListner("Button_Earthy").onClick = delegate(GameObject o)
		{
			this.SelectTab(o.GetComponent<UIButton>(), new LanguageSelector(scrollView));
			PlayerPrefs.SetInt("ping", 0);
		};
		GetEventListner("Music").onClick = delegate(GameObject o)
		{
			AudioManager.EnableMusic = !AudioManager.EnableMusic;
			this.SetToggle(o, AudioManager.EnableMusic);
		};
		GetEventListner("Sound").onClick = delegate(GameObject o)
		{
			// The icon shows the new state at once, while the actual flag is flipped by the
			// delegate passed to UpdateManager.BeginInvoke with 0.2f.
			this.SetToggle(o, !AudioManager.EnableSound);
			// The delegate is cached in a static field, so one instance is reused by every dialog.
			if (toggleSoundAction == null)
			{
				toggleSoundAction = delegate()
				{
					AudioManager.EnableSound = !AudioManager.EnableSound;
				};
			}
			UpdateManager.BeginInvoke(toggleSoundAction, 0.2f);
		};
		GetEventListner("Button_Water").onClick = delegate(GameObject o)
		{
			this.SelectTab(o.GetComponent<UIButton>(), new OptionOneControl(scrollView));
			PlayerPrefs.SetInt("ping", 1);
		};
		GetEventListner("Button_Fire").onClick = delegate(GameObject o)
		{
			this.SelectTab(o.GetComponent<UIButton>(), new BatteryOptionControl(scrollView));
			PlayerPrefs.SetInt("ping", 2);
		};
		GetEventListner("Button_Air").onClick = delegate(GameObject o)
		{
			this.SelectTab(o.GetComponent<UIButton>(), new OptionThreeControl(scrollView));
			PlayerPrefs.SetInt("ping", 3);
		};
		// Saved values 1 to 3 reopen their tabs; 0, a missing key or any other value opens the
		// Button_Earthy tab.
		switch (PlayerPrefs.GetInt("ping", 0))
		{
		case 1:
			this.SelectTab(DialogObject.GetChild<UIButton>("Button_Water"), new OptionOneControl(scrollView));
			break;
		case 2:
			this.SelectTab(DialogObject.GetChild<UIButton>("Button_Fire"), new BatteryOptionControl(scrollView));
			break;
		case 3:
			this.SelectTab(DialogObject.GetChild<UIButton>("Button_Air"), new OptionThreeControl(scrollView));
			break;
		default:
			this.SelectTab(DialogObject.GetChild<UIButton>("Button_Earthy"), new LanguageSelector(scrollView));
			break;
		}
		this.SetToggle(DialogObject.GetChild("Music"), AudioManager.EnableMusic);
		this.SetToggle(DialogObject.GetChild("Sound"), AudioManager.EnableSound);
		UIWidget child = DialogObject.GetChild<UIWidget>("Controls", "MainBackGround");
		// Positions the background from the host view height: a view 800 high puts it at y 342.
		child.transform.localPosition = new Vector3(0f, _host.ViewRect.height / 2f - 58f, 0f);
	}

	private void SetToggle(GameObject toggle, bool isOn)
	{
		UISprite child = toggle.GetChild<UISprite>("icon");
		child.spriteName = (isOn ? "RadioButton_On" : "RadioButton_Off");
		// Moves the icon 40 units right when on and 40 left when off, keeping its y and z.
		child.transform.localPosition = new Vector3(isOn ? 40 : -40, child.transform.localPosition.y, child.transform.localPosition.z);
	}

	private void SelectTab(UIButton button, UIControl control)
	{
		// Re-enables the previous tab button and disables the new one, so the active tab cannot be
		// clicked again.
		if (selectedButton != null)
		{
			selectedButton.isEnabled = true;
			selectedButton = null;
		}
		selectedButton = button;
		if (selectedButton != null)
		{
			selectedButton.isEnabled = false;
		}
		// The old control is destroyed before the new one is stored, so only one tab control
		// exists at a time.
		ReferenceUtil.DestroyAndClear<UIControl>(ref activeControl);
		activeControl = control;
		if (activeControl != null)
		{
			UIWidget component = activeControl.UIObject.GetComponent<UIWidget>();
			if (component != null)
			{
				// Anchors all four sides to the scroll view at relative 0 or 1 with no offset,
				// stretching the control to fill it.
				component.bottomAnchor.target = scrollView.transform;
				component.leftAnchor.target = scrollView.transform;
				component.rightAnchor.target = scrollView.transform;
				component.topAnchor.target = scrollView.transform;
				component.bottomAnchor.Set(0f, 0f);
				component.leftAnchor.Set(0f, 0f);
				component.rightAnchor.Set(1f, 0f);
				component.topAnchor.Set(1f, 0f);
				component.ResetAnchors();
				component.UpdateAnchors();
			}
			// Keeps the content within the scroll view's bounds and sets panel depth for the new
			// control.
			scrollView.GetComponent<UIScrollView>().RestrictWithinBounds(true);
			UIDialog.AdjustPanelDepth(scrollView.GetComponent<UIPanel>(), activeControl.UIObject);
		}
	}

	protected override void _DestroyDialog()
	{
		// Destroys the active tab control before the base teardown runs.
		ReferenceUtil.DestroyAndClear<UIControl>(ref activeControl);
		base._DestroyDialog();
	}

	public static OptionsDialog Open(IHostingDialog host)
	{
		OptionsDialog dialog = UIDialog.CreateDialog<OptionsDialog>(host, "MainScreen/Settings/SettingsDlg/SettingsDialog");
		host.HostDialog(dialog);
		return dialog;
	}

	private UIButton selectedButton;

	private GameObject scrollView;

	private UIControl activeControl;

	private static Action toggleSoundAction;
}
