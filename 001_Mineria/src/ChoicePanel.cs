/*
 * Loads a two-button choice prefab under the given parent and turns clicks into one yes/no
 * callback. The left button raises the choice event with true and the right button with false,
 * each after playing the select sound. Callers attach through Subscribe and Unsubscribe, and
 * disposal tears down both buttons, the panel object and the event.
 */
using System;
using Mineria.Audio;
using Mineria.Data;
using Mineria.GUI;
using UnityEngine;

public sealed class ChoicePanel : DisposableObject
{
	private GameObject panel;
	private UI3DButton leftButton;
	private UI3DButton rightButton;
	private DisposableEvent choiceEvent = new DisposableEvent();
	
	public ChoicePanel(Transform parent)
	{
		this.panel = ReferenceUtil.LoadPrefab("VerticalChoose");
		this.panel.transform.parent = parent;
		this.leftButton = new UI3DButton(this.panel.GetChild("LeftAButton"), 95);
		this.rightButton = new UI3DButton(this.panel.GetChild("RightBButton"), 95);
		this.leftButton.OnClick += this.OnLeftClicked;
		this.rightButton.OnClick += this.OnRightClicked;
	}
	
	public void Subscribe(ChoiceHandler handler)
	{
		this.choiceEvent.Register(handler);
	}
	
	public void Unsubscribe(ChoiceHandler handler)
	{
		this.choiceEvent.Unregister(handler);
	}
	
	public UnityEngine.GameObject GetPanel()
	{
		return this.panel;
	}
	
	protected override void _DisposeInternal()
	{
		// The buttons are released before the panel that holds their objects, and the event is
		// disposed last, once no click can reach it.
		ReferenceUtil.DestroyAndClear<UI3DButton>(ref this.leftButton);
		ReferenceUtil.DestroyAndClear<UI3DButton>(ref this.rightButton);
		ReferenceUtil.DestroyAndClear<GameObject>(ref this.panel);
		this.choiceEvent.Dispose();
	}
	
	private void OnLeftClicked(object sender, EventArgs e)
	{
		AudioManager.PlaySound("select");
		// Listeners get true for the left button; OnRightClicked sends false the same way.
		this.choiceEvent.Invoke(true);
	}
	
	private void OnRightClicked(object sender, EventArgs e)
	{
		AudioManager.PlaySound("select");
		this.choiceEvent.Invoke(false);
	}
	
	public delegate void ChoiceHandler(bool choice);
}
